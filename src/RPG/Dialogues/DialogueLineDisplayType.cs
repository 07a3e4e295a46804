namespace EldeVia.RPG.Dialogues
{
    /// <summary>
    /// Default is 0 and is the default.
    /// </summary>
    public enum DialogueLineDisplayType { Default, Windowed, SpeechBubble}
}
