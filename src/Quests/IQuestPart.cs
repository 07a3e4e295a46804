/*
 * Quest progress states, plus a quest part with a settable status and an Activate call.
 */
using EldeVia.Storage;

namespace EldeVia.Quests
{
    /// <summary>
    /// Inactive is the zero member, so a default QuestStatus reads as Inactive.
    /// </summary>
    public enum QuestStatus { Inactive, Active, Complete }

    public interface IQuestPart
    {
        QuestStatus Status { get; set; }
        void Activate();
    }
}
