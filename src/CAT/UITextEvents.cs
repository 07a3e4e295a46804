namespace EldeVia.CAT 
{
	//Data binding class for uGUI text. Any data binding components that require events from uGUI components
	//such as buttons or sliders will need to an event class to handle the events correctly without dirtying up 
	//the data binding class with a lot of messy event handling.
	public class UITextEvents : DataBindingEvents<UnityEngine.UI.Text>
	{
		//Unity does not support firing off a unity event when the text, color, and font size of the component changes like
		//it does for other components.
		//So to avoid constantly firing off an event for our databinding events, we check
		//for changes in the update method
		string lastValue;
		/// <summary>
		/// Snapshots are taken in Awake, so the first Update fires only for changes made after
		/// startup.
		/// </summary>
		UnityEngine.Color lastColor;
		int lastFontSize;

		//Represent wether on not we need to check the text of the UIText for changes.
		//Color and font size changes are checked regardless.
		public bool CheckText { get; set; }

		public override string EventName { get { return "UITextEvent"; } }

		protected override void Awake()
		{
			base.Awake();

			lastValue = source.text;
			lastColor = source.color;
			lastFontSize = source.fontSize;
		}

		private bool shouldFire;
		/// <summary>
		/// Polled every frame because Text raises no change events. Any mix of text, colour and
		/// size changes in one frame fires a single event.
		/// </summary>
		void Update()
		{
			//If we have no call backs there is no point in constantly checking for changes.
			if(callbacks.Count == 0)
				return;

			shouldFire = false;
			
			//If we are checking for text changes and our text doesn't match what it was before
			//update our lastValue and send an event
			if(CheckText && source.text != lastValue)
			{
				// lastValue is only updated while CheckText is true. Turning CheckText on later
				// can fire at once for an edit made while it was off.
				lastValue = source.text;
				shouldFire = true;
			}

			//If our color doesn't match up as well, update that too and fire away
			if(source.color != lastColor)
			{
				lastColor = source.color;
				shouldFire = true;
			}

			if(source.fontSize != lastFontSize)
			{
				lastFontSize = source.fontSize;
				shouldFire = true;
			}

			if(shouldFire)
				FireEvent(EventName, source);
		}
	}
} //namespace CAT
