/*
 * Asset holding the audio source prefab and a pool size, default ten.
 */
using UnityEngine;

namespace EldeVia.Audio
{
    public class AudioServiceConfiguration : ScriptableObject
    {
        public AudioSource audioSourcePrefab;
        public int poolAmount = 10;
    }
}
