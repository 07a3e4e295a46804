namespace EldeVia.CAT 
{
	//Data binding class for uGUI toggles. Any data binding components that require events from uGUI components
	//such as buttons or sliders will need to an event class to handle the events correctly without dirtying up 
	//the data binding class with a lot of messy event handling.
	public class UIToggleEvents : DataBindingEvents<UnityEngine.UI.Toggle>
	{
		//This data binding class's event name
		public override string EventName { get { return "UIToggleEvent"; } }

		//Do not forget to chain the base call! We add a listener to the unity events and chain and initializing that data binding class
		//may need in the future.
		protected override void Awake()
		{
			base.Awake();
			// source is read here, so base.Awake has to run first.
			source.onValueChanged.AddListener(OnToggleChanged);
		}

		protected override void OnDestroy()
		{
			// Removing the listener keeps a toggle that outlives this component from calling back
			// into it.
			source.onValueChanged.RemoveListener(OnToggleChanged);
		}

		//When source.onValueChanged gets fired, we fire the event, passing through the source toggle.
		private void OnToggleChanged(bool value)
		{
			// The toggle itself is passed rather than the bool, so subscribers can read any of its
			// state.
			FireEvent(EventName, source);
		}
	}
} //namespace CAT
