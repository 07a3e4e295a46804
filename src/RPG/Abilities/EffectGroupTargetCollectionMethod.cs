/*
 * Whether an effect group collects its targets all at once or progressively.
 */
namespace EldeVia.RPG.Abilities
{
    public enum EffectGroupTargetCollectionMethod { All, Progressive }
}
