/*
 * Holds two pathing settings for an obstacle: whether it blocks movement entirely, and a signed
 * change to the cost of moving through it.
 */
using UnityEngine;

public class ModifyPath : MonoBehaviour {
	
	[Tooltip("Set to true if you never want an agent to move through this obstacle.")]
	public bool blockPath = false;
	[Tooltip ("Set to a positive value to increase the cost, and negative to decrease the cost of moving through this obstacle. Note that moving in cardinal directions costs 1 by default, and intermediary directions 1.414")]
	public float costModifier = 0f;
}
