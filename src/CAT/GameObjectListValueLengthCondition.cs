/*
 * Specializes the list-length condition for GameObject lists, starting its targetValue as a
 * GameObjectListValue read from the Owner target.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class GameObjectListValueLengthCondition : ListLengthCondition<GameObject, GameObjectListValue>
    {
        public GameObjectListValueLengthCondition() : base()
        {
            targetValue = new GameObjectListValue(CATargetType.Owner);
        }
    }
}
