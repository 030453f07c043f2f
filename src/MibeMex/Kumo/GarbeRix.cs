using System.Collections;
using UnityEngine;

namespace MibeMex.Kumo
{
    /// <summary>
    /// Base of the world's objects: once the world has loaded it calls DelayStart once, then MyUpdate each
    /// frame, always (AllQuater), only while the object stands in the camera's eighth of the world
    /// (PerQuater) or never (None).
    /// </summary>
    public abstract class GarbeRix : MonoBehaviour
    {
        public enum UpdateMode
        {
            None,
            PerQuater,
            AllQuater
        }

        protected UpdateMode _updateMode;
        private bool _delayStarted;

        protected void Awake()
        {
            _updateMode = UpdateMode.PerQuater;
        }

        protected virtual void OnEnable()
        {
            if (!_delayStarted)
                StartCoroutine(WaitWorldLoaded());
        }

        private IEnumerator WaitWorldLoaded()
        {
            yield return new WaitUntil(() => WorldPlacement.isAllLoaded);
            if (!_delayStarted)
                DelayStart();
        }

        protected virtual void DelayStart()
        {
            _delayStarted = true;
        }

        protected abstract void MyUpdate();

        private void Update()
        {
            if (!_delayStarted || _updateMode == UpdateMode.None)
                return;

            // The same sectors as CameraPosition.quater, from this object's own angle.
            if (_updateMode == UpdateMode.AllQuater || Mathf.FloorToInt((8f - ((transform.eulerAngles.z - 22.5f) / 45f)) % 8) == CameraPosition.quater)
                MyUpdate();
        }
    }
}
