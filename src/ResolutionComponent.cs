/*
 * Holds one screen resolution; its text form serves as the lookup key and the saved key.
 */
using UnityEngine;

public class ResolutionComponent : MonoBehaviour
{
	public string ResolutionString { get { return Resolution.ToString(); } }
	public Resolution Resolution { get; set; }
}
