/*
 * Which side a dialogue portrait is inserted on; Left is the zero default.
 */
namespace EldeVia.RPG.Dialogues
{
    public enum PortraitInsert { Left, Right}
}
