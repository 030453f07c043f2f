/*
 * Sorts each particle collision on this object by the tag of the object that hit it: "lightning"
 * goes to toNotifyStrike, "wind" to toNotifyWind with that object's constant ParticleSystem start
 * speed, and any other tag to toNotifyParticle with the object itself. The tags are checked in
 * that order, and a handler left null drops its case instead of passing it to another handler.
 */
using System;
using UnityEngine;

namespace MibeMex.Kumo
{
    /// <summary>
    /// Carries the particles that hit this collider to the AnimatorLinker that added it.
    /// </summary>
    public class RemoteParticleCollider : MonoBehaviour
    {
        public Action toNotifyStrike;
        public Action<GameObject> toNotifyParticle;
        public Action<float> toNotifyWind;

        void OnParticleCollision(GameObject other)
        {
            if (other.CompareTag("lightning"))
            {
                if (toNotifyStrike != null)
                    toNotifyStrike();
            }
            else if (other.CompareTag("wind"))
            {
                if (toNotifyWind != null)
                    toNotifyWind(other.GetComponent<ParticleSystem>().main.startSpeed.constant);
            }
            else if (toNotifyParticle != null)
            {
                toNotifyParticle(other);
            }
        }
    }
}
