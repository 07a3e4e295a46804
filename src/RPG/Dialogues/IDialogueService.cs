/*
 * Dialogue service contract. It supplies the default display type and, through a context, the
 * speech bubble prefab, dialog window, window parent and player sprite. Dialogue state is looked
 * up by Dialogue or id, and NPC state by name, with a call to add NPC state. It also exposes
 * settable active-window, active-dialogue, portrait-slot and audio-mixer-group properties, and a
 * state reset.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Storage;

namespace EldeVia.RPG.Dialogues
{
    public interface IDialogueService : IService, ICATEventManager
    {
        /// <summary>
        /// Get-only here, unlike every other property of this interface.
        /// </summary>
        DialogueLineDisplayType DefaultDisplayType { get;  }
        GameObject GetDefaultSpeechBubblePrefab(CATContext context);
        GameObject GetDefaultDialogWindow(CATContext context);
        Transform GetWindowParent(CATContext context);
        Sprite GetPlayerSprite(CATContext context);

        DialogueState GetDialogueState(Dialogue dialog);
        DialogueState GetDialogueState(string dialogueID);
        NPCDialogueState GetNPCDialogueState(string npcName);

        /// <summary>
        /// Adds a new NPC state, so that GetNPCDialogueState finds it before the next load.
        /// </summary>
        void AddNPCDialogueState(NPCDialogueState state);

        bool DialogueWindowIsActive { get;  set; }
        Dialogue ActiveDialogue { get; set; }
        PortraitInsert PortraitInsertSlot { get; set; }

        CAT.Values.AudioMixerGroupValue AudioMixerGroup { get; set; }

        void ResetDialogueState();
    }
}
