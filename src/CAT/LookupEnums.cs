/*
 * Target lookup kinds for CAT, and a serializable pair of string values naming the text to replace
 * and its replacement.
 */
using UnityEngine;
using System;

namespace EldeVia.CAT {
	public enum CATargetType {
		None,
		Player,
		Owner,
		Targeted,
		Named,
		Tagged,
		Local,
		Global,
		AssetBundle,
		Effector,
		Nearest
	}

	[Serializable]
	public struct ReplaceOptions {
		public CAT.Values.StringValue oldValue;
		public CAT.Values.StringValue newValue;
	}
}
