/*
 * Moves this object toward Kumo_Input.position while holding it within radiusMax of its starting
 * point, measured in the XY plane and carried along by the parent's transform. DelayStart records
 * the starting local position before handing on to the base class, MyUpdate does the clamping, and
 * Awake sets the inherited update mode to AllQuater.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MibeMex.Kumo
{
    public class EyeLookingKumo : GarbeRix
    {

        public float radiusMax;
        Vector3 _localOrigin;


        protected override void MyUpdate()
        {
            var position = Kumo_Input.position - (Vector2)transform.parent.TransformPoint(_localOrigin);

            // For example, offset (3,4) with radiusMax 2 has squared length 25, which is at least
            // 4, so it becomes (1.2,1.6).
            if (position.sqrMagnitude >= radiusMax * radiusMax) { //equivalent de Vector3::Magnitude mais sans appeler la fonction
                position = position.normalized * radiusMax;
            }
            // The offset is added back to the origin as a Vector2, so the assigned position always
            // has z set to 0.
            transform.position = position + (Vector2)transform.parent.TransformPoint(_localOrigin);
        }
        private void OnDrawGizmosSelected()
        {
            Vector3 iPosition = (Vector2)transform.parent.TransformPoint(_localOrigin);
            Gizmos.color = Color.green;
            // Outside play mode _localOrigin has not been recorded yet, so the sphere is placed at
            // transform.localPosition instead.
            Gizmos.DrawWireSphere(Application.isPlaying ? iPosition : transform.localPosition, radiusMax);
            Gizmos.DrawLine(iPosition, Kumo_Input.position);
        }

        private new void Awake()
        {
            _updateMode = UpdateMode.AllQuater; //on limite les mouvements tout les x frames
        }

        protected override void DelayStart()
        {
            _localOrigin = transform.localPosition;
            base.DelayStart();  
        }
    }
    
}
