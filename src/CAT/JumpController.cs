/*
 * Drives a player jump from "OnJump" input events, using whichever Rigidbody, Rigidbody2D or
 * CharacterController it finds on the object tagged or named "Player". Run caches those
 * components, the context and the clamped timing values. It then subscribes Jump to "OnJump" and,
 * when the animator has the named parameters, subscribes the animation handlers to "Jumping" and
 * "Grounded". Jump and JumpInputFirstFrame decide whether a press starts a jump, counting jumps
 * against numberOfJumpsAllowed. Update then steps the JumpState machine and moves a
 * CharacterController itself, while FixedUpdate adds the held-input extra force to rigidbodies.
 * Landing, reported by PlayerGrounded through OnLand, resets the jump count and hold timer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using EldeVia;


namespace EldeVia.CAT
{
[CATegory("Action/Player"),
CATDescription("Adds jump player controller behaviour.", new string[] { 
    "groundTag: GameObject tag to be used for detecting grounded state. If blank tags will be ignored.",
    "jumpDirection: The direction of the jump.",
    "jumpForce: The amount of force to apply when jumping.",
    "maxJumpTime: The maximum period for which a jump input can be extended (i.e. long press). May be 0 for simple on/off jumps",
	"extraJumpForce: The extra force added to a short jump press by holding down the input. Only applicable if maxJumpTime is enabled",
    "numberOfJumpsAllowed: How many jumps does the player get (1 is typical, 2 is double jump, 3 for triple jumps, etc).",
    "animationTarget: Object to play animations on.",
    "jumpingParameterName: Animation parameter for starting a jump.",
    "groundedParameterName: Animation parameter for landing on the ground.",
    "jumpSound: Sound to play on jump started",
    "inAirJumpSound: Sound to play for second or higher jump while in air.",
    "landSound: Sound to play on landing."
} )]
public class JumpController : CATAction 
{

	// States stepped by Update. JumpFrame marks a jump just accepted by JumpInputFirstFrame and
	// lasts only until the next Update picks Jumping or Falling. Grounded is restored from
	// PlayerGrounded.onGround at the end of each Update.
	public enum JumpState
	{
		Grounded,
		JumpFrame,
		/// <summary>
		/// Jumping means the input is still held within maxJumpTime, so extra upward force keeps
		/// being added. Falling adds gravity to the CharacterController motion only.
		/// </summary>
		Jumping,
		Falling
	}
	
    [Tooltip("The direction of the jump.")]
    public Vector3Value jumpDirection = new Vector3Value( Vector3.up );
    [Tooltip("The amount of force to apply when jumping")]
    public FloatValue jumpForce = new FloatValue( 6.0f );
    [Tooltip("GameObject tag to be used for detecting grounded state. If blank tags will be ignored.")]
    public StringValue groundTag;
	[Tooltip("The maximum period for which a jump input can be extended (i.e. long press)")]
	public FloatValue maxJumpTime = new FloatValue( 0.35f );
	[Tooltip("The extra force added to a short jump press by holding down the input")]
	public FloatValue extraJumpForce = new FloatValue(2.0f);
	[Tooltip("How many jumps does the player get (1 is typical, 2 is double jump, 3 for triple jumps, etc).")]
	public IntegerValue numberOfJumpsAllowed = new IntegerValue( 1 );
	// Read-only view of jumpState. Only the grounded reset in Update goes through the private
	// setter; every other write uses the field directly.
	public JumpState _JumpState {
		get
		{
			return jumpState;
		}
		private set
		{
			jumpState = value;
		}			
	}

    [Header("Animation")]
    [Tooltip("Object to play animations on.")]
    public CATarget animationTarget;
    [Tooltip("Animation parameter for starting a jump.")]
    public StringValue jumpingParameterName;
    [Tooltip("Animation parameter for landing on the ground.")]
    public StringValue groundedParameterName;


    [Header("Sound")]
    [Tooltip("Sound to play on jump started")]
    public AudioClipValue jumpSound;
    [Tooltip("Sound to play for second or higher jump while in air.")]
    public AudioClipValue inAirJumpSound;
    [Tooltip("Sound to play on landing.")]
    public AudioClipValue landSound;

	private Rigidbody playerRigidBody;
	private Rigidbody2D playerRigidBody2d;
	private CharacterController controller;
	// Velocity for the CharacterController path. Only its y is changed, and Update passes it to
	// Move scaled by deltaTime; rigidbodies never read it.
	private Vector3 moveDirection = Vector3.zero;
    private PlayerGrounded playerGrounded;
    private Animator animator;
    private AnimatorControllerParameter jumpingParameter;
    private AnimatorControllerParameter groundedParameter;

    private List<EventSubscription> subscriptions = new List<EventSubscription>();
    private CATContext cachedContext;
    private CATEventManager eventManager;
    // Seconds spent in Jumping since the last accepted jump. Update compares it with
    // cachedMaxJumpTime, and it is reset on jump start and on landing.
    private float curJumpTime = 0.0f;
    private float cachedMaxJumpTime = 0.0f;
	private float cachedExtraJumpForce = 0.0f;
	private float thisFrameExtraJumpForce = 0.0f;
	// Last OnJump value, where 0 means released. It scales the extra force in both Update and
	// FixedUpdate.
	private float inputStrength = 0.0f;
	// Set after a simple jump or when a hold outlasts maxJumpTime, so a held button cannot start
	// another jump. Only an input of 0 clears it.
	private bool waitingForRelease = false;
	private JumpState jumpState = JumpState.Grounded;
	private float cachedVelocityY = 0.0f;
    // Jumps used since last touching ground, compared with numberOfJumpsAllowed on every press.
    private int currentJumps = 0;
    private AudioSource soundSource;

	public override bool IsContinuous 
	{
		get
		{
			return true;
		}
	}

	public override Deferred Run (CATContext context) 
	{
		// A repeated Run while already running just forwards to the base, so the player lookup is
		// not redone and handlers are not subscribed a second time.
		if(IsRunning) return base.Run(context);

		var deferred = base.Run (context);       
		// Looks up by tag first, then by object name. If neither finds a player, the component
		// fields stay unset.
		var player = GameObject.FindGameObjectWithTag ("Player");
		if (player == null)
		{
			player = GameObject.Find ("Player");
		}

	    this.eventManager = context.owner.GetComponent<CATEventManager>();		
		if (player != null)
		{
			this.playerRigidBody = player.GetComponent<Rigidbody>();
			this.playerRigidBody2d = player.GetComponent<Rigidbody2D>();
			this.controller = player.GetComponent<CharacterController> ();
			// PlayerGrounded is added when missing, and is handed the ground tag, OnLand and the
			// event manager.
			this.playerGrounded =  player.GetOrAddComponent<PlayerGrounded>();
            this.playerGrounded.Setup(groundTag.GetValue(context), null, OnLand, this.eventManager);

		    // Any AudioSource in the player's hierarchy is reused; one is added to the player only
		    // when none exists.
		    this.soundSource = player.GetComponentInChildren<AudioSource>();
		    if (soundSource == null)
		    {
		        soundSource = player.GetOrAddComponent<AudioSource>();
            }
		}
        this.currentJumps = 0;
		this.cachedMaxJumpTime = maxJumpTime.GetValue( context );
		// A negative maxJumpTime becomes 0, which makes Jump treat every press as a simple
		// one-shot jump.
		if( this.cachedMaxJumpTime < 0.0f )
			this.cachedMaxJumpTime = 0.0f;

        this.cachedExtraJumpForce = extraJumpForce.GetValue( context );
        this.inputStrength = 0.0f;

		this.cachedContext = context;
		var stateMachine =  context.owner.GetComponent<StateMachine>();
		
	    // Animation is optional. Without an Animator, or when a parameter name is not found, the
	    // matching animation handler is not subscribed.
	    var animationGameObject = animationTarget.First(context);
        if (animationGameObject != null)
        {
            this.animator = animationGameObject.GetComponent<Animator>();
        }
	    if (this.animator != null)
	    {
            //find the parameter to be used
	        this.jumpingParameter = animator.GetParameter(jumpingParameterName.GetValue(context));
	        if (jumpingParameter != null)
	        {
	            subscriptions.Add(stateMachine.Subscribe("Jumping", JumpAnimation));
            }

            //find the parameter to be used
	        this.groundedParameter = animator.GetParameter(groundedParameterName.GetValue(context));
	        if (groundedParameter != null)
	        {
	            subscriptions.Add(stateMachine.Subscribe("Grounded", GroundedAnimation));
            }
        }

        // The jump input subscription is added whether or not animation was set up.
        subscriptions.Add (stateMachine.Subscribe("OnJump", Jump));
		return deferred;
	}


	public override bool Stop ()
	{
		// Returns false without doing anything when not running. Otherwise every subscription made
		// in Run is removed before the base stops.
		if(!IsRunning) return false;
		if(subscriptions != null)
		{
		    foreach(var subscription in subscriptions)
		    {
		        subscription.Unsubscribe();
		    }
		    subscriptions.Clear();
		}
	    return base.Stop();
	}

    public override List<ValidationResult> Validate()
    {
        // Each check below looks only at literal values. Fields set as references are skipped,
        // because their value is only known from a context at run time.
        var results = base.Validate();
        results.AddRange(ValidateField("groundTag"));

        results.AddRange(ValidateField("jumpDirection"));
        if (!jumpDirection.IsReference && jumpDirection.value == Vector3.zero)
        {
            results.Add(ValidationResult.Warning(this, "jumpDirection", "Jump direction is set to zero, player will not be able to jump."));
        }

        results.AddRange(ValidateField("jumpForce"));
        if (!jumpForce.IsReference && jumpForce.value == 0)
        {
            results.Add(ValidationResult.Warning(this, "jumpForce", "Jump force is set to zero, player will not be able to jump."));
        }

        results.AddRange(ValidateField("maxJumpTime"));
        if (!maxJumpTime.IsReference && maxJumpTime.value < 0.0f)
        {
            results.Add(ValidationResult.Warning(this, "maxJumpTime", "Jump time cannot be negative, value will be set to zero."));
        }

        results.AddRange(ValidateField("extraJumpForce"));
        // Extra force needs a positive maxJumpTime; with 0 or less, Jump always takes the simple
        // path. For example, extraJumpForce 2 with maxJumpTime 0 produces this warning.
        if (!extraJumpForce.IsReference && extraJumpForce.value != 0.0f && !maxJumpTime.IsReference && maxJumpTime.value <= 0.0f)
        {
            results.Add(ValidationResult.Warning(this, "extraJumpForce", "Extra Jump Force is specified, but unless Max Jump Time is also specified, it will do nothing."));
        }

        // The mirror case: a positive hold time with an extra force of about 0 also falls back to
        // simple jumps in Jump.
        if (!extraJumpForce.IsReference && Mathf.Approximately(extraJumpForce.value, 0) && !maxJumpTime.IsReference && maxJumpTime.value > 0)
        {
            results.Add(ValidationResult.Warning(this, "maxJumpTime", "Max Jump Time is specified, but unless Extra Jump Force is also specified, it will do nothing."));
        }

        results.AddRange(ValidateField("numberOfJumpsAllowed"));
        if (!numberOfJumpsAllowed.IsReference && numberOfJumpsAllowed.value == 0)
        {
            results.Add(ValidationResult.Warning(this, "numberOfJumpsAllowed", "Allowed jumps is set to zero, player will not be able to jump."));
        }

        results.AddRange(ValidateField("animationTarget"));
        results.AddRange(ValidateField("jumpingParameterName"));
        results.AddRange(ValidateField("groundedParameterName"));

        results.AddRange(ValidateField("jumpSound"));
        results.AddRange(ValidateField("inAirJumpSound"));
        results.AddRange(ValidateField("landSound"));

        return results;
    }

    void OnLand()
    {
        // Landing refunds all jumps and the hold timer, and the "Jumping" event with 0 ends the
        // jump animation value.
        this.currentJumps = 0;
        this.curJumpTime = 0.0f;
        this.eventManager.FireEvent("Landed");
        this.eventManager.FireEvent("Jumping", 0.0f);

        // The land sound plays only when both an AudioSource and a clip exist, and it replaces
        // whatever clip the source held.
        if (soundSource != null)
        {
            var clip = this.landSound.GetValue(this.cachedContext);
            if (clip != null)
            {
                this.soundSource.clip = clip;
                this.soundSource.loop = false;
                this.soundSource.Play();
            }
        }
    }

	
	// evt.data must unbox as a float. This handler is subscribed only when Run found both the
	// animator and the parameter.
	protected void JumpAnimation( CATEvent evt)
	{
        animator.SetAnimationValue(this.jumpingParameter, (float)evt.data);
	}

    protected void GroundedAnimation( CATEvent evt)
    {
        animator.SetAnimationValue(this.groundedParameter, (float)evt.data);
    }

    private void JumpInputFirstFrame( Vector3 directionValue )
    {
        // Values are read from the cached context on every press, so referenced values can change
        // between jumps.
        float cachedJumpForce = jumpForce.GetValue( this.cachedContext );

        int numJumps = numberOfJumpsAllowed.GetValue(this.cachedContext);
        // Being on ground resets the count even without an OnLand call. Example with 2 allowed: a
        // grounded press makes currentJumps 1 and plays jumpSound, an airborne press makes it 2
        // and plays inAirJumpSound, and a third airborne press is refused.
        if (playerGrounded.onGround)
        {
            currentJumps = 0;
        }
        //if we're allowed more jumps, do the jump normally
        if (currentJumps < numJumps)
        {
            this.curJumpTime = 0.0f;
            this.currentJumps++;
            this.jumpState = JumpState.JumpFrame;
            this.eventManager.FireEvent("Jumping", this.inputStrength);

            // With a CharacterController no force is applied here; Update sets its upward speed
            // from jumpForce on the JumpFrame pass.
            if (this.controller == null)
            {
                if (playerRigidBody != null)
                {
                    // Vertical velocity is zeroed first, so an in-air jump gets the full jumpForce
                    // instead of adding to a fall. VelocityChange adds directionValue * jumpForce
                    // directly as velocity, ignoring mass.
                    playerRigidBody.velocity = new Vector3(playerRigidBody.velocity.x, 0, playerRigidBody.velocity.z);
                    playerRigidBody.AddForce(directionValue * cachedJumpForce, ForceMode.VelocityChange);
                    this.jumpState = JumpState.JumpFrame;
                }
                else if (playerRigidBody2d != null)
                {
                    playerRigidBody2d.velocity = new Vector2(playerRigidBody2d.velocity.x, 0);
                    // The 2D body gets the same vector as an impulse, which is divided by its
                    // mass; the z component is dropped in the Vector2 conversion.
                    playerRigidBody2d.AddForce(directionValue * cachedJumpForce, ForceMode2D.Impulse);
                    this.jumpState = JumpState.JumpFrame;
                }
                else
                {
                    Debug.LogWarning("No component to accept jump! Need a CharacterController, Rigidbody, or Rigidbody2d.");
                }
            }
        }
        else
        {
            // A refused press plays no sound and fires no JumpStarted.
            return;
        }

        if (this.soundSource != null)
        {
            AudioClip clip = null;
            // The first jump of a sequence uses jumpSound; each further in-air jump uses
            // inAirJumpSound.
            if (this.currentJumps == 1)
            {
                clip = jumpSound.GetValue(this.cachedContext);
            }
            else
            {
                clip = inAirJumpSound.GetValue(this.cachedContext);
            }

            if (clip != null)
            {
                this.soundSource.clip = clip;
                this.soundSource.loop = false;
                this.soundSource.Play();
            }

        }

        // JumpStarted fires only for the first jump of a sequence, never for in-air jumps.
        if (this.eventManager != null && currentJumps == 1)
        {
            this.eventManager.FireEvent("JumpStarted");
        }
    }

    private void Jump( CATEvent evt )
    {
        // evt.data must unbox as a float. A value of 0 is a release; any other value is a press or
        // a continued hold.
        this.inputStrength = ((float)evt.data);
        if (this.inputStrength == 0)
        {
            //the player has released the jump button
            this.waitingForRelease = false;
            // A release cuts a jump short, so Update stops adding extra force and applies gravity
            // instead.
            if (this.jumpState != JumpState.Grounded)
            {
                this.jumpState = JumpState.Falling;
            }
            this.eventManager.FireEvent("Jumping", 0.0f);
            return;
        }

        //if we're waiting for the player to let off the jump button, do nothing
        if (waitingForRelease)
        {
            // While waiting for release, a press or held input starts nothing and keeps reporting
            // 0 for "Jumping".
            this.eventManager.FireEvent("Jumping", 0.0f);
            return;
        }
        Vector3 directionValue = jumpDirection.GetValue( this.cachedContext);

        //if maxJumpTime or extraJumpForce are zero, just do a normal simple jump and ignore the longer jump logic
        if (Mathf.Approximately(cachedMaxJumpTime,0) || Mathf.Approximately(cachedExtraJumpForce, 0 ))
        {
            // Simple mode applies when either the hold time or the extra force is about 0.
            // waitingForRelease is set before the jump, so Update moves JumpFrame straight to
            // Falling and the held button cannot jump again.
            this.waitingForRelease = true;
            JumpInputFirstFrame(directionValue);
        }
        else
        {
            //still need to wait for jump button start
            if (waitingForRelease)
            {
                return;
            }

            //if we aren't already launching into the air, attempt to start another jump
            if (this.jumpState != JumpState.Jumping && this.jumpState != JumpState.JumpFrame )
            {
                // A press outside JumpFrame and Jumping tries a new jump, which becomes an in-air
                // jump if jumps remain.
                JumpInputFirstFrame(directionValue);
            }
            else
            {
                //otherwise keep on jumping
                this.jumpState = JumpState.Jumping;
            }
        }
    }
	
	// Only rigidbody jumps in the Jumping state get force here; the CharacterController path adds
	// its extra speed in Update instead.
	void FixedUpdate()
	{
		//only apply jump physics for rigidbody
		if( this.controller != null || this.jumpState != JumpState.Jumping )
			return;

		var directionValue = jumpDirection.GetValue( this.cachedContext);		
		// Example: direction up, extraJumpForce 2, inputStrength 1 and fixedDeltaTime 0.02 give an
		// impulse of 0.04 per step, about 0.7 in total over a 0.35 second hold.
		var impulse = directionValue * this.cachedExtraJumpForce * this.inputStrength * Time.fixedDeltaTime;
		if (playerRigidBody != null)
		{
			playerRigidBody.AddForce( impulse, ForceMode.Impulse);
		}
		else if (playerRigidBody2d != null)
		{
			playerRigidBody2d.AddForce( impulse, ForceMode2D.Impulse);
		}

	}
	// A small downward y used while grounded, so the CharacterController's Move still pushes
	// slightly down rather than not at all.
	private static float minMove = -.0001f;

	void Update () 
	{
		// Nothing to do before the first Run, which finds the player.
		if( this.cachedContext == null )
			return;
		// Each Update advances the state and sets moveDirection.y; only a CharacterController is
		// then moved with it.
		switch( this.jumpState )
		{
			case JumpState.JumpFrame:
				// The CharacterController's upward speed starts at jumpForce. onGround is cleared
				// so the grounded check at the end of this Update does not reset the state.
				this.moveDirection.y = jumpForce.GetValue( this.cachedContext);
				this.playerGrounded.onGround = false;
                this.eventManager.FireEvent("Grounded", 0.0f);
                // A simple jump, with waitingForRelease already set by Jump, goes straight to
                // Falling; a variable jump goes to Jumping.
                if (this.waitingForRelease)
                {
                    this.jumpState = JumpState.Falling;
                }
                else
                {
                    this.jumpState = JumpState.Jumping;
                }
                break;
			case JumpState.Jumping:
				// Example: with maxJumpTime 0.35 at 60 frames per second, the hold lasts about 21
				// frames before switching to Falling.
				this.curJumpTime += Time.deltaTime;
				//if I've held jump past the end, don't allow another jump until I let go
			    if (this.curJumpTime > this.cachedMaxJumpTime)
			    {
			        this.eventManager.FireEvent("Jumping", 0.0f);
			        this.jumpState = JumpState.Falling;
					this.waitingForRelease = true;
			    }
			    else
			    {
			        this.eventManager.FireEvent("Jumping", inputStrength);
			    }
				// Extra upward speed is added even on the frame the hold ends. For example,
				// extraJumpForce 2 at input 1 adds 2 per second of hold.
				this.moveDirection.y += this.cachedExtraJumpForce * Time.deltaTime * this.inputStrength;
				break;
			case JumpState.Falling:
                this.eventManager.FireEvent("Jumping", 0.0f);
                // Only the y component falls. With jumpForce 6 and gravity -9.81, a simple
                // CharacterController jump rises for about 0.61 seconds.
                this.moveDirection.y += Physics.gravity.y * Time.deltaTime;
                break;
			default:
				this.moveDirection.y = minMove;
				break;
		}

		if( this.controller != null )
		{
		    this.controller.Move(this.moveDirection * Time.deltaTime);
		}
        
        // When PlayerGrounded reports ground, any state returns to Grounded at the end of the
        // frame.
        if (this.playerGrounded.onGround)
		{
			this._JumpState = JumpState.Grounded;
		}
	}


}


}
