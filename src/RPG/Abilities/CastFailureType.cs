/*
 * Cast failure reasons; None is the zero member, so a default value reads as None.
 */
namespace EldeVia.RPG.Abilities
{ 
    public enum CastFailureType { None, NoTargets, InsufficientFuel, FailedCastCondition, AlreadyCasting }
}
