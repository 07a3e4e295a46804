/*
 * Checks that a quest's name and description are read through the localization service for the
 * current locale, and that an id with no entry in that locale reads back as the id itself.
 */
using UnityEngine;
using EldeVia.Localization;
using EldeVia.Quests;
using Xunit;

namespace EldeVia.Tests
{
	public class LocalizationTests
	{
		/// <summary>
		/// Builds a locale whose only entry maps "quest.rats" to the given name, so the description
		/// id "quest.rats.text" never resolves in any locale.
		/// </summary>
		static LocalePair Locale(string id, string ratsName)
		{
			Locale locale = ScriptableObject.CreateInstance<Locale>();
			locale.strings.Add(new LocalizationPair { locID = "quest.rats", locString = ratsName });
			return new LocalePair { localeID = id, locale = locale };
		}

		[Fact]
		public void AQuestsTextFollowsTheLocaleAndAnIdWithoutTextReadsAsItself()
		{
			Conductor conductor = Scene.NewConductor();
			LocalizationService localization = Scene.AddService<LocalizationService>(conductor);
			localization.locales.Add(Locale("en", "Rats in the cellar"));
			localization.locales.Add(Locale("fr", "Des rats dans la cave"));
			localization.defaultLocale = "en";
			QuestService quests = Scene.AddService<QuestService>(conductor);
			Quest rats = Scene.Child<Quest>(quests.gameObject, "Rats");
			rats.questName.value = "quest.rats";
			rats.description.value = "quest.rats.text";
			// Services are only read after the conductor reports Started, and RunUntil must return
			// true within its limit.
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));

			Assert.Equal("Rats in the cellar", rats.Name);
			quests.LocService.SetLocale("fr");
			Assert.Equal("Des rats dans la cave", rats.Name);
			Assert.Equal("quest.rats.text", rats.Description);
			// A locale that the service does not hold has no text for any id.
			quests.LocService.SetLocale("de");
			Assert.Equal("quest.rats", rats.Name);
		}
	}
}
