using System;
using UnityEngine;

namespace MibeMex.Kumo
{
    /// <summary>
    /// Carries the fire that enters this collider to the AnimatorLinker that added it.
    /// </summary>
    public class RemoteCollider : MonoBehaviour
    {
        public Action NotifyFire;

        void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("fire") && NotifyFire != null)
                NotifyFire();
        }
    }
}
