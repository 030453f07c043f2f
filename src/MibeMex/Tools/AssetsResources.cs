/*
 * Downloads a list of files from link into the AssetsDownloader cache and then raises onLoad.
 * Setting VersionDifference chooses the path: nonzero deletes the cached files and downloads
 * again, zero loads at once. mustRedownload starts true and is cleared only by a zero
 * VersionDifference, so until then each enable downloads again.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using UnityEngine.UI;
using System.IO;

namespace MibeMex.Tools
{
    public class AssetsResources : MonoBehaviour
    {
        [SerializeField]
        protected string[] files;

        private string link;

        [SerializeField]
        private UnityEvent onReload;
        [SerializeField]
        private UnityEvent onLoad;

        private bool loaded = false;
        private bool started = false;
        private bool mustRedownload = true;

        public string[] Files { get { return files; } }
        public int VersionDifference
        {
            set
            {
                mustRedownload = value != 0;

                if(mustRedownload)
                    Redownload();
                else
                    Load();
            }
        }
        public string Link {
            set
            {
                link = value;
            }
        }

        void OnEnable()
        {
            if (mustRedownload) 
                StartCoroutine(Download());
        }

        void OnDisable()
        {
            // A download cut short by the disable starts again at the next enable.
            StopAllCoroutines();
            started = false;
        }

        protected virtual void Redownload()
        {
            loaded = false;
            mustRedownload = true;
            onReload.Invoke();

            foreach (var f in files)
            {
                if(File.Exists(AssetsDownloader.Instance.GetCachePath + f))
                    File.Delete(AssetsDownloader.Instance.GetCachePath + f);
            }

            // When the object is inactive or the network is not a local-area one, the download
            // waits for the next OnEnable.
            if(gameObject.activeInHierarchy && Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
                StartCoroutine(Download());
        }

        protected virtual void Load()
        {
            loaded = true;
            onLoad.Invoke();
        }

        private IEnumerator Download()
        {
            // Keeps a second coroutine from running alongside one in progress.
            if (started) yield break;
            started = true;

            yield return null;

            for (int i = 0; i < files.Length; i++)
            {
                WWW www = new WWW(link + files[i]);
                yield return new WaitUntil(() => www.isDone || !string.IsNullOrEmpty(www.error));

                // A failed file is logged and skipped; Load still runs after the last file.
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log("Couldn't load file " + WWW.UnEscapeURL(www.url));
                }
                else
                {
                    FileHandler.WriteFile(AssetsDownloader.Instance.GetCachePath + files[i], www.bytes);
                }

                www.Dispose();
            }

            started = false;
            Load();
        }
    }
}
