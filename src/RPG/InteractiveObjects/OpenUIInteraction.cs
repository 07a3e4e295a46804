/*
 * Instantiates a window prefab under the first parent target, then runs the base interaction. A
 * null prefab skips creation. When no parent object is found, the window is created at the scene
 * root, because Instantiate treats a null parent transform as no parent.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Interactions;


namespace EldeVia.RPG.InteractiveObjects
{
    public class OpenUIInteraction : Interaction
    {
        public GameObjectValue windowPrefab;
        public CATarget parent;

        public override Deferred Interact(CATContext context)
        {
            UnityEngine.GameObject window = windowPrefab.GetValue(context);
            if (window != null)
            {
                UnityEngine.GameObject parentObject = parent.First(context);
                UnityEngine.Transform parentTransform = null;
                if (parentObject != null)
                {
                    parentTransform = parentObject.transform;
                }
                window = UnityEngine.GameObject.Instantiate(window, parentTransform);
            }

            return base.Interact(context);
        }
    }
}
