/*
 * Represents one selectable reply inside a dialogue line. Selecting it records the choice on the
 * parent Dialogue, fires events and runs its child actions. Once those actions finish, it can jump
 * to another line or end the dialogue. Else actions run separately through OtherResponseClicked.
 * Every run uses the context last passed to SetContext, so SetContext must be called before Select
 * or OtherResponseClicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using EldeVia.CAT;
using EldeVia.CAT.Values;


namespace EldeVia.RPG.Dialogues
{
    [CATegory("RPG/Dialogues", 0, 1)]
    [CATAllowChildActionTypes(CATActionType.Else)]
    public class DialogueResponse : CATComponent
    {    
        public LocalizedValue line;
        
        public StringValue nextLineName;
        
        public BoolValue exitsDialogue;

        #region Internals

        /// <summary>
        /// Stop-type and Else actions are left out.
        /// </summary>
        public List<CATAction> Actions => this.FilterChildren<CATAction>(a => !a.HasActionType(CATActionType.Stop) && !a.HasActionType(CATActionType.Else));

        /// <summary>
        /// Else children run only through OtherResponseClicked, never as part of Select.
        /// </summary>
        public List<CATAction> ElseActions => this.FilterChildren<CATAction>(a => a.HasActionType(CATActionType.Else));

        CATContext context;
        Dialogue dialogue;
        #endregion

        void Awake()
        {
            dialogue = GetComponentInParent<Dialogue>();
        }

        public void Select()
        {
            SetRespnseChosen();
            
            dialogue.FireEvent(name, this);
            dialogue.FireEvent("OnDialogueResponse", this);

            // The jump to the next line and the exit wait for the actions to finish.
            // ResponseClicked below is called straight away, without waiting for them.
            RunActions(Actions, context).AddCallback((r, o) =>
            {
                string nextLine = nextLineName.GetValue(context);
                if (!string.IsNullOrEmpty(nextLine))
                {
                    dialogue.SkipToLine(context, nextLine);
                }
                if (exitsDialogue.GetValue(context))
                {
                    dialogue.Hide(context);
                }

                return r;
            });
            GetComponentInParent<DialogueLine>().ResponseClicked(this);
        }

        public void SetContext(CATContext context)
        {
            this.context = context;
        }

        public void OtherResponseClicked()
        {
            RunActions(ElseActions, context);
        }

        /// <summary>
        /// Stops both the regular and the Else actions, so whichever list was started is halted.
        /// </summary>
        public void Hide()
        {
            var actions = Actions;
            for (int i = 0; i < actions.Count; ++i)
            {
                actions[i].Stop();
            }

            actions = ElseActions;
            for (int i = 0; i < actions.Count; ++i)
            {
                actions[i].Stop();
            }
        }

        void SetRespnseChosen()
        {
            Dialogue dialogue = GetComponentInParent<Dialogue>();
            if (dialogue != null)
            {
                dialogue.SetResponseChosen(name);
            }
        }
    }
}
