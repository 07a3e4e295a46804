/*
 * Whether a loot table grants all its items or rolls for them.
 */
namespace EldeVia.RPG.Loot
{
    public enum TableGrantType { AllItems, RollItems}
}
