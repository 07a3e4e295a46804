/*
 * Quest service contract. Granting, removing, completing and resetting quests return a Deferred,
 * and granting also accepts a Quest object instead of a name. Most of these take a CATContext, but
 * ResetQuest does not. Quests are loaded from a GameObject and unloaded by name or all together.
 * Properties expose the loaded, active and completed quests, the top quest, the localization
 * service and a HasLoaded flag.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Storage;
using EldeVia.AssetBundles;

namespace EldeVia.Quests
{
    public interface IQuestService : IService, ICATEventManager
    {
        Deferred GrantQuest(CATContext context, Quest quest);
        Deferred GrantQuest(CATContext context, string questName);
        Deferred RemoveQuest(CATContext context, string questName);
        Deferred CompleteQuest(CATContext context, string questName);
        Deferred ResetQuest(string questName);
        Deferred ResetAllQuests(CATContext context);
        void SetTopQuest(string questName);
        

        void LoadQuests(GameObject quests);
        void UnloadQuest(string questName);
        void UnloadAllQuests();
        Quest GetQuest(string questName);

        List<Quest> LoadedQuests { get; }
        List<Quest> ActiveQuests { get; }
        /// <summary>
        /// Completed quests use a separate CompletedQuest type, not Quest.
        /// </summary>
        List<CompletedQuest> CompletedQuests { get; }
        /// <summary>
        /// Settable directly as well as by name through SetTopQuest.
        /// </summary>
        Quest TopQuest { get; set; }

        /// <summary>
        /// Typed as the concrete LocalizationService class rather than ILocalizationService.
        /// </summary>
        Localization.LocalizationService LocService { get; }
        
        bool HasLoaded { get; }
    }
}
