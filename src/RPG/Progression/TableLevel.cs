using System;
using UnityEngine;
using UnityEngine.Events;

using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Player;
using EldeVia.RPG.Stats;

namespace EldeVia.RPG.Progression {
	/**
	 * <summary>Describes the skill points gain and other rewards for reaching a given level in a specific progression path.</summary>
	 */
	[System.Serializable]
	public class TableLevel {
		/** <summary>How much experience this level requires to unlock.</summary> */
		public int experienceRequired;
		/** <summary>The title of your character when this level is unlocked.</summary> */
		public LocalizedValue title;
		/** <summary>The actions to execute when this level is unlocked.</summary> */
		public ActionList actions;
		/** <summary>The actions to execute when this level is locked.</summary> */
		public ActionList removeActions;

		/**
		 * <summary>Grants a level of this table.</summary>
		 * <param name="context">The context to run with.</param>
		 * <param name="character">The character to grant to.</param>
		 * <returns>A Deferred to grant the level.</returns>
		 */
		public Deferred Grant(CATContext context, Character character) {
			// A blank or missing localized title leaves the character's current title in place, and
			// a manager other than the player's has no character to title.
			String localTitle = title.GetValue(context);
			if(!String.IsNullOrEmpty(localTitle) && character != null) character.title = localTitle;
			// The actions run in a child context so that the "Character" entry is visible to them
			// without being added to the caller's scope.
			CATContext newContext = new CATContext(context);
			newContext.scope["Character"] = new CharacterValue(character);

			// With no actions the title change is the whole grant, and the result is an
			// already-succeeded Deferred.
			if(actions == null) return Deferred.Succeed(true);
			// A fresh copy of the action list runs each time, so one table entry can be granted
			// again while an earlier run is still pending.
			ActionList newActions = GameObject.Instantiate(actions) as ActionList;
			// The copy is destroyed only after the run completes, and the run's result is passed
			// on unchanged.
			return newActions.Run(newContext).AddCallback((object res, object[] p) => { 
				GameObject.Destroy(newActions.gameObject);
				return res;
			});
		}

		/**
		 * <summary>Removes a level of this table.</summary>
		 * <param name="context">The context to run with.</param>
		 * <param name="character">The character to remove from.</param>
		 * <param name="manager">The progression manager that removed the level.</param>
		 * <returns>A Deferred to remove the level.</returns>
		 */
		public Deferred Remove(CATContext context, Character character, ProgressionManager manager) {
			String localTitle = title.GetValue(context);
			// The title handling only runs when this level defines a title and the player's
			// manager removes it.
			if(!String.IsNullOrEmpty(localTitle) && character != null) {
				ExperienceTable table = character.GetProperty<ExperienceTable>();
				if(table != null) {
					Conductor cond = Conductor.GetConductor();
					if(cond != null) {
						IPlayerService player = cond.GetLocalServiceByInterface<IPlayerService>();
						// A table lookup is only done for the local player's own character; any
						// other character with a table reaches the throw below.
						if(player != null && player.GetCharacter() == character) {
							if(manager != null) {
								// The entry is the manager's current level, which callers have
								// already lowered by the time this runs: the level that remains.
								character.title = table.levels[manager.level-1].title.GetValue(context);
							}
						} else {
							throw new NotImplementedException("Not currently supported.");
						}
					}
				}
			}
			// The remove actions get the same child-context treatment as the grant actions.
			CATContext newContext = new CATContext(context);
			newContext.scope["Character"] = new CharacterValue(character);

			if(removeActions == null) return Deferred.Succeed(true);
			ActionList newActions = GameObject.Instantiate(removeActions) as ActionList;
			return newActions.Run(newContext).AddCallback((object res, object[] p) => { 
				GameObject.Destroy(newActions.gameObject);
				return res;
			});
		}
	}
}
