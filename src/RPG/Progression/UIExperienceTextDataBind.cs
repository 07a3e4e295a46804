/*
 * Shows a character's experience points on a UI Text, optionally followed by the experience stored
 * for the next table entry, wrapped in localized prefix and postfix text. Awake caches the Text,
 * its starting color and the text and color modifier components on the same object, and listens to
 * the text events so that edits to the Text are copied into referenced color and font size values.
 * BindData expects Awake to have run. It subscribes to the prefix, postfix, experience and level
 * changes, color and font size, then renders once. Each later notification rebuilds the whole
 * string in UpdateText.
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
	/// Data bind that displays the current experience on text.
	/// </summary>
	[CATegory("UI/Progression"), RequireComponent( typeof( UnityEngine.UI.Text ) )]
	public class UIExperienceTextDataBind : DataBindBase
	{
		/// <summary>
		/// Only the first object this target resolves to is read, when BindData runs.
		/// </summary>
		public CATarget target = new CATarget( CATargetType.Player );

		/// <summary>
		/// When true, the body becomes "experience / required", for example "150 / 300".
		/// </summary>
		public BoolValue showNextLevel;

		public LocalizedValue prefix;
		public LocalizedValue postfix;

		public ColorValue textColorValue;

		public IntegerValue fontSizeValue;

		private Text text = null;
		/// <summary>
		/// The color the Text had before binding, used as the starting point for the color
		/// modifiers when no color is referenced.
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
				// Lets a modifier request a redraw; UpdateText ignores its event argument.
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

			// Prefix and postfix are subscribed only when they reference a value or hold literal
			// text. UpdateText still reads them either way.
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
					this.valueSubs.Add( manager.Subscribe( "ExperiencePointsChanged", UpdateText ) );
					this.valueSubs.Add( manager.Subscribe( "LevelChanged", UpdateText ) );
				}
			}

			// Forces the first render even when neither prefix nor postfix is set, so the number
			// appears as soon as binding completes.
			hasTextTransformAction = true;

			if ( hasTextTransformAction )
			{
				UpdateText( null );
			}

			// A referenced color is pushed through every color modifier in order. Without a
			// reference, the modifiers still run on the component's color captured in Awake.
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

			// Font size is driven only when referenced; otherwise the Text keeps its own size.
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
			
			// The event carries the Text component, and its current color and size are written
			// back into the referenced values.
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
		
			// Once the Text is gone, the subscriptions are cleared so that later notifications do
			// nothing here.
			if ( this.text == null || this.text.gameObject == null )
			{
				ClearSubs( false );
				return;
			}

			string prefix = this.prefix.GetValue( this.context );
			string body = string.Empty;
			if ( this.manager != null )
			{
				body += this.manager.experience;

				if ( this.showNextLevel.GetValue( this.context ) )
				{
					// The levels list is indexed by the current level as is, so at level 2 this
					// reads levels[2], the third entry.
					body += $" / {this.manager.table.levels[ this.manager.level ].experienceRequired}";
				}
			}
			string postfix = this.postfix.GetValue( this.context );

			// Each modifier rewrites the three parts in component order. The joined string then
			// passes through all modifiers again as a whole.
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

		private void UpdateTextColor( CATEvent evt )
		{
			// Null data leaves the color as it is. Data that is not a Color falls back to white
			// before the modifiers run, and each modifier also receives this method as a callback.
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
			results.AddRange( ValidateField( "showNextLevel" ) );
			results.AddRange( ValidateField( "prefix" ) );
			results.AddRange( ValidateField( "postfix" ) );
			results.AddRange( ValidateField( "textColorValue" ) );
			results.AddRange( ValidateField( "fontSizeValue" ) );

			return results;
		}
	}
}
