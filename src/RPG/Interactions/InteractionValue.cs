using EldeVia.CAT.Values;
using System;

namespace EldeVia.RPG.Interactions
{
    /// <summary>
    /// An value of an <see cref="Interaction"/> type.
    /// </summary>
    [Serializable]
    public class InteractionValue : CATValue<Interaction>
    {
    }
}
