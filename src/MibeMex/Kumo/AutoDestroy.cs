/*
 * Deactivates and returns its game object to the pool callback when one is set, otherwise destroys
 * it.
 */
using System;
using UnityEngine;

namespace MibeMex.Kumo
{
    public class AutoDestroy : MonoBehaviour
    {
        public System.Action<GameObject>    PoolOnDeath;

        public void DestroyObject()
        {
            if(PoolOnDeath != null)
            {
                gameObject.SetActive(false);
                PoolOnDeath(gameObject);
            }
            else
                Destroy(gameObject);
        }
    }
}
