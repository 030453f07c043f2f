/*
 * Plays audio clips through a lazily created pool of AudioSource objects cloned from a prefab
 * loaded from Resources. PlaySound builds the pool on first use, takes a released source or clones
 * a new one, sets clip, pitch, loop and placement, and starts AutoRelease. AutoRelease plays the
 * source, waits for the clip length or the release condition, then deactivates it, moves it back
 * under the pool, queues it for reuse and reports the clip's instance ID.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



namespace MibeMex.Kumo
{

    public class GlobalSoundEmmiter : MonoBehaviour
    {
        private static string RESOURCE_PATH = "Global/AudioPool";
        /// <summary>
        /// Prefab cloned for each new source; GetAudioSource takes the AudioSource component from
        /// each clone.
        /// </summary>
        private static GameObject audioReference;

        private static GlobalSoundEmmiter _instance;

        private List<AudioSource> _pool;

        private static void Init()
        {
            // Only the first call, or one after the pool is destroyed, builds the object;
            // AddComponent runs Awake at once and sets _instance.
            if (_instance == null)
            {
                GameObject o = new GameObject("@AudioPool");
                o.AddComponent<GlobalSoundEmmiter>();
                audioReference = Resources.Load(RESOURCE_PATH, typeof(GameObject)) as GameObject;
            }
        }

        void Awake()
        {
            _instance = this;

            _pool = new List<AudioSource>();
        }

        void OnDestroy()
        {
            _instance = null;
        }

        /// <summary>
        /// With a parent the position is local to it, otherwise it is a world position. The
        /// returned source goes back to the pool on its own, so a caller still holding it after
        /// release shares it with a later sound.
        /// </summary>
        public static AudioSource PlaySound(AudioClip clip, Vector3 position = new Vector3(), float pitch = 1, System.Func<AudioSource, bool> releaseCondition = null, bool loop = false, System.Action<int> whenSoundStop = null, Transform parent = null)
        {
            Init();
            AudioSource source = _instance.GetAudioSource();
            source.clip = clip;
            source.pitch = pitch;
            source.loop = loop;
            if (parent != null)
            {
                source.transform.parent = parent;
                source.transform.localPosition = position;
            }
            else
            {
                source.transform.position = position;
            }
            _instance.StartCoroutine(_instance.AutoRelease(source, loop, releaseCondition, whenSoundStop));

            return source;
        }

        private AudioSource GetAudioSource()
        {

            AudioSource output = null;

            // Reuses the oldest released source first; with an empty pool a new clone is made
            // under the pool object, already active.
            if (_instance._pool.Count > 0)
            {
                output = _instance._pool[0];
                _instance._pool.RemoveAt(0);
                output.gameObject.SetActive(true);
            }
            else
            {
                GameObject o = GameObject.Instantiate(audioReference, _instance.transform);
                output = o.GetComponent<AudioSource>();
            }
            return output;
        }

        /// <summary>
        /// A pitch of 0 makes the clip-length wait infinite, so that source is never released.
        /// </summary>
        private IEnumerator AutoRelease(AudioSource source, bool loop = false, System.Func<AudioSource, bool> updateCondition = null, System.Action<int> whenSoundStop = null)
        {
            // Wait for end of clip; with no clip the source goes straight back to the pool.
            if (source.clip != null)
            {
                source.Play();
                if (loop || updateCondition != null)
                {
                    // A looping sound with no releaseCondition is released once it no longer plays.
                    yield return new WaitUntil(() => updateCondition != null ? updateCondition(source) : !(source && source.isPlaying));
                }
                else
                {
                    // Waits on clip length at its pitch, in scaled time.
                    yield return new WaitForSeconds(source.clip.length / source.pitch);
                }
            }
            // A source destroyed with the parent it played under is not taken back.
            if (source == null)
                yield break;
            source.gameObject.SetActive(false);
            // Moving the source back under the pool undoes any parent given to PlaySound.
            source.transform.parent = transform;

            _pool.Add(source);
            // The callback gets the clip's instance ID, not the source, and is not called when
            // there is no clip.
            if (whenSoundStop != null && source.clip != null)
            {
                whenSoundStop(source.clip.GetInstanceID());
            }
        }
    }
}
