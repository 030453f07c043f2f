/*
 * Builds an ad panel from downloaded asset bundles, driven by AssetsDownloader's part-completed
 * and failed events. It fetches a list manifest for the current platform and then the manifest of
 * each listed bundle. The bundle named mainBundleName becomes a hidden main frame and the
 * timbreName bundle becomes a stamp under timbrePlace. Every other bundle goes into the main
 * frame's vertical layout, ordered by its value, and bundles that arrive before the frame exists
 * are queued. IsReady turns true once both the frame and the stamp exist, and the stamp is then
 * pointed at the frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.IO;
using MibeMex.Tools;

namespace MibeMex.MelteFen
{
    public class AdsAssetsLoader : MonoBehaviour
    {

        [SerializeField]
        private string link = "http://ads.example/";

        [SerializeField]
        private string mainBundleName = "mainframe";

        [SerializeField]
        private string timbreName = "timbre";

        [SerializeField]
        private RectTransform timbrePlace;

        /// <summary>
        /// Replaced by the data of each completed part; OnDisable unloads every bundle held here.
        /// </summary>
        private AssetsDownloader.DownloadDatas downDatas = new AssetsDownloader.DownloadDatas();

        private string mainManifest = string.Empty;

        private GameObject main;

        private VerticalLayoutExpand contentLayout;

        /// <summary>
        /// Each item's name holds its bundle value, and LoadAsset parses the names back when
        /// ordering items.
        /// </summary>
        private List<GameObject> content;

        private Queue<AssetsDownloader.BundleDatas> queue;

        private StampAds stamp;

        private bool mainReady;

        private bool stampReady;

        public bool IsReady
        {
            get
            {
                return mainReady && stampReady;
            }
        }

        void Awake()
        {
            this.queue = new Queue<AssetsDownloader.BundleDatas>();
            this.content = new List<GameObject>();
            this.mainReady = this.stampReady = false;
            // On Android TV no events are subscribed and nothing is downloaded, so IsReady stays
            // false.
            if(AndroidTv.IsAndroidTv())
            {
                return;
            }
            AssetsDownloader.Instance.downloadPartCompleted += this.CompletPart;
            AssetsDownloader.Instance.downloadFailed += this.Failed;
            StartCoroutine(this.WaitingQueue());

            // CompletPart recognises the list manifest by comparing a completed path with this
            // exact string.
            this.mainManifest = this.link +"/"+ PlatformIdentifier.platform +"/"+ PlatformIdentifier.platform + ".manifest";
            AssetsDownloader.Instance.DownloadListManifest(this.mainManifest, this.downDatas);
        }

        void OnEnable()
        {
            // Listens again after a disable; taking the handlers off first keeps Awake's from doubling.
            if(AndroidTv.IsAndroidTv())
            {
                return;
            }
            AssetsDownloader.Instance.downloadPartCompleted -= this.CompletPart;
            AssetsDownloader.Instance.downloadPartCompleted += this.CompletPart;
            AssetsDownloader.Instance.downloadFailed -= this.Failed;
            AssetsDownloader.Instance.downloadFailed += this.Failed;
        }

        void OnDisable()
        {

            // Unload(true) also destroys the objects loaded from each bundle.
            if(this.downDatas != null && this.downDatas.datas != null)
                foreach (AssetsDownloader.BundleDatas x in this.downDatas.datas)
                {
                    if(x.bundle != null)
                        x.bundle.Unload(true);
                }
            if(AssetsDownloader.Instance != null)
            {
                AssetsDownloader.Instance.downloadPartCompleted -= this.CompletPart;
                AssetsDownloader.Instance.downloadFailed -= this.Failed;
            }
        }

        /// <summary>
        /// For the list manifest, requests the manifest of every listed bundle. For any other path,
        /// it finds the bundle by file name and routes it to the main frame, the stamp, the queue
        /// or the content.
        /// </summary>
        private void CompletPart(string path, AssetsDownloader.DownloadDatas datas)
        {
            this.downDatas = datas;
           
            if (path == mainManifest)
            {
                foreach (AssetsDownloader.BundleDatas x in datas.datas)
                {
                    AssetsDownloader.Instance.DownloadBundleManifest(this.link + "/" + PlatformIdentifier.platform + "/" + x.name + ".manifest", this.downDatas);
                }
            }
            else
            {
                // Matched by file name without extension, so a path ending in "/foo.manifest"
                // selects the bundle named "foo".
                AssetsDownloader.BundleDatas bundle = GameActions.Find(datas.datas, x => x.name == Path.GetFileNameWithoutExtension(path));
                if (bundle.name == mainBundleName)
                {
                    this.main = Instantiate(bundle.bundle.LoadAsset<GameObject>(bundle.mainAssetPrefab), this.transform);
                    this.main.SetActive(false);
                    ReturnHome returnHome;
                    if ((returnHome = GameActions.GetComponentHierarchy<ReturnHome>(this.main.transform)) != null)
                        returnHome.root = this.main;
                    this.contentLayout = GameActions.GetComponentHierarchy<VerticalLayoutExpand>(this.main.transform);
                    this.mainReady = true;
                }
                else if (bundle.name == timbreName)
                {
                    this.stamp = Instantiate(bundle.bundle.LoadAsset<GameObject>(bundle.mainAssetPrefab), this.timbrePlace.transform).GetComponent<StampAds>();
                    this.stamp.gameObject.SetActive(true);
                    this.stampReady = true;
                }
                else if (!this.mainReady)
                {
                    this.queue.Enqueue(bundle);
                }
                else
                {
                    this.LoadAsset(bundle);
                }
            }
            // Checked after every part, so the stamp is linked whichever of the frame and the
            // stamp finishes last.
            if (this.mainReady && this.stampReady && this.stamp.mainFrame == null)
            {
                this.stamp.mainFrame = this.main;
            }
        }

        /// <summary>
        /// First flags the bundle for update and requests its manifest again. If anything in that
        /// attempt throws, it retries the list manifest or the bundle manifest only while the tries
        /// stay below AssetsDownloader.maxTries.
        /// </summary>
        private void Failed(string path, AssetsDownloader.DownloadDatas datas)
        {
            try
            {
                GameActions.Find(downDatas.datas, x => x.name == Path.GetFileNameWithoutExtension(path)).shouldUpdate = true;
                AssetsDownloader.Instance.DownloadBundleManifest(path, this.downDatas);
            }
            catch(Exception)
            {
                if (path == mainManifest)
                {
                    if (datas.tries < AssetsDownloader.maxTries)
                        AssetsDownloader.Instance.DownloadListManifest(path, this.downDatas);
                    // Data that arrives with a failure is still processed as a completed list.
                    if (datas.datas != null)
                        this.CompletPart(path, datas);
                }
                else if (GameActions.Find(this.downDatas.datas, x => x.name == Path.GetFileNameWithoutExtension(path)).tries < AssetsDownloader.maxTries)
                    AssetsDownloader.Instance.DownloadBundleManifest(path, this.downDatas);
            }
        }

        private IEnumerator WaitingQueue()
        {
            // Drains the queue once the frame is ready; bundles that complete later go straight
            // from CompletPart to LoadAsset.
            yield return new WaitUntil(() => this.mainReady);
            while(this.queue.Count > 0)
            {
                this.LoadAsset(this.queue.Dequeue());
            }
        }

        private void LoadAsset(AssetsDownloader.BundleDatas bundle)
        {
            GameObject inst = Instantiate(bundle.bundle.LoadAsset<GameObject>(bundle.mainAssetPrefab), this.contentLayout.transform);
            inst.name = bundle.value.ToString();
            inst.SetActive(true);
            AssetsResources res = GameActions.GetComponentHierarchy<AssetsResources>(inst.transform);
            if(res != null)
            {
                // For example, version 5 over oldVersion 3 gives 2.
                res.VersionDifference = bundle.version - bundle.oldVersion;
                res.Link = this.link + "/" + PlatformIdentifier.platform + "/";
            }
            this.content.Add(inst);
            // Keeps the items in ascending value order. Adding value 2 after items 1 and 3 moves
            // it to index 1, between them; its own entry has an equal value and is left alone.
            foreach (GameObject x in this.content)
            {
                int otherValue = int.Parse(x.name);
                if (otherValue > bundle.value && inst.transform.GetSiblingIndex() > x.transform.GetSiblingIndex())
                {
                    inst.transform.SetSiblingIndex(x.transform.GetSiblingIndex());
                }
                else if (otherValue < bundle.value && inst.transform.GetSiblingIndex() < x.transform.GetSiblingIndex())
                {
                    x.transform.SetSiblingIndex(inst.transform.GetSiblingIndex());
                }
            }
        }
    }
}
