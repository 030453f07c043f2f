using UnityEngine;

namespace MibeMex.Kumo
{
    /// <summary>
    /// The cloud that the player turns around the world with the horizontal axis (keys, d-pad, joystick).
    /// </summary>
    public class Kumo_Input : MonoBehaviour
    {
        public static Vector2 position;

        [Tooltip("Degrees a second for a slight push")]
        public float speedMin = 20f;
        [Tooltip("Degrees a second for a full push")]
        public float speedMax = 60f;
        [Tooltip("Distance from the world's centre at which the camera circles")]
        public float radiusCameraCenter = 10f;

        void Update()
        {
            float axis = Input.GetAxis("Horizontal");
            if (axis != 0f)
            {
                // Pushing right turns the cloud clockwise.
                float speed = Mathf.Lerp(speedMin, speedMax, Mathf.Abs(axis));
                float angle = Mathf.Atan2(transform.position.y, transform.position.x) * Mathf.Rad2Deg - Mathf.Sign(axis) * speed * Time.deltaTime;
                MyExtension.PositionAroundCenter(transform, angle, ((Vector2)transform.position).magnitude);
                transform.LookOriginTransform();
            }
            position = transform.position;
        }
    }
}
