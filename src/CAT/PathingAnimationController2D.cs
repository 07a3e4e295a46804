/*
 * Mirrors a pathing agent's events onto animators. Run hashes the two parameter names, collects an
 * Animator from every animation target and subscribes to the agent's "StartedPathing",
 * "StoppedPathing" and "NavDirectionChanged2D" events. Those events set the moving bool or the
 * direction integer on each animator. Stop clears the moving bool before unsubscribing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using System;

using EldeVia.CAT.Values;
using EldeVia.AI;

namespace EldeVia.CAT
{
	[CATegory("Action/Player")]
	public class PathingAnimationController2D : CATAction 
	{
		public CATarget pathingAgentTarget;
		public CATarget animationTarget;

		public StringValue directionParameterName; 

		public StringValue movingParameterName; 

		public FloatValue speed = new FloatValue(5f);

		IPathingManager agent;

		List<Animator> animators;

		int movingParamID;
		int directionParamID;

		List<EventSubscription> subscriptions;

		public override bool IsContinuous 
		{
			get
			{
				return true;
			}
		}	

		public override
			Deferred Run (CATContext context) 
		{
			// A repeated Run while already running forwards to the base without subscribing again.
			if(IsRunning) return base.Run(context);
			var deferred = base.Run (context);

			// A hash computed in an earlier Run is kept, so each name is read only while its
			// cached ID is still 0.
			movingParamID = movingParamID != 0 ? movingParamID : Animator.StringToHash(movingParameterName.GetValue(context));

			directionParamID = directionParamID != 0 ? directionParamID : Animator.StringToHash(directionParameterName.GetValue(context));

			agent = pathingAgentTarget.First(context).GetComponent<IPathingManager>();

			animators = new List<Animator>();
			// A target without an Animator adds null, which the handlers skip with Unity's object
			// null check.
			animationTarget.WithTargets(context, gobj =>
			{
				animators.Add(gobj.GetComponent<Animator>());
			});

			subscriptions = new List<EventSubscription>()
			{
				agent.Subscribe("StartedPathing", SetMoving),
				agent.Subscribe("StoppedPathing", UnsetMoving),
				agent.Subscribe("NavDirectionChanged2D", ChangeDirection)
			};


			return deferred;
		}

		public override bool Stop ()
		{
			if(!IsRunning) return false;
			// Moving is cleared first, so animators are not left in the moving state once the
			// agent events stop arriving.
			UnsetMoving(null);
			for(int i=0; i< subscriptions.Count;i++)
			{
				subscriptions[i].Unsubscribe();
			}
			subscriptions.Clear();
			return base.Stop();
		}

		void SetMoving(CATEvent evt)
		{
			for(int i = 0; i< animators.Count; i++)
			{
				if(animators[i])
				{
					animators[i].SetBool(movingParamID, true);
				}
			}
		}

		void UnsetMoving(CATEvent evt)
		{
			for(int i = 0; i< animators.Count; i++)
			{
				if(animators[i])
				{
					animators[i].SetBool(movingParamID, false);
				}
			}
		}

		void ChangeDirection(CATEvent evt)
		{
			// evt.data must be a boxed int direction; null animators are skipped.
			int cardinalDirection = (int)evt.data;
			for(int i = 0; i< animators.Count; i++)
			{
				if(animators[i])
				{
					animators[i].SetInteger(directionParamID, cardinalDirection);
				}
			}
		}
	}
}
