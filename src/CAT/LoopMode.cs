/*
 * Serializable loop modes: play once, loop, or ping-pong.
 */
using System;

namespace EldeVia.CAT {
	[Serializable]
	public enum LoopMode
	{
		None,
		Loop,
		PingPong
	}
}
