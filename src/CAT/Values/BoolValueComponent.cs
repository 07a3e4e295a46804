/*
 * Exposes a boolean as a generic value component, adding no behaviour.
 */
namespace EldeVia.CAT.Values
{
    [CATegory("Generic")]
    public class BoolValueComponent : CATGenericValueComponent<bool>
    {
    }
}
