using UnityEngine;

namespace MibeMex.Kumo
{
    public class FxEmitter : MonoBehaviour
    { //! petit wrapper de la struct ParticleSystem.EmitParams. Permet d'enregistrer facilement le type de particule à gérer
        public FxType fx;

        /// <summary>
        /// Not shown in the Inspector, because Unity does not serialize EmitParams.
        /// </summary>
        public ParticleSystem.EmitParams emit;
        public float angularCoef;
        private void OnEnable()
        {
            FxPool.Register(this);
        }
        private void OnDisable()
        {
            FxPool.Unregister(this);
        }
    }
}
