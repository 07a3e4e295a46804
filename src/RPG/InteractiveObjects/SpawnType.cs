/*
 * Whether spawning uses every entry or a random choice; All is the zero default.
 */
namespace EldeVia.RPG.InteractiveObjects
{
    public enum SpawnType { All, Random }
}
