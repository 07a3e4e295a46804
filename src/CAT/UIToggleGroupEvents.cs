using System.Collections.Generic;

namespace EldeVia.CAT 
{
	//Data binding class for uGUI toggle groups. Any data binding components that require events from uGUI components
	//such as buttons or sliders will need to an event class to handle the events correctly without dirtying up 
	//the data binding class with a lot of messy event handling.
	public class UIToggleGroupEvents : DataBindingEvents<UnityEngine.UI.ToggleGroup>
	{	
		public string toggleName;

		public List<UnityEngine.UI.Toggle> groupToggles
		{
			get{ return togglesInGroup; }
		}

		//This data binding class's event name
		public override string EventName { get { return "UIToggleGroupEvent"; } }

		List<UnityEngine.UI.Toggle> togglesInGroup;

		//Do not forget to chain the base call! We add a listener to the unity events and chain and initializing that data binding class
		//may need in the future.
		protected override void Awake()
		{
			base.Awake();

			togglesInGroup = new List<UnityEngine.UI.Toggle>();

			// Toggles are collected once in Awake from loaded active objects. A toggle created or
			// added to the group later is not listened to.
			var toggles = FindObjectsOfType<UnityEngine.UI.Toggle>();
			foreach(var toggle in toggles)
			{
				if(toggle.group == source)
				{
					togglesInGroup.Add(toggle);
					// Each member toggle gets the same listener, so a change on any of them fires
					// the group event.
					toggle.onValueChanged.AddListener(OnToggleChanged);
				}
			}
		}

		protected override void OnDestroy()
		{
			foreach(var toggle in togglesInGroup)
			{
				toggle.onValueChanged.RemoveListener(OnToggleChanged);
			}

		}

		//When any toggle in the group changes, we fire the event, passing through the source toggle group.
		private void OnToggleChanged(bool value)
		{
			// The group itself is passed, not the toggle that changed. Switching the selection
			// turns one toggle off and another on, which can fire twice.
			FireEvent(EventName, source);
		}
	}
} //namespace CAT
