/*
 * How a dialog's lines play: in series, only the first, or a single random one.
 */
namespace EldeVia.RPG.Dialogues
{
    public enum DialogPlaybackType { Serial, FirstOnly, SingleRandom}
}
