/*
 * Switch actions: on, off or toggle; On is the zero default.
 */
namespace EldeVia.RPG.InteractiveObjects
{
    public enum SwitchActionType { On, Off, Toggle }
}
