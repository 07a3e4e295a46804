/*
 * Fills a UI Image to show how far the first target character has progressed from its current
 * level's experience threshold to the next one. BindData looks up the ProgressionManager,
 * recomputes the fill on experience and level changes, and computes it once immediately.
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
	/// Data bind that displays the current amount of progress between levels on an image.
	/// </summary>
	[CATegory("UI/Progression"), RequireComponent( typeof( UnityEngine.UI.Image ) )]
	public class UILevelProgressFillDataBind : DataBindBase
	{
		public CATarget target = new CATarget( CATargetType.Player );

		private Image image = null;
		private UIImageEvents imageEvents = null;

		private ProgressionManager manager = null;

		protected void Awake()
		{
			this.image = GetComponent<Image>();

			this.imageEvents = gameObject.GetOrAddComponent<UIImageEvents>();
			this.imageEvents.Subscribe( this.imageEvents.EventName, UpdateValues );
		}

		protected override void BindData()
		{
			base.BindData();

			GameObject player = this.target.First( this.context );

			if ( player != null )
			{
				this.manager = player.GetComponent<ProgressionManager>();

				if ( this.manager != null )
				{
					this.valueSubs.Add( manager.Subscribe( "ExperiencePointsChanged", UpdateImageFillAmount ) );
					this.valueSubs.Add( manager.Subscribe( "LevelChanged", UpdateImageFillAmount ) );
				}
			}

			UpdateImageFillAmount( null );
		}

		private void UpdateValues( CATEvent evt )
		{

		}

		private void UpdateSprite( CATEvent evt )
		{
			this.image.sprite = (Sprite) evt.data;
		}
		
		private void UpdateImageFillAmount( CATEvent evt )
		{
			// No fill is computed while no Conductor is available.
			Conductor conductor = Conductor.GetConductor();
			if ( conductor == null )
			{
				return;
			}
			
			if ( this.manager != null )
			{
				// levels[level - 1] holds the current level's threshold and levels[level] the
				// next. For example, at level 2 with thresholds 100 and 250 and 175 experience,
				// the fill is (175 - 100) / (250 - 100) = 0.5.
				int levelRequiredExp = this.manager.table.levels[ this.manager.level - 1 ].experienceRequired;
				int currentExp = this.manager.experience;
				int nextLevelRequiredExp = this.manager.table.levels[ this.manager.level ].experienceRequired;
				
				// A next threshold of zero leaves the previous fill untouched.
				if ( nextLevelRequiredExp == 0 )
				{
					return;
				}

				this.image.fillAmount = ( (float) currentExp - (float) levelRequiredExp ) / ( (float) nextLevelRequiredExp - (float) levelRequiredExp );
			}
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange( ValidateField( "target" ) );

			return results;
		}
	}
}
