/*
 * Builds UI windows in code whose widgets carry data binds aimed at the window's owner, opens them
 * through OpenUIScreenAction, and checks both directions. The owner's held values must show in
 * Text, Image, Slider, Toggle, InputField and Dropdown widgets, and player edits must be written
 * back into the owner's value components. Uppercase, character replacement and type-out modifiers
 * post-process the shown text. Further tests cover a plain component field being cleared, tooltips
 * on a disabled bind, prefixed input fields, dropdowns over object lists, counts animated at a
 * speed, paged and sorted layout groups, pooled rows and an empty list that later fills. Held
 * values are read back through ValueHolder's indexer with a context for the owner.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.ObjectPooling;
using EldeVia.UI;
using Xunit;

namespace EldeVia.Tests
{
	public class UIDataBindTests
	{
		/// <summary>A widget of the window's prefab with its data bind, bound to the window's owner.</summary>
		static T Bind<T>(GameObject window, string name) where T : DataBindBase
		{
			// Each widget has a RectTransform and is a child of the window root, so it is part of
			// the prefab that Open makes; bindTo Owner makes it resolve against whoever opens the
			// window.
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(window.transform, false);
			T bind = go.AddComponent<T>();
			bind.bindTo = new CATarget(CATargetType.Owner);
			return bind;
		}

		/// <summary>
		/// Shorthand for a named value reference resolved on the Owner target.
		/// </summary>
		static T Owner<T>(string name) where T : CATValueBase, new()
		{
			return ValueTests.Named<T>(CATargetType.Owner, name);
		}

		/// <summary>Opens the window prefab through the UIService for the given owner.</summary>
		static GameObject Open(GameObject prefabRoot, GameObject owner)
		{
			// The UIWindow goes on the root before it becomes a prefab, and the action opens that
			// window.
			prefabRoot.AddComponent<UIWindow>();
			StandIn.MakePrefab(prefabRoot);
			OpenUIScreenAction open = owner.AddComponent<OpenUIScreenAction>();
			open.window = prefabRoot.GetComponent<UIWindow>();
			// Run in the owner's context, so the opened window's binds resolve against that owner.
			open.Run(new CATContext(owner));
			StandIn.RunFrames(2);
			// After two frames, the opened window is looked up by the root's name.
			return GameObject.Find(prefabRoot.name);
		}

		[Fact]
		public void WidgetsShowTheOwnersValuesAndWriteThePlayersChangesBack()
		{
			UIScreenTests.StartUI();
			GameObject hero = new GameObject("Hero");
			Scene.Child<StringValueComponent>(hero, "name").value = "Ada";
			IntegerValueComponent gold = Scene.Child<IntegerValueComponent>(hero, "gold");
			gold.value = 1200;
			Scene.Child<FloatValueComponent>(hero, "speed").value = 2.25f;
			Scene.Child<StringValueComponent>(hero, "motto").value = "Onward";
			Sprite face = new Sprite();
			Scene.Child<SpriteValueComponent>(hero, "face").value = face;
			Scene.Child<FloatValueComponent>(hero, "health").value = 0.25f;
			FloatValueComponent volume = Scene.Child<FloatValueComponent>(hero, "volume");
			volume.value = 0.5f;
			Scene.Child<BoolValueComponent>(hero, "muted").value = true;
			IntegerValueComponent job = Scene.Child<IntegerValueComponent>(hero, "job");
			job.value = 1;
			// The ValueHolder on the hero is what the later holder["..."] reads go through.
			ValueHolder holder = hero.AddComponent<ValueHolder>();

			GameObject sheet = new GameObject("Sheet", typeof(RectTransform));
			UITextDataBind name = Bind<UITextDataBind>(sheet, "Name");
			name.prefix.value = "hero: ";
			name.textValue = Owner<LocalizedValue>("name");
			// With changePrefix off, only the bound value is uppercased, so the prefix stays lower
			// case in front of the uppercased name.
			name.gameObject.AddComponent<UppercaseDataBindText>().changePrefix = false;
			Bind<UIIntegerTextDataBind>(sheet, "Gold").value = Owner<IntegerValue>("gold");
			UIFloatTextDataBind speed = Bind<UIFloatTextDataBind>(sheet, "Speed");
			speed.value = Owner<FloatValue>("speed");
			// One decimal place; the expected text is built with ToString("n1"), so the comparison
			// follows the current culture instead of a fixed string.
			speed.decimalPlaces.value = 1;
			UIDateTextDataBind born = Bind<UIDateTextDataBind>(sheet, "Born");
			// The date is formatted as yyyy-MM-dd, and the replace modifier then turns each "-"
			// into "/", which gives "2020/01/02".
			ValueHolder.Globals["born_UI"] = new DateTimeValue(new System.DateTime(2020, 1, 2));
			born.dateValue = ValueTests.Named<DateTimeValue>(CATargetType.Global, "born_UI");
			born.displayType = DateDisplayType.Formatted;
			born.format.value = "yyyy-MM-dd";
			born.gameObject.AddComponent<ReplaceCharsDataBindText>().replaceOptions.Add(new ReplaceOptions { oldValue = new StringValue("-"), newValue = new StringValue("/") });
			GameObject mottoGo = new GameObject("Motto", typeof(RectTransform), typeof(InputField));
			mottoGo.transform.SetParent(sheet.transform, false);
			// The InputField needs a child Text as its text component; the test reads that child
			// at "Motto/Text".
			mottoGo.GetComponent<InputField>().textComponent = Scene.Child<Text>(mottoGo, "Text");
			UIInputFieldTextDataBind motto = mottoGo.AddComponent<UIInputFieldTextDataBind>();
			motto.bindTo = new CATarget(CATargetType.Owner);
			motto.textValue = Owner<LocalizedValue>("motto");
			UITextDataBind title = Bind<UITextDataBind>(sheet, "Title");
			title.textValue = Owner<LocalizedValue>("motto");
			// Onward has six letters typed over 0.6 s, one letter per 0.1 s. The cursor shows
			// first, after 0.25 s two letters and the cursor show, and by 0.75 s the whole word
			// shows.
			TypeOutDataBindText typing = title.gameObject.AddComponent<TypeOutDataBindText>();
			typing.duration.value = 0.6f;
			typing.cursor.value = "_";
			Bind<UIImageDataBind>(sheet, "Face").spriteValue = Owner<SpriteValue>("face");
			Bind<UIImageFillAmountDataBind>(sheet, "Health").imageFillAmount = Owner<FloatValue>("health");
			Bind<UISliderDataBind>(sheet, "Volume").sliderValue = Owner<FloatValue>("volume");
			Bind<UIToggleDataBind>(sheet, "Muted").toggleValue = Owner<BoolValue>("muted");
			GameObject jobGo = new GameObject("Job", typeof(RectTransform), typeof(Dropdown));
			jobGo.transform.SetParent(sheet.transform, false);
			foreach (string option in new[] { "Smith", "Bard", "Monk" })
				jobGo.GetComponent<Dropdown>().options.Add(new Dropdown.OptionData(option));
			UIDropdownDataBind jobBind = jobGo.AddComponent<UIDropdownDataBind>();
			jobBind.bindTo = new CATarget(CATargetType.Owner);
			jobBind.dropdownValue = Owner<IntegerValue>("job");

			GameObject open = Open(sheet, hero);
			// Finds a widget by its path inside the opened window.
			System.Func<string, Transform> part = n => open.transform.Find(n);

			Assert.Equal("hero: ADA", part("Name").GetComponent<Text>().text);
			Assert.Equal("1200", part("Gold").GetComponent<Text>().text);
			Assert.Equal(2.25f.ToString("n1"), part("Speed").GetComponent<Text>().text);
			Assert.Equal("2020/01/02", part("Born").GetComponent<Text>().text);
			Assert.Equal("Onward", part("Motto/Text").GetComponent<Text>().text);
			Assert.Same(face, part("Face").GetComponent<Image>().sprite);
			Assert.Equal(0.25f, part("Health").GetComponent<Image>().fillAmount);
			Assert.Equal(0.5f, part("Volume").GetComponent<Slider>().value);
			Assert.True(part("Muted").GetComponent<Toggle>().isOn);
			Assert.Equal(1, part("Job").GetComponent<Dropdown>().value);

			// the typing modifier shows the cursor first, then the text a letter at a time
			Assert.Equal("_", part("Title").GetComponent<Text>().text);
			StandIn.RunSeconds(0.25f);
			Assert.Equal("On_", part("Title").GetComponent<Text>().text);
			StandIn.RunSeconds(0.5f);
			Assert.Equal("Onward", part("Title").GetComponent<Text>().text);

			// the text's colour changes: the shown, rounded speed is not written back
			part("Speed").GetComponent<Text>().color = Color.red;
			StandIn.Step();
			// After a step the held speed is still exactly 2.25, not the one-decimal text.
			Assert.Equal(2.25f, holder["speed"].GetGenericValue(new CATContext(hero)));

			// the held value changes: the text follows
			gold.SetValue(new CATContext(hero), 7);
			StandIn.Step();
			Assert.Equal("7", part("Gold").GetComponent<Text>().text);

			// the player moves the slider, ticks the box, types and picks: the held values follow
			part("Volume").GetComponent<Slider>().value = 0.75f;
			part("Muted").GetComponent<Toggle>().isOn = false;
			part("Motto").GetComponent<InputField>().text = "Rest";
			part("Job").GetComponent<Dropdown>().value = 2;
			// One step is enough to carry all four widget edits into the held values.
			StandIn.Step();
			CATContext heroContext = new CATContext(hero);
			Assert.Equal(0.75f, holder["volume"].GetGenericValue(heroContext));
			Assert.Equal(false, holder["muted"].GetGenericValue(heroContext));
			Assert.Equal("Rest", holder["motto"].GetGenericValue(heroContext));
			// The dropdown writes back its index, 2, as an integer.
			Assert.Equal(2, holder["job"].GetGenericValue(heroContext));
			// the typed-out title follows the shorter motto
			Assert.Equal("Rest", part("Title").GetComponent<Text>().text);
		}

		/// <summary>
		/// A plain component with a public string field and no value component; the bind's "title"
		/// reference reads this field.
		/// </summary>
		public class Banner : MonoBehaviour
		{
			public string title = "Sale";
		}

		[Fact]
		public void ATextBoundToAComponentsFieldEmptiesWhenTheFieldIsCleared()
		{
			UIScreenTests.StartUI();
			GameObject sign = new GameObject("Sign", typeof(RectTransform));
			Banner banner = sign.AddComponent<Banner>();
			// The sign is created with no Text component, yet the assertions below read one from
			// it.
			UITextDataBind title = sign.AddComponent<UITextDataBind>();
			title.bindTo = new CATarget(CATargetType.Owner);
			title.textValue = Owner<LocalizedValue>("title");
			StandIn.RunFrames(2);
			Assert.Equal("Sale", sign.GetComponent<Text>().text);

			// A null field is shown as an empty string within a second.
			banner.title = null;
			StandIn.RunSeconds(1f);
			Assert.Equal("", sign.GetComponent<Text>().text);
		}

		[Fact]
		public void ADisabledBindingShowsNoTooltip()
		{
			UIScreenTests.StartUI();
			GameObject tip = new GameObject("Tip", typeof(RectTransform), typeof(Text));
			StandIn.MakePrefab(tip);
			GameObject sign = new GameObject("Sign", typeof(RectTransform));
			UITextDataBind title = sign.AddComponent<UITextDataBind>();
			// The tip prefab is set and the bind left enabled; UITextEvents is found on the sign
			// after two frames, though the test never adds it.
			title.tooltipPrefab.value = tip;
			StandIn.RunFrames(2);
			UITextEvents pointer = sign.GetComponent<UITextEvents>();
			// Pointer events with null event data: entering opens the tooltip, and leaving closes
			// it before the bind is disabled.
			pointer.OnPointerEnter(null);
			Assert.True(title.IsTooltipOpen);
			pointer.OnPointerExit(null);

			title.enabled = false;
			pointer.OnPointerEnter(null);
			// Once the bind is disabled, entering opens no tooltip.
			Assert.False(title.IsTooltipOpen);
		}

		[Fact]
		public void AnInputFieldWithAPrefixWritesBackOnlyWhatThePlayerTyped()
		{
			UIScreenTests.StartUI();
			GameObject hero = new GameObject("Hero");
			Scene.Child<StringValueComponent>(hero, "motto").value = "Onward";
			ValueHolder holder = hero.AddComponent<ValueHolder>();
			GameObject sheet = new GameObject("Sheet", typeof(RectTransform));
			GameObject mottoGo = new GameObject("Motto", typeof(RectTransform), typeof(InputField));
			mottoGo.transform.SetParent(sheet.transform, false);
			mottoGo.GetComponent<InputField>().textComponent = Scene.Child<Text>(mottoGo, "Text");
			UIInputFieldTextDataBind motto = mottoGo.AddComponent<UIInputFieldTextDataBind>();
			motto.bindTo = new CATarget(CATargetType.Owner);
			// The prefix is shown in front of the held value but is not part of it.
			motto.prefix.value = "Motto: ";
			motto.textValue = Owner<LocalizedValue>("motto");

			InputField field = Open(sheet, hero).transform.Find("Motto").GetComponent<InputField>();
			Assert.Equal("Motto: Onward", field.text);
			field.text = "Motto: Rest";
			StandIn.Step();
			// Only the typed text after the prefix is stored, and the field keeps showing the
			// prefix in front of it.
			Assert.Equal("Rest", holder["motto"].GetGenericValue(new CATContext(hero)));
			Assert.Equal("Motto: Rest", field.text);
		}

		[Fact]
		public void ADropdownOverAGivenListOfOptionsShowsAndSetsTheChosenObject()
		{
			UIScreenTests.StartUI();
			GameObject hero = new GameObject("Hero");
			List<GameObject> jobs = new List<GameObject> { new GameObject("Smith"), new GameObject("Bard"), new GameObject("Monk") };
			Scene.Child<GameObjectValueComponent>(hero, "job").value = jobs[1];
			ValueHolder holder = hero.AddComponent<ValueHolder>();
			GameObject sheet = new GameObject("Sheet", typeof(RectTransform));
			GameObject jobGo = new GameObject("Job", typeof(RectTransform), typeof(Dropdown));
			jobGo.transform.SetParent(sheet.transform, false);
			UIDropdownDataBind job = jobGo.AddComponent<UIDropdownDataBind>();
			job.bindTo = new CATarget(CATargetType.Owner);
			// The options are the listed objects themselves, and the selection holds the chosen
			// object instead of an index.
			job.optionList.value = jobs;
			job.selectedOption = Owner<GameObjectValue>("job");

			Dropdown shown = Open(sheet, hero).transform.Find("Job").GetComponent<Dropdown>();
			// The held second job shows as index 1; picking index 2 stores that very object.
			Assert.Equal(1, shown.value);
			shown.value = 2;
			StandIn.Step();
			Assert.Same(jobs[2], holder["job"].GetGenericValue(new CATContext(hero)));
		}

		[Fact]
		public void AnIntegerTextCountsDownToASmallerValueAtItsSpeed()
		{
			UIScreenTests.StartUI();
			GameObject hero = new GameObject("Hero");
			IntegerValueComponent gold = Scene.Child<IntegerValueComponent>(hero, "gold");
			gold.value = 10;
			hero.AddComponent<ValueHolder>();
			GameObject purse = new GameObject("Purse", typeof(RectTransform));
			UIIntegerTextDataBind count = Bind<UIIntegerTextDataBind>(purse, "Gold");
			count.value = Owner<IntegerValue>("gold");
			count.animationType = DataBindAnimationType.Speed;
			// Speed mode at 50: if that counts per second, the drop of 6 from 10 to 4 takes about
			// 0.12 s, well inside the 0.5 s run.
			count.animationDurationOrSpeed.value = 50f;

			Text shown = Open(purse, hero).transform.Find("Gold").GetComponent<Text>();
			gold.SetValue(new CATContext(hero), 4);
			StandIn.RunSeconds(0.5f);
			Assert.Equal("4", shown.text);
		}

		[Fact]
		public void ALayoutGroupListsOnePageOfRowsSortedByAField()
		{
			UIScreenTests.StartUI();
			GameObject hero = new GameObject("Hero");
			List<GameObject> party = new List<GameObject>();
			// Five members named M plus their level. Sorted descending they are 9, 7, 5, 3, 1; two
			// to a page that makes pages [M9, M7], [M5, M3] and [M1], hence PageCount 3.
			int[] levels = { 3, 9, 1, 7, 5 };
			for (int i = 0; i < levels.Length; i++)
			{
				GameObject member = new GameObject("Member" + i);
				Scene.Child<StringValueComponent>(member, "name").value = "M" + levels[i];
				Scene.Child<IntegerValueComponent>(member, "level").value = levels[i];
				member.AddComponent<ValueHolder>();
				party.Add(member);
			}
			Scene.Child<GameObjectListValueComponent>(hero, "party").value = party;
			hero.AddComponent<ValueHolder>();

			GameObject row = new GameObject("Row", typeof(RectTransform));
			UITextDataBind rowText = row.AddComponent<UITextDataBind>();
			rowText.bindTo = new CATarget(CATargetType.Owner);
			// Each row is owned by one party member and shows that member's name.
			rowText.textValue = Owner<LocalizedValue>("name");
			StandIn.MakePrefab(row);
			GameObject window = new GameObject("Party", typeof(RectTransform));
			UILayoutGroupDataBind list = Bind<UILayoutGroupDataBind>(window, "List");
			list.gameObject.AddComponent<VerticalLayoutGroup>();
			list.objectListValue = Owner<GameObjectListValue>("party");
			list.listPrefab = row;
			list.pageMode = PageMode.Paginated;
			list.itemsPerPage.value = 2;
			// Rows are sorted by each member's own level value.
			list.sortField = Owner<UntypedValue>("level");
			list.sortDirection = SortDirection.descending;

			Transform shown = Open(window, hero).transform.Find("List");
			// Reads the shown text of each row in child order.
			System.Func<string[]> rows = () =>
			{
				List<string> texts = new List<string>();
				foreach (Transform child in shown)
					texts.Add(child.GetComponent<Text>().text);
				return texts.ToArray();
			};

			Assert.Equal(new[] { "M9", "M7" }, rows());
			UILayoutGroupDataBind bound = shown.GetComponent<UILayoutGroupDataBind>();
			Assert.Equal(3, bound.PageCount);
			// Pages count from zero, so page 2 is the last, with M1 alone on it.
			bound.CurrentPage = 2;
			StandIn.Step();
			Assert.Equal(new[] { "M1" }, rows());
			// Sorting ascending and going back to page 0 shows the two lowest levels.
			bound.sortDirection = SortDirection.ascending;
			bound.CurrentPage = 0;
			StandIn.Step();
			Assert.Equal(new[] { "M1", "M3" }, rows());
		}

		[Fact]
		public void ALayoutGroupTakesItsRowsFromItsPoolWhenThereIsNoPoolForEmptyRows()
		{
			Conductor conductor = Scene.NewConductor();
			// An ObjectPool named "rows", with the row prefab and room for five, sits under the
			// pool service on the conductor.
			ObjectPool pool = Scene.Child<ObjectPool>(Scene.AddService<ObjectPoolService>(conductor).gameObject, "rows");
			pool.prefab = StandIn.NewPrefab("Row");
			pool.maximumPoolSize = 5;
			// The conductor must have started within 10 runs of StandIn before the list is built.
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));
			GameObject hero = new GameObject("Hero");
			Scene.Child<GameObjectListValueComponent>(hero, "party").value = new List<GameObject> { new GameObject("Ada"), new GameObject("Bo") };
			hero.AddComponent<ValueHolder>();
			UILayoutGroupDataBind list = new GameObject("List", typeof(RectTransform), typeof(VerticalLayoutGroup)).AddComponent<UILayoutGroupDataBind>();
			list.bindTo = new CATarget(CATargetType.Owner);
			list.objectListValue = Owner<GameObjectListValue>("party");
			list.listPrefab = pool.prefab;
			// The list uses the same prefab as the pool and names that pool, so its rows come from
			// it.
			list.objectPoolName.value = "rows";

			// The context is set directly, without opening a window; two frames later there is one
			// row per party member.
			list.SetContext(new CATContext(hero));
			StandIn.RunFrames(2);
			Assert.Equal(2, list.transform.childCount);
		}

		[Fact]
		public void APagedLayoutGroupOverAnEmptyListShowsNoRowsThenTheFirstPageWhenItFills()
		{
			// No UI service is started here, and the party list is left unset.
			StandIn.Reset();
			GameObject hero = new GameObject("Hero");
			GameObjectListValueComponent party = Scene.Child<GameObjectListValueComponent>(hero, "party");
			hero.AddComponent<ValueHolder>();
			UILayoutGroupDataBind list = new GameObject("List", typeof(RectTransform), typeof(VerticalLayoutGroup)).AddComponent<UILayoutGroupDataBind>();
			list.bindTo = new CATarget(CATargetType.Owner);
			list.objectListValue = Owner<GameObjectListValue>("party");
			list.listPrefab = StandIn.NewPrefab("Row");
			list.pageMode = PageMode.Paginated;
			list.itemsPerPage.value = 2;
			list.SetContext(new CATContext(hero));
			StandIn.RunFrames(2);

			// Page 0 of the empty list shows no rows.
			list.CurrentPage = 0;
			Assert.Equal(0, list.transform.childCount);
			// Three members fill the list; on the first page of two, two rows appear after one
			// step.
			party.SetValue(new CATContext(hero), new List<GameObject> { new GameObject("Ada"), new GameObject("Bo"), new GameObject("Cy") });
			StandIn.Step();
			Assert.Equal(2, list.transform.childCount);
		}
	}
}
