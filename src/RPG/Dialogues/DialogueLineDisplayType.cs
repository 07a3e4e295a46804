namespace EldeVia.RPG.Dialogues
{
    /// <summary>
    /// None is 0 and is the default.
    /// </summary>
    public enum DialogueLineDisplayType { None, Windowed, SpeechBubble}
}
