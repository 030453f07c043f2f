/*
 * Keeps the camera orbiting the world center behind the Kumo's angle, with a dead zone, a hard lag
 * limit and a slow drift back toward the Kumo. Each LateUpdate places and aims the camera, adds
 * any shake offset, restores its original depth, then turns every tagged background layer by a
 * share of the camera angle, plus a small gyroscope tilt. The static members work through the one
 * instance kept in _instance. SetupBackground must run before the backgrounds move and before
 * AddBackground or UpdateStrikeSkyColor use the layer lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MibeMex.Kumo
{
    public class CameraPosition : MonoBehaviour
    {
        [Serializable]
        public class ShakeData
        {
            public float power = 0.7f;
            public float shakeDuration = 1f;
            public int quantity = 10;
        }

        /// <summary>
        /// Octant index of the camera's z angle, counting down as the angle grows: 0° gives (8 +
        /// 0.5) % 8 = 0.5, so 0; 90° gives 8 − 1.5 = 6.5, so 6; 180° gives 4. Returns 0 when there
        /// is no instance.
        /// </summary>
        public static int quater
        {
            get
            {
                if (_instance)
                    return Mathf.FloorToInt((8f - ((_instance.transform.eulerAngles.z - 22.5f) / 45f)) % 8);
                return 0;
            }
        }

        /// <summary>
        /// Set by each Awake, so the last camera to wake serves the static calls; cleared in
        /// OnDestroy only by that same camera.
        /// </summary>
        private static CameraPosition _instance;
        public float angleStartMoving;
        public float angleMax;
        public Kumo_Input kumo;
        /// <summary>
        /// Set once the camera has followed past angleStartMoving; keeps it drifting toward the
        /// Kumo until the gap drops to angleStartMoving * backStop.
        /// </summary>
        private bool _aimForCenter;
        /// <summary>
        /// The Kumo's angular speed measured in the previous frame, used to pace this frame's
        /// follow and snap test.
        /// </summary>
        private float _kumoSpeed;
        private float _kumoLastPosition;
        private float _zPositionBackup;
        public float[] backgroundsSpeedByLayers;
        public string[] tagBybackground;

        [Header("Lightning")]
        public Gradient[] backgroundColorByLayerInStrike;

        public Gradient cameraBackgroundColorInStrike;
        private List<BckGroundData>[] _backgrounds;
        private Camera _camera;
        private bool _loadingEnd;

        [Header("Shake Cam")]
        public ShakeData shake;
        private Vector3 _shakeOffset;
        private bool _isShaking;
        private float _shakeProgress;
        private Vector3 _shakePositionsDest;
        private int _shakeDone;
        private Vector3 _shakePositionsOrigin;

        [Tooltip("Set a limit in percent of angleStartMoving, where the camera will stop on its way back")]
        [Range(0, 1.0f)]
        public float backStop = 0.5f;

        [Tooltip("Percent of kumo speed")]
        [Range(0, 1.0f)]
        public float cameraFollowMaxSpeed = 0.75f;

        public float angleToRestart = 90f;

        public float gyroscopeIntancity=0.01f;
        public float gyroscopeAngle = 2;

        private void Awake()
        {
            _instance = this;
            _isShaking = false;
            _camera = GetComponent<Camera>();
        }

        private void Start()
        {
            _zPositionBackup = transform.position.z;

            if (SystemInfo.supportsGyroscope)
            {
                Input.gyro.enabled = true; 
            }


        }
        
        /// <summary>
        /// Builds one list per tag from the objects that carry it, in tag order so each list lines
        /// up with backgroundsSpeedByLayers and the gradients, then enables the per-frame update.
        /// </summary>
        public void SetupBackground()
        {
            _loadingEnd = true;
            _backgrounds = new List<BckGroundData>[tagBybackground.Length];

            for (int tag = 0; tag < tagBybackground.Length; tag++)
            {
                GameObject[] backgrounds = GameObject.FindGameObjectsWithTag(tagBybackground[tag]);
                _backgrounds[tag] = new List<BckGroundData>();

                foreach (var bg in backgrounds)
                {
                    _backgrounds[tag].Add(new BckGroundData(bg));
                }
            }

            UpdateBackground(0);
        }

        private void UpdateBackground(float position)
        {
            if (!_loadingEnd)
                return;

            if (position < 0)
                position += 360;

            // Adds a tilt from the device pitch: with a pitch of 50°, DeltaAngle gives −50, times
            // 0.01 is −0.5, clamped to [−1, 1], times 2 is −1°. The offset never exceeds
            // gyroscopeAngle either way.
            if (SystemInfo.supportsGyroscope)
            {
                Quaternion camAttitude = Input.gyro.attitude;
                camAttitude = new Quaternion(camAttitude.x, camAttitude.y, -camAttitude.z, -camAttitude.w);

                float delta = Mathf.Clamp(Mathf.DeltaAngle(camAttitude.eulerAngles.x, 0) * gyroscopeIntancity, -1,1) * gyroscopeAngle;

                position += delta;
            }

            for (int tag = 0; tag < tagBybackground.Length; tag++)
            {
                foreach (var bg in _backgrounds[tag])
                {
                    if (!bg.transform.gameObject.activeInHierarchy)
                        continue;

                    // Turns the layer by its share of the shortest angle from its start: start 0°,
                    // camera 40°, speed 0.5 gives 20°. When that angle is 90° or more away, the
                    // layer goes back to its start angle.
                    var delta = Mathf.DeltaAngle(bg.initialAngle, position);

                    if (Mathf.Abs(delta) < 90 || Mathf.Abs(delta) > 270)
                    {
                        delta = bg.initialAngle + delta * backgroundsSpeedByLayers[tag];
                        bg.transform.eulerAngles = new Vector3(0, 0, delta);
                    }
                    else
                        bg.transform.eulerAngles = new Vector3(0, 0, bg.initialAngle);
                }
            }
            
        }

        void LateUpdate()
        {
            if (kumo == null || !kumo.gameObject.activeInHierarchy)
                return;

            float kumoRotation = kumo.transform.eulerAngles.z;
            float cameraRotation = transform.eulerAngles.z;

            var deltaRotation = kumoRotation - cameraRotation;
            float resultRotation = cameraRotation;
            // Angular speed in degrees per second, from the shortest angle between the two frames,
            // so the wrap past 0/360 counts as a small step.
            float kumoSpeedTmp = Mathf.Abs(Mathf.DeltaAngle(_kumoLastPosition, kumoRotation)) / Time.deltaTime;

            // Wraps the gap into [−180, 180]: Kumo at 10° and camera at 350° give −340, which
            // becomes 20.
            if (Mathf.Abs(deltaRotation) > 180)
                deltaRotation -= 360 * Mathf.Sign(deltaRotation);

            // too far away, snap it around
            if (Mathf.Abs(deltaRotation) > angleMax && kumoSpeedTmp >= _kumoSpeed * 0.95f)
            {
                // Puts the camera exactly angleMax behind the Kumo, only while the Kumo is not
                // slowing below 95% of its last speed. With angleMax 30, Kumo 100° and camera 60°,
                // the result is 70°.
                resultRotation = kumoRotation - angleMax * Mathf.Sign(deltaRotation);
            }
            // do the normal following
            else if (Mathf.Abs(deltaRotation) >= angleStartMoving)
            {
                // Moves at the Kumo's last speed clamped to [speedMin, speedMax], scaled by
                // cameraFollowMaxSpeed, in the direction of the gap.
                resultRotation += Mathf.Clamp(_kumoSpeed, kumo.speedMin, kumo.speedMax) * Time.deltaTime * cameraFollowMaxSpeed * Mathf.Sign(deltaRotation);
            
                if (!_aimForCenter && Mathf.Abs(deltaRotation) >= angleStartMoving )
                    _aimForCenter = true;
            }
            // aim for the center of the world
            else if (_aimForCenter)
            {
                if (Mathf.Abs(deltaRotation) > angleStartMoving * backStop)
                {
                    // Drift speed eases from 0.2 * speedMin to speedMin as the gap grows toward
                    // angleMax: with angleMax 30 and a gap of 15, t = 0.5 gives 0.6 * speedMin.
                    resultRotation += Time.deltaTime * Mathf.Sign(deltaRotation) * Mathf.SmoothStep(kumo.speedMin * 0.2f, kumo.speedMin, Mathf.Abs(deltaRotation) / (angleStartMoving + (angleMax - angleStartMoving)));
                }
                else
                {
                    _aimForCenter = false;
                }
            }

            MyExtension.PositionAroundCenter(transform, resultRotation + 90f, kumo.radiusCameraCenter);
            MyExtension.LookOriginTransform(transform);

            if (_isShaking)
            {
                UpdateShake();
                // The shake changes only the position, so the z angle read in the next frame stays
                // unshaken.
                transform.position += _shakeOffset;
            }

            // Restores the depth saved in Start, so neither the placement nor the shake moves the
            // camera along z.
            transform.position = new Vector3(transform.position.x, transform.position.y, _zPositionBackup);

            // Stored last, because the tests above need the previous frame's values.
            _kumoSpeed = kumoSpeedTmp;
            _kumoLastPosition = kumoRotation;

            UpdateBackground(transform.eulerAngles.z);
        }


        private void UpdateShake()
        {
            _shakeOffset = Vector3.Lerp(_shakePositionsOrigin * shake.power, _shakePositionsDest * shake.power, _shakeProgress);

            // The progress walks quantity segments over shakeDuration. With defaults 10 and 1 s,
            // each segment takes 0.1 s, and 0.95 + 0.1 carries over as 0.05 into the next segment.
            _shakeProgress += Time.deltaTime * (1f / shake.shakeDuration) * shake.quantity;

            if (_shakeProgress >= 1)
            {
                _shakeProgress -= 1;
                _shakeDone++;
                _shakePositionsOrigin = _shakePositionsDest;
                _shakePositionsDest = UnityEngine.Random.insideUnitSphere.normalized;

                _isShaking = _shakeDone < shake.quantity;
            }
        }

        /// <summary>
        /// Starts a shake from no offset toward a random unit direction, restarting any shake in
        /// progress.
        /// </summary>
        public static void LaunchShake()
        {
            if (_instance != null)
            {
                _instance._shakeDone = 0;
                _instance._shakePositionsOrigin = Vector3.zero;
                _instance._isShaking = true;
                _instance._shakeProgress = 0;
                _instance._shakePositionsDest = UnityEngine.Random.insideUnitSphere.normalized;
            }
        }

        void OnDestroy()
        {
            if (this == _instance)
                _instance = null;
        }

        /// <summary>
        /// Adds the object to the first layer whose tag it has; an object with no matching tag is
        /// ignored.
        /// </summary>
        public static void AddBackground(GameObject go)
        {
            if (_instance)
            {
                for (int tag = 0; tag < _instance.tagBybackground.Length; tag++)
                {
                    if (go.CompareTag(_instance.tagBybackground[tag]))
                    {
                        _instance._backgrounds[tag].Add(new BckGroundData(go));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Tints every material of each layer and the camera background from the gradients at the
        /// given time. Layer i uses gradient i, so there can't be more gradients than tags.
        /// </summary>
        public static void UpdateStrikeSkyColor(float time)
        {
            if (_instance != null)
            {
                for (int layer = 0; layer < _instance.backgroundColorByLayerInStrike.Length; layer++)
                {
                    foreach (var background in _instance._backgrounds[layer])
                    {
                        if (background.material != null)
                        {
                            for (int materialId = 0; materialId < background.material.Length; materialId++)
                            {
                                background.material[materialId].color = _instance.backgroundColorByLayerInStrike[layer].Evaluate(time);
                            }
                        }
                    }
                }

                _instance._camera.backgroundColor = _instance.cameraBackgroundColorInStrike.Evaluate(time);
            }
        }

        private class BckGroundData
        {
            public float initialAngle;
            public Transform transform;
            public Vector3 up;
            public Material[] material;

            public BckGroundData(GameObject go)
            {
                transform = go.transform;
                initialAngle = transform.eulerAngles.z;
                up = go.transform.up;

                if (initialAngle < 0)
                    initialAngle += 360;

                // Renderer.materials gives per-renderer material instances, so the strike tint
                // changes only these objects.
                var targetRenderer = go.GetComponentsInChildren<MeshRenderer>();
                var materialRenderer = new List<Material>();
                foreach (var meshRenderer in targetRenderer)
                {
                    materialRenderer.AddRange(meshRenderer.materials);
                }
                material = materialRenderer.ToArray();
            }
        }
    }
}
