/*
 * Controls the player through a pathing manager. Run finds the object tagged or named "Player",
 * gets or adds its pathing manager at walkSpeed, and subscribes handlers for "OnWalk", "OnRun",
 * "OnStrafe" and "OnTurn", plus animation events when the named Animator parameters exist. Walk
 * sends the agent to wherever a ray from the main camera through the mouse hits; Run swaps between
 * walk and run speed, Strafe moves sideways and Turn rotates the player. While moving, Update
 * polls the agent and either fires "Stopped" or feeds the agent speed to the walking parameter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using System;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;

namespace EldeVia
{
	namespace AI
	{
		[CAT.CATegory("Action/Player"),
		CAT.CATDescription("Adds Nav Mesh controller behaviour.", new string[] { 
			"walkSpeed: Nav Mesh speed while walking.",
			"runSpeed: Nav Mesh speed while running." } )]
		public class PathingController : CAT.CATAction
		{

		    [Header("Animation")]
		    public CAT.CATarget animationTarget;
		    public CAT.Values.StringValue walkingParameterName;
		    public CAT.Values.StringValue strafingParameterName;



		    [Tooltip("Nav Mesh speed while walking.")]
			public FloatValue walkSpeed = new FloatValue( 1.0f );
			[Tooltip("Nav Mesh speed while running.")]
			public FloatValue runSpeed = new FloatValue( 2.0f );

			private Animator animator;
			private AnimatorControllerParameter walkingParameter;
			private AnimatorControllerParameter strafingParameter;


		    private IPathingManager agent;
		    private float currentSpeed;
		    protected Vector3 currentVelocity;
		    // Cleared by Walk and Run and set by StoppedMoving; Update polls the agent only while
		    // it is false.
		    protected bool stoppedMoving = true;
			List<CAT.EventSubscription> subscriptions = new List<CAT.EventSubscription>();

			protected float walkInput;
			protected float strafeInput;
			protected float turnInput;

            // Found in Run; Strafe and Turn move and rotate this object directly.
            private GameObject playerObject;
			private CAT.CATContext cachedContext;
			private CAT.CATEventManager eventManager;
			
		    public override bool IsContinuous 
		    {
		        get
		        {
		            return true;
		        }
		    }


		
		    public override Deferred Run (CAT.CATContext context) 
		    {
		        // A repeated Run while already running forwards to the base without finding the
		        // player or subscribing again.
		        if(IsRunning)return base.Run( context );
		        var deferred = base.Run(context);

				playerObject = GameObject.FindGameObjectWithTag ("Player");
				if (playerObject == null)
				{
					playerObject = GameObject.Find ("Player");
				}
				
                // The agent starts at walkSpeed until an OnRun event changes it.
                this.agent = playerObject.GetOrAddPathingManager();
                this.currentSpeed = walkSpeed.GetValue(context);
                this.agent.Speed = currentSpeed; 
				this.cachedContext = context;
				this.eventManager = cachedContext.owner.GetComponent<CAT.CATEventManager>();
				
                var stateMachine = context.owner.GetComponent<CAT.StateMachine>();

                // The list is rebuilt on each fresh Run, and Stop clears it after unsubscribing.
                subscriptions = new List<CAT.EventSubscription>();
				subscriptions.Add( stateMachine.Subscribe("OnWalk", Walk));
				subscriptions.Add( stateMachine.Subscribe("OnRun", Run));
				subscriptions.Add( stateMachine.Subscribe("OnStrafe", Strafe));
				subscriptions.Add( stateMachine.Subscribe("OnTurn", Turn));

				//now to handle animations
			    var animationGameObject = animationTarget.First(context);
		        if (animationGameObject != null)
		        {
		            this.animator = animationGameObject.GetComponent<Animator>();
                }
                if (this.animator != null)
                {
                    //find the parameter to be used
                    this.walkingParameter = GetParameter(walkingParameterName.GetValue(context), animator);
                    // The Walking and Stopped handlers both drive walkingParameter, so neither is
                    // subscribed without it.
                    if (walkingParameter != null)
                    {
                        subscriptions.Add(stateMachine.Subscribe("Walking", WalkAnimation));
                        subscriptions.Add(stateMachine.Subscribe("Stopped", StoppedMoving));
                    }

                    //find the parameter to be used
                    this.strafingParameter = GetParameter(strafingParameterName.GetValue(context), animator);
                    if (strafingParameter != null)
                    {
                        subscriptions.Add(stateMachine.Subscribe("Strafing", StrafeAnimation));
                    }
                }

                return deferred;
		    }
		

			public override bool Stop ()
			{
				if(!IsRunning) return false;
				foreach(var subscription in subscriptions)
				{
					subscription.Unsubscribe();
				}
				subscriptions.Clear();
				return base.Stop();
			}

			public override List<CAT.ValidationResult> Validate()
			{
				var results = base.Validate();
				results.AddRange(ValidateField("walkSpeed"));
				results.AddRange(ValidateField("runSpeed"));
				if(!walkSpeed.IsReference && walkSpeed.value == 0.0f)
				{
					results.Add(CAT.ValidationResult.Warning(this, "walkSpeed", "Walk speed is set to zero, player will not be able to move while walking."));
				}
				
				if(!runSpeed.IsReference && runSpeed.value == 0.0f)
				{
					results.Add(CAT.ValidationResult.Warning(this, "runSpeed", "Run speed is set to zero, player will not be able to move while running."));
				}

                return results;
			}


            // Linear search by exact name. Null means the parameter is missing, and its handlers
            // stay unsubscribed.
            protected AnimatorControllerParameter GetParameter(string paramName, Animator animator)
            {
                foreach (var parameter in animator.parameters)
                {
                    if (parameter.name == paramName)
                    {
                        return parameter;
                    }
                }
                return null;
            }

	        protected void WalkAnimation(CAT.CATEvent evt)
	        {
	            SetAnimationValue(walkingParameter, evt.data);
	        }

	        protected void StrafeAnimation(CAT.CATEvent evt)
	        {
	            SetAnimationValue(strafingParameter, evt.data);
	        }

	        protected void SetAnimationValue(AnimatorControllerParameter parameter, System.Object data)
	        {
	            // data must unbox as a float for Bool and Float, and as an int for Int; a Trigger
	            // ignores it, and any other type leaves the animator unchanged. For example, a
	            // Bool gets true for 0.5 and false for 0.
	            switch (parameter.type)
	            {
	                case AnimatorControllerParameterType.Bool:
	                    animator.SetBool(parameter.name, ((float) data) != 0.0f);
	                    break;
	                case AnimatorControllerParameterType.Float:
	                    animator.SetFloat(parameter.name, (float) data);
	                    break;
	                case AnimatorControllerParameterType.Int:
	                    animator.SetInteger(parameter.name, (int) data);
	                    break;
	                case AnimatorControllerParameterType.Trigger:
	                    animator.SetTrigger(parameter.name);
	                    break;
	            }
	        }

		    private void Walk (CAT.CATEvent evt)
		    {
			    RaycastHit hit;
				// Every OnWalk casts a ray from the main camera through the current mouse
				// position; without a hit, the destination is left unchanged.
				Ray cameraRay = Camera.main.ScreenPointToRay(Input.mousePosition);
				
				this.stoppedMoving = false;
				//mouse button down, fixed camera games.
				if(Physics.Raycast(cameraRay, out hit))
				{
					agent.Destination = hit.point;
				}				
				
			    this.walkInput = (float) evt.data;

			    if (this.eventManager != null)
			    {
			        // The event carries the agent's absolute speed, not the input value.
			        this.eventManager.FireEvent("Walking", Mathf.Abs(agent.Speed));
			    }
		    }

		    private void Run (CAT.CATEvent evt)
		    {
		        float input = (float) evt.data;
				this.stoppedMoving = false;
		        // Any non-zero input selects runSpeed and 0 returns to walkSpeed; the new speed is
		        // pushed to the agent at once.
		        if (input == 0f)
		        {
		            currentSpeed = walkSpeed.GetValue(this.cachedContext);
		        }
		        else
		        {
		            currentSpeed = runSpeed.GetValue(this.cachedContext);
		        }

				this.agent.Speed = currentSpeed;
		    }

		    private void Strafe (CAT.CATEvent evt)
		    {
		        float input = (float) evt.data;
		        // Passes the player's right vector scaled by input and current speed to the agent.
		        // For example, input -1 at speed 1 gives the left vector with length 1.
		        this.agent.Move(playerObject.transform.right * input * currentSpeed);
		        if (this.eventManager != null)
		        {
		            this.eventManager.FireEvent("Strafing", Mathf.Abs(agent.Speed));
		        }

		    }

			private void StoppedMoving( CAT.CATEvent evt)
			{
				// Marks the player as stopped, so Update stops polling until the next Walk or Run.
				this.stoppedMoving = true;
				float value = (float)evt.data;
				SetAnimationValue( walkingParameter, value);
			}

		    private void Turn (CAT.CATEvent evt)
		    {

			    float input = (float)evt.data;
				// input is used as an angle about the player's up vector, applied once per OnTurn
				// event.
				playerObject.transform.Rotate( playerObject.transform.up, input);
		    }
			
			void Update()
			{
				if(!IsRunning) return;
				
				if(eventManager != null && walkingParameter != null && !stoppedMoving)
				{
					// When the agent has stopped, "Stopped" fires with 0; otherwise the walking
					// parameter gets the agent's speed every frame.
					if(!agent.IsMoving)
					{
						eventManager.FireEvent("Stopped", Mathf.Abs(0f));
					}
					else
					{
						SetAnimationValue( walkingParameter, Mathf.Abs(agent.Speed));
					}
				}
			}


		}

	}
}
