/*
 * How a patrol point is chosen: the first available one or a random available one.
 */
namespace EldeVia.RPG.NPCs
{
    public enum PatrolPointSelectionType { FirstAvailable, RandomAvailable }
}
