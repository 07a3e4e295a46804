/*
 * Picks the closest interaction target within a radius, measured in 3D or 2D.
 */
namespace EldeVia.RPG.Interactions
{
    public enum InteractionTargetSelectionMethod { ClosestWithinRadius3D, ClosestWithinRadius2D }
}
