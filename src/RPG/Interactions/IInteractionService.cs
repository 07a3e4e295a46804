/*
 * Interaction service contract whose only member returns the prefab for interaction selection.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Dialogues;
using EldeVia.Storage;

namespace EldeVia.RPG.Interactions
{
    public interface IInteractionService : IService, ICATEventManager
    {
        GameObject GetInteractionSelectionPrefab();
    }
}
