/*
 * What shows an NPC indicator: proximity, mouse-over, or constant display.
 */
namespace EldeVia.RPG.NPCs
{
    public enum IndicatorDisplayTrigger { Proximity, MouseOver, Constant}
}
