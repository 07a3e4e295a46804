/*
 * Projectile kinds: Single, Multiple or MIRV; Single is the zero default.
 */
namespace EldeVia.RPG.Abilities
{
    
    public enum ProjectileType { Single, Multiple, MIRV}
}
