/*
 * Serializable choice between accelerating and decelerating.
 */
using System;

namespace EldeVia.CAT {
	[Serializable]
	public enum VelocityEvaluation
	{
		Accelerate,
		Decelerate
	}
}
