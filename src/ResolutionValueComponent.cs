/*
 * Exposes a ResolutionComponent as a CAT value through the generic value component base.
 */
using UnityEngine;
using EldeVia.CAT.Values;

public class ResolutionValueComponent : CATGenericValueComponent<ResolutionComponent>
{

}
