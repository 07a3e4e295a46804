namespace EldeVia.CAT 
{
	//Data binding class for uGUI sliders. Any data binding components that require events from uGUI components
	//such as buttons or sliders will need to an event class to handle the events correctly without dirtying up 
	//the data binding class with a lot of messy event handling.
	public class UISliderEvents : DataBindingEvents<UnityEngine.UI.Slider>
	{
		//This data binding class's event name
		public override string EventName { get { return "UISliderEvent"; } }

		//Do not forget to chain the base call! We add a listener to the unity events and chain and initializing that data binding class
		//may need in the future.
		protected override void Awake()
		{
			base.Awake();
			// source is read here, so base.Awake has to run first.
			source.onValueChanged.AddListener(OnSliderChanged);
		}

		protected override void OnDestroy()
		{
			// Removing the listener keeps a slider that outlives this component from calling back
			// into it.
			source.onValueChanged.RemoveListener(OnSliderChanged);
		}

		//When source.onValueChanged gets fired, we fire the event, passing through the source slider.
		private void OnSliderChanged(float value)
		{
			// The slider itself is passed rather than the float, so subscribers can read any of
			// its state.
			FireEvent(EventName, source);
		}
	}
} //namespace CAT
