/*
 * What a moving platform does on collision: None, Stop or Fall; None is the zero default.
 */
namespace EldeVia.RPG.InteractiveObjects
{
    public enum MovingPlatformCollisionBehavior { None, Stop, Fall }
}
