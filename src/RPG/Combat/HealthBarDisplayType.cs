/*
 * When a health bar displays: None, Always, when threatened or when in combat; None is the zero
 * default.
 */
namespace EldeVia.RPG.Combat
{
    public enum HealthBarDisplayType { None, Always, WhenThreatened, WhenInCombat }
}
