using EldeVia.CAT;
using Collections = System.Collections.Generic;

namespace EldeVia.RPG.Inventory {
    [CATAllowSubObjects(
        typeof(CATAction),
        typeof(CATCondition)
    )]
    public class InventoryItemState : State {
        // Is the item allowed to exist in this game right now?
        public Deferred IsAllowed(CATContext context, EquipSlot slot) {
            // A copy of the context holds the slot's GameObject under "slot" so conditions (a
            // CATarget of Local "slot") can read it without changing the caller's scope.
            var tmpContext = new CATContext(context);
            tmpContext.scope["slot"] = new EldeVia.CAT.Values.GameObjectValue(slot != null ? slot.gameObject : null);
            var dlist = new Collections.List<Deferred>();
            var newTargets = new Collections.List<UnityEngine.GameObject>();
            FilterChildren<CATCondition>(arg => {
                dlist.Add(arg.Check(tmpContext, newTargets));
                // Returning false from the filter keeps searching, so every child condition is
                // checked.
                return false;
            }, false);
            // With no conditions the item is allowed in any slot.
            if(dlist.Count == 0) {
                return Deferred.Succeed(true);
            }
            // Every gathered result must be true; the first false result makes the item not
            // allowed.
            return Deferred.GatherResults(dlist).AddCallback((result, args) => {
                var results = result as Collections.List<object>;
                for(var i = 0; i < results.Count; i++) {
                    if(!(bool)results[i]) {
                        return false;
                    }
                }
                return true;
            });
        }
    }
}
