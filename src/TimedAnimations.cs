using UnityEngine;

public class TimedAnimations : MonoBehaviour {

	private Animator animator;
	public float Timer;
	public float PauseTime;
	
	
	// Use this for initialization
	void Start () {
		animator = GetComponent<Animator>();
	}

	// Update is called once per frame
	void Update () 
	{
		Timer += Time.deltaTime;
		// Replays every 1 + PauseTime seconds, e.g. every 3 s with PauseTime 2.
		if (Timer > 1 + PauseTime) 
		{
			Timer = 0;
			animator.Play("PlayOnce");
		}
	}
}
