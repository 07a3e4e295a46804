using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    /// <summary>
    /// If attached to a list, than it will be used for overriding the list prefab when generating a ListDataBind.
    /// </summary>
    [DisallowMultipleComponent]
    public class ListPrefabOverrider : MonoBehaviour
    {
        /// <summary>
        /// optional override prefab for list
        /// </summary>
        public GameObject overridePrefab;
    }
}
