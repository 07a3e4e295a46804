/*
 * Ability service contract whose single lookup takes a bundled item reference and returns a
 * Deferred.
 */
using EldeVia.CAT;
using EldeVia.AssetBundles;

namespace EldeVia.RPG.Abilities
{

    public interface IAbilityService : IService, ICATEventManager
    {
        Deferred GetAbility(BundledItemReference abilityName);
    }
}
