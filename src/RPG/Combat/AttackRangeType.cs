/*
 * Melee starts at 1, so the default zero value of this enum matches no named member.
 */
namespace EldeVia.RPG.Combat
{
    public enum AttackRangeType { Melee = 1, Ranged }
}
