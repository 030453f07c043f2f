/*
 * Keeps downloaded asset bundles and their manifests in a cache folder under persistent data. A
 * main manifest lists the bundles; it is written to the cache only when its version beats the
 * cached one, and entries no longer listed are deleted. Each bundle manifest is then compared the
 * same way: a newer one fetches the bundle and caches both files, otherwise the bundle loads from
 * the cache. The coroutines report through downloadPartCompleted or downloadFailed. Concurrent
 * requests for a path already in progress are dropped.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MibeMex.Tools
{
    /// <summary>
    /// Assets Downloader
    /// </summary>
    public class AssetsDownloader : Singleton<AssetsDownloader>
    {
        public static int maxTries = 5;
        /// <summary>
        /// Lines before the first bundle entry in a main manifest.
        /// </summary>
        private static int manifestHeader = 4;
        /// <summary>
        /// Lines per bundle entry; the name is on the second line of an entry and the value on the
        /// fourth.
        /// </summary>
        private static int bundleInfosSize = 4;
        private string assetsCachePath = "Assets";
        /// <summary>
        /// Days since a file was last accessed before CacheClean deletes it.
        /// </summary>
        private int cacheCleanTime = 7;
        /// <summary>
        /// Paths being fetched; a second request for one of them ends at once, and each exit path
        /// removes the path again.
        /// </summary>
        private List<string> currDown = new List<string>();

        /// <summary>
        /// retrieve data from Bundle
        /// </summary>
        public class DownloadDatas
        {
            public int version;
            public bool shouldUpdate;
            public BundleDatas[] datas;
            public int tries;
        }

        public class BundleDatas
        {
            public int tries = 0;
            public string name;
            public bool isDone;
            /// <summary>
            /// Version from the cached bundle manifest before an update; set equal to version when
            /// the bundle comes from the cache.
            /// </summary>
            public int oldVersion;
            public int version;
            public bool shouldUpdate;
            public string mainAssetPrefab;
            public int value;

            public AssetBundle bundle;
        }

        public string GetCachePath
        { get { return assetsCachePath; } }

        public event Action<string, DownloadDatas> downloadCompleted;
        public event Action<string, DownloadDatas> downloadPartCompleted;
        public event Action<string, DownloadDatas> downloadFailed;

        void Awake()
        {
            // Turns the bare folder name into an absolute path ending in '/', so every cache path
            // below is built by simple concatenation.
            assetsCachePath = Application.persistentDataPath.Replace('\\', '/') + "/" + assetsCachePath + "/";

            if (!Directory.Exists(assetsCachePath))
            {
                Directory.CreateDirectory(assetsCachePath);
            }

            if (Application.internetReachability != NetworkReachability.NotReachable)
                CacheClean();
        }

        /// <summary>
        /// Deletes files in the top level of the cache whose last access is more than
        /// cacheCleanTime days old. Awake calls it only when the network is reachable.
        /// </summary>
        private void CacheClean()
        {
            var entries = Directory.GetFiles(assetsCachePath);

            foreach (string file in entries)
            {
                var t = new TimeSpan(File.GetLastAccessTimeUtc(file).Ticks);

                if (new TimeSpan(DateTime.UtcNow.Ticks).TotalDays - t.TotalDays > cacheCleanTime)
                {
                    File.Delete(file);
                }
            }
        }

        #region Download
        public void DownloadListManifest(string pathMainManifest, DownloadDatas datas)
        {
            StartCoroutine(DownloadMainManifest(pathMainManifest, datas));
        }

        public void DownloadBundleManifest(string pathManifest, DownloadDatas datas)
        {
            StartCoroutine(DownloadAssetBundle(pathManifest, datas));
        }

        private IEnumerator DownloadMainManifest(string manifestMainPath, DownloadDatas downDatas)
        {
            if (currDown.Contains(manifestMainPath))
                yield break;

            currDown.Add(manifestMainPath);

            WWW www = new WWW(manifestMainPath);
            yield return new WaitUntil(() => www.isDone || !string.IsNullOrEmpty(www.error));

            if (www.text.Length == 0 || !string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error + " " + www.url);
                www.Dispose();
                currDown.Remove(manifestMainPath);
                DownloadDatas resData = downDatas;

                // With no data given, the failure event gets whatever the cached main manifest
                // parses to. With data given, its try count goes up instead.
                if(downDatas == null)
                {
                    resData = LoadManifest(FileHandler.ReadFile(assetsCachePath + Path.GetFileName(manifestMainPath)));
                }
                else
                {
                    downDatas.tries += 1;
                }


                if (downloadFailed != null)
                    downloadFailed(manifestMainPath, resData);
                yield break;
            }
            else
            {
                // Replaces the argument, so the completion event receives the freshly parsed
                // object, not the one the caller passed in.
                downDatas = LoadManifest(www.text);
                // The assignment stores the comparison in shouldUpdate, so later bundle downloads
                // know the list changed.
                if (downDatas.shouldUpdate = DownManifestNewer(www.text, Path.GetFileName(manifestMainPath)))
                {
                    DownloadDatas old = LoadManifest(FileHandler.ReadFile(assetsCachePath + Path.GetFileName(manifestMainPath)));
                    BundleDatas[] toRemove = old.datas;

                    foreach (var asset in toRemove)
                    {
                        // Only names that resolve inside the cache folder are deleted.
                        if(GameActions.Find(downDatas.datas, x => x.name == asset.name) == null && IsInCache(asset.name))
                        {
                            File.Delete(assetsCachePath + asset.name + ".manifest");
                            File.Delete(assetsCachePath + asset.name);
                        }
                    }

                    FileHandler.WriteFile(assetsCachePath + Path.GetFileName(manifestMainPath), www.bytes);
                }
                www.Dispose();
            }

            currDown.Remove(manifestMainPath);

            if(downloadPartCompleted != null)
                downloadPartCompleted(manifestMainPath, downDatas);
        }

        private IEnumerator DownloadAssetBundle(string manifestPath, DownloadDatas downDatas)
        {
            WWW www;

            if (currDown.Contains(manifestPath))
                yield break;
            currDown.Add(manifestPath);

            var bundleDatas = GameActions.Find(downDatas.datas, x => x.name == Path.GetFileNameWithoutExtension(manifestPath));
            // Folder of the manifest URL. The Replace calls turn backslashes into slashes and ':/'
            // back into '://', so a scheme whose slashes were collapsed still forms a URL.
            var pathGlobal = Path.GetDirectoryName(manifestPath).Replace('\\', '/').Replace(":/", "://") + "/";

            // A name that is not in the manifest, or that would resolve outside the cache folder, is
            // reported as a failure.
            if (bundleDatas == null || !IsInCache(bundleDatas.name))
            {
                Debug.Log(manifestPath);
                currDown.Remove(manifestPath);

                if (downloadFailed != null)
                    downloadFailed(manifestPath, downDatas);
                yield break;
            }

            // The bundle manifest is fetched only when the main list or this bundle is flagged;
            // otherwise the bundle goes straight to the cache load.
            if (downDatas.shouldUpdate || bundleDatas.shouldUpdate)
            {
                bundleDatas.tries += 1;

                www = new WWW(manifestPath);
                yield return new WaitUntil(() => www.isDone || !string.IsNullOrEmpty(www.error));

                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log(manifestPath);
                    Debug.Log(www.error);
                    www.Dispose();
                    currDown.Remove(manifestPath);

                    if (downloadFailed != null)
                        downloadFailed(manifestPath, downDatas);
                    yield break;
                }

                // An already-flagged bundle skips the comparison; otherwise the assignment records
                // whether the fetched manifest beats the cached one.
                if (bundleDatas.shouldUpdate || (bundleDatas.shouldUpdate = DownManifestNewer(www.text, bundleDatas.name + ".manifest")))
                {
                    if (File.Exists(assetsCachePath + bundleDatas.name + ".manifest"))
                        bundleDatas.oldVersion = GetVersionFile(assetsCachePath + bundleDatas.name + ".manifest");

                    // The manifest is cached only once the bundle is fetched, so after a failed
                    // fetch the next check still sees it as newer.
                    byte[] manifest = www.bytes;
                    www.Dispose();

                    www = new WWW(pathGlobal + bundleDatas.name);

                    yield return new WaitUntil(() => www.isDone || !string.IsNullOrEmpty(www.error));

                    if (!string.IsNullOrEmpty(www.error))
                    {
                        Debug.Log(pathGlobal + bundleDatas.name);
                        Debug.Log(www.error);
                        www.Dispose();
                        currDown.Remove(manifestPath);

                        if (downloadFailed != null)
                            downloadFailed(manifestPath, downDatas);
                        yield break;
                    }

                    FileHandler.WriteFile(assetsCachePath + bundleDatas.name + ".manifest", manifest);
                    FileHandler.WriteFile(assetsCachePath + bundleDatas.name, www.bytes);

                    SetDataBundle(bundleDatas, assetsCachePath + bundleDatas.name, www);
                    www.Dispose();

                    currDown.Remove(manifestPath);


                    if (downloadPartCompleted != null)
                        downloadPartCompleted(manifestPath, downDatas);

                    yield break;
                }
                www.Dispose();
            }

            www = new WWW("file://" + assetsCachePath + bundleDatas.name);
            yield return new WaitUntil(() => www.isDone || !string.IsNullOrEmpty(www.error));

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(manifestPath);
                Debug.Log(www.error);
                www.Dispose();
                currDown.Remove(manifestPath);

                if (downloadFailed != null)
                    downloadFailed(manifestPath, downDatas);
                yield break;
            }

            SetDataBundle(bundleDatas, assetsCachePath + bundleDatas.name, www);
            www.Dispose();
            bundleDatas.oldVersion = bundleDatas.version;

            if (downloadPartCompleted != null)
                downloadPartCompleted(manifestPath, downDatas);

            currDown.Remove(manifestPath);
        }

        /// <summary>
        /// Version comes from the cached manifest beside the bundle file. The main prefab is the
        /// first asset name containing ".prefab", in the order the bundle lists them.
        /// </summary>
        private void SetDataBundle(BundleDatas datas, string pathFile, WWW bundle)
        {
            datas.bundle = bundle.assetBundle;
            datas.isDone = true;

            datas.version = GetVersionFile(pathFile + ".manifest");

            foreach (var name in datas.bundle.GetAllAssetNames())
            {
                if (name.Contains(".prefab"))
                {
                    datas.mainAssetPrefab = name;
                    break;
                }
            }
        }
        #endregion

        #region Utils
        private DownloadDatas LoadManifest(string manifestText)
        {
            if (string.IsNullOrEmpty(manifestText)) {
                return new DownloadDatas { version = -1, datas = new BundleDatas[]{ }, tries = 0 };
            }

            string[] lines = manifestText.Split('\n');
            DownloadDatas res = new DownloadDatas { version = GetVersion(lines[0]), datas = new BundleDatas[(lines.Length - manifestHeader) / bundleInfosSize], tries = 0 };

            for (int elmt = manifestHeader; elmt < lines.Length - 2; elmt += bundleInfosSize)
            {
                res.datas[(elmt - manifestHeader) / bundleInfosSize] = new BundleDatas { name = lines[elmt + 1].Split(':')[1].Trim(' '), value = int.Parse(lines[elmt + 3].Split(':')[1].Trim(' ')) };
            }

            return res;
        }

        private int GetVersionText(string manifestText)
        {
            string[] lines = manifestText.Split('\n');
            return GetVersion(lines[0]);
        }

        private int GetVersionFile(string manifestPath)
        {
            if (!File.Exists(manifestPath))
            {
                return -1;
            }

            string[] lines = FileHandler.ReadFile(manifestPath).Split('\n');
            return GetVersion(lines[0]);
        }

        /// <summary>
        /// Empty line gives −1; otherwise the integer after the first 21 characters.
        /// </summary>
        private int GetVersion(string manifestLine)
        {
            if (string.IsNullOrEmpty(manifestLine))
                return -1;
            return int.Parse(manifestLine.Substring(21));
        }

        /// <summary>
        /// Tests only that the name resolves inside the cache folder, not that the file exists. The
        /// folder path ends with a separator, so "../x", or a sibling folder whose name starts the
        /// same, fails; empty or unparsable names fail too.
        /// </summary>
        private bool IsInCache(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            try
            {
                string basePath = Path.GetFullPath(assetsCachePath);
                string fullPath = Path.GetFullPath(assetsCachePath + name);
                return fullPath.StartsWith(basePath, StringComparison.Ordinal) && fullPath.Length > basePath.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing cached file counts as version −1, so any parsed version of 0 or more is newer.
        /// </summary>
        private bool DownManifestNewer(string textNewFile, string filename)
        {
            return GetVersionText(textNewFile) > GetVersionFile(assetsCachePath + filename);
        }
        #endregion
    }
}
