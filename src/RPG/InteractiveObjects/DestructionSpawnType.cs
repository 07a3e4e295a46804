/*
 * What spawns on destruction: None, all pieces or random pieces; None is the zero default.
 */
namespace EldeVia.RPG.InteractiveObjects
{
    public enum DestructionSpawnType { None, AllPieces, RandomPieces }
}
