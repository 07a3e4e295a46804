/*
 * Shows the first target character's level number on a UI Text, surrounded by localized prefix and
 * postfix text and passed through any text modifiers on the same object. Awake caches the Text,
 * its original color and the modifier components, and listens to text events to copy the Text's
 * color and size into referenced values. BindData then subscribes to prefix, postfix, level
 * changes, color and font size, and renders once. Experience changes are not watched, because only
 * the level is displayed.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using EldeVia.Player;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Data bind that displays the current level on texts.
	/// </summary>
	[CATegory("UI/Progression"), RequireComponent( typeof( UnityEngine.UI.Text ) )]
	public class UILevelTextDataBind : DataBindBase
	{
		/// <summary>
		/// Resolved with First in BindData, so only one character is shown.
		/// </summary>
		public CATarget target = new CATarget( CATargetType.Player );

		public LocalizedValue prefix;
		public LocalizedValue postfix;

		public ColorValue textColorValue;

		public IntegerValue fontSizeValue;

		private Text text = null;
		/// <summary>
		/// The color captured in Awake, used as the starting point for the color modifiers when
		/// textColorValue holds no reference.
		/// </summary>
		private Color baseTextColor;
		private UITextEvents textEvents = null;
		private List<ModifyDataBindText> modifyTextActions;
		private List<ModifyDataBindColor> modifyColorActions;

		private ProgressionManager manager = null;

		protected void Awake()
		{
			this.text = GetComponent<Text>();
			this.baseTextColor = this.text.color;

			this.modifyTextActions = new List<ModifyDataBindText>( GetComponents<ModifyDataBindText>() );
			foreach ( ModifyDataBindText modifyText in this.modifyTextActions )
			{
				// A modifier can trigger a redraw; the null event is not used by UpdateText.
				modifyText.RegisterCallback( delegate ()
				{
					UpdateText( null );
				});
			}

			this.modifyColorActions = new List<ModifyDataBindColor>( GetComponents<ModifyDataBindColor>() );

			this.textEvents = gameObject.GetOrAddComponent<UITextEvents>();
			this.textEvents.Subscribe( this.textEvents.EventName, UpdateValues );
		}
		
		protected override void BindData()
		{
			base.BindData();

			bool hasTextTransformAction = false;

			// A literal empty prefix or postfix is not subscribed to, since it can never change.
			if ( this.prefix.IsReference || !string.IsNullOrEmpty( this.prefix.value ) )
			{
				this.valueSubs.Add( this.prefix.Subscribe( this.context, UpdateText ) );

				hasTextTransformAction = true;
			}

			if ( this.postfix.IsReference || !string.IsNullOrEmpty( this.postfix.value ) )
			{
				this.valueSubs.Add( this.postfix.Subscribe( this.context, UpdateText ) );

				hasTextTransformAction = true;
			}

			GameObject player = this.target.First( this.context );

			if ( player != null )
			{
				this.manager = player.GetComponent<ProgressionManager>();

				if ( this.manager != null )
				{
					this.valueSubs.Add( manager.Subscribe( "LevelChanged", UpdateText ) );
				}
			}

			// The text is rendered at least once here, whatever the prefix and postfix settings
			// are.
			hasTextTransformAction = true;

			if ( hasTextTransformAction )
			{
				UpdateText( null );
			}

			// With a referenced color, the color is run through every color modifier and later
			// updates arrive through UpdateTextColor. Without one, the modifiers still run on the
			// captured original color.
			if ( this.textColorValue.IsReference )
			{
				this.valueSubs.Add( this.textColorValue.Subscribe( this.context, UpdateTextColor ) );

				Color color = this.textColorValue.GetValue( this.context );
				foreach( ModifyDataBindColor action in this.modifyColorActions )
				{
					color = action.ModifyColor( this.context, color );
				}
				this.text.color = color;
			}
			else if ( this.modifyColorActions.Count > 0 )
			{
				Color color = this.baseTextColor;
				foreach ( ModifyDataBindColor action in this.modifyColorActions )
				{
					color = action.ModifyColor( this.context, color );
				}
				this.text.color = color;
			}

			// The referenced font size overrides the Text's size now and on each change.
			if ( this.fontSizeValue.IsReference )
			{
				this.valueSubs.Add( this.fontSizeValue.Subscribe( this.context, UpdateFontSize ) );
				this.text.fontSize = this.fontSizeValue.GetValue( this.context );
			}
		}
		
		private void UpdateValues( CATEvent evt )
		{
			if ( this.context == null )
			{
				return;
			}
			
			// The event carries the Text component, whose color and size are pushed into the
			// referenced values.
			Text text = evt.data as Text;

			if ( this.textColorValue.IsReference )
			{
				this.textColorValue.SetValue( this.context, text.color );
			}

			if ( this.fontSizeValue.IsReference )
			{
				this.fontSizeValue.SetValue( this.context, text.fontSize );
			}
		}

		private void UpdateText( CATEvent evt )
		{
			if ( this.context == null )
			{
				return;
			}
		
			// If the Text has been destroyed, the subscriptions are dropped so that this binding
			// stops reacting.
			if ( this.text == null || this.text.gameObject == null )
			{
				ClearSubs( false );
				return;
			}

			string prefix = this.prefix.GetValue( this.context );
			// Without a manager, the Text keeps whatever it showed before.
			if ( this.manager != null )
			{
				string body = this.manager.level.ToString();			
				string postfix = this.postfix.GetValue( this.context );

				// Each modifier transforms the prefix, body and postfix separately, in component
				// order, before a second pass over the joined text.
				foreach ( ModifyDataBindText modifyAction in this.modifyTextActions )
				{
					prefix = modifyAction.ModifyPrefix( this.context, prefix );
					body = modifyAction.ModifyBody( this.context, body );
					postfix = modifyAction.ModifyPostfix( this.context, postfix );
				}

				string result = prefix + body + postfix;
				foreach ( ModifyDataBindText modifyAction in this.modifyTextActions )
				{
					result = modifyAction.ModifyFullText( this.context, result );
				}

				this.text.text = result;
			}
		}

		private void UpdateTextColor( CATEvent evt )
		{
			// Data that is not a Color but is not null renders white after the modifiers; null
			// data changes nothing.
			if ( evt.data != null )
			{
				Color color = Color.white;

				if ( evt.data is Color )
				{
					color = (Color) evt.data;
				}
				
				foreach ( ModifyDataBindColor action in this.modifyColorActions )
				{
					color = action.ModifyColor( this.context, color, UpdateTextColor );
				}

				this.text.color = color;
			}
		}

		private void UpdateFontSize( CATEvent evt )
		{
			this.text.fontSize = CoerceData<int>( evt.data );
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange( ValidateField( "target" ) );
			results.AddRange( ValidateField( "prefix" ) );
			results.AddRange( ValidateField( "postfix" ) );
			results.AddRange( ValidateField( "textColorValue" ) );
			results.AddRange( ValidateField( "fontSizeValue" ) );

			return results;
		}
	}
}
