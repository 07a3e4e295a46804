/*
 * Exposes a single audio clip as a generic value, adding no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT.Values
{
    [CATegory("Generic/Sound")]
    public class AudioClipValueComponent : CATGenericValueComponent<AudioClip>
    {

    }
}
