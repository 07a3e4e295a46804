/*
 * Door actions: open, close or toggle; Open is the zero default.
 */
namespace EldeVia.RPG.InteractiveObjects
{
    public enum DoorActionType { Open, Close, Toggle }
}
