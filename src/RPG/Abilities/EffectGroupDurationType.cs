/*
 * How long an effect group lasts: instant, for a duration, or permanent.
 */
namespace EldeVia.RPG.Abilities
{

    public enum EffectGroupDurationType { Instant, Duration, Permanent }
}
