/*
 * Shared CAT enumerations: how triggers fire, action flags, 2D controller modes, fade direction,
 * how often bindings are checked, and how a set of items is run.
 */
using System;

namespace EldeVia.CAT {
	[Serializable]
	public enum CATriggerType {
		FiresOnAndOff,
		FiresOnOnly,
		TargetedTrigger
	}
	
	/// <summary>
	/// Each member is a distinct bit, so Stop, Else and Complete can be combined, and None is zero.
	/// </summary>
	[Flags]
	public enum CATActionType {
		None = 0,
		Stop = 1 << 0,
		Else = 1 << 1,
		Complete = 1 << 2
	}

	public enum ControllerMode2D {
		TopDownMode,
		SideScrollMode
	}
	
	public enum FadeType {
		Out,
		In
	}

	public enum BindingCheckFrequency {
		Update,
		FixedUpdate,
		EndOfFrame,
		TenTimesPerSecond,
		FiveTimesPerSecond,
		TwicePerSecond,
		EverySecond,
		EveryTwoSeconds,
		EveryFiveSeconds,
		EveryTenSeconds,
		EveryFifteenSeconds,
		EveryThirtySeconds,
		EveryMinute,
		EveryFiveMinutes,
		EveryTenMinutes,
		Never
	}

	public enum RunType {
		serial,
		parallel,
		singleRandom,
		shuffle,
		multipleRandom
	}
}
