/*
 * Forwards Unity's particle trigger callback as an "OnParticleTrigger" event that carries this
 * component.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    public class ParticleListener : CATEventManager
    {
        #region CATEventManager overrides

        void OnParticleTrigger()
        {
            FireEvent("OnParticleTrigger", this);
        }
        #endregion
    }
}
