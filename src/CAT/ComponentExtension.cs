/*
 * Adds a GetOrAddComponent extension to GameObject that returns the existing component of type T,
 * or adds one when none is found.
 */
using UnityEngine;
namespace EldeVia.CAT {
    public static class ComponentExtension {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component {
            T component = gameObject.GetComponent<T>();
            if (component == null) {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }
    }
}
