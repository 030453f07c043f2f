/*
 * Points the VideoPlayer found in the hierarchy at the first cached file whose name contains
 * ".mp4", then raises the load event.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Video;

namespace MibeMex.Tools
{
    public class VideoPlayerResources : AssetsResources
    {
        private VideoPlayer vp;
        private bool init;

        /// <summary>
        /// Guarded by init, so Load can set it up when called before Awake has run.
        /// </summary>
        private void Awake()
        {
            if (init)
                return;

            init = true;
            vp = GameActions.GetComponentHierarchy<VideoPlayer>(transform);
        }

        protected override void Load()
        {
            if (!init)
                Awake();

            bool loaded = false;
            foreach (var f in files)
            {
                if(f.Contains(".mp4") && File.Exists(AssetsDownloader.Instance.GetCachePath + f))
                {
                    loaded = true;
                    vp.source = VideoSource.Url;
                    vp.url = AssetsDownloader.Instance.GetCachePath + f;
                    break;
                }
            }

            // With no video cached, the files are fetched again, and that download raises the
            // load event once the video is there.
            if(!loaded)
            {
                Redownload();
                return;
            }

            base.Load();

        }
    }
}
