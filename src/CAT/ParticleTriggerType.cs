/*
 * Particle trigger modes: enter and exit, or inside and outside.
 */
namespace EldeVia.CAT {
	public enum ParticleTriggerType {
		enterExit,
		insideOutside
	}
}
