using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.IO;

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

        private MibeMex.Tools.AssetsDownloader.DownloadDatas downDatas = new MibeMex.Tools.AssetsDownloader.DownloadDatas();

        private string mainManifest = string.Empty;

        private GameObject main;

        private MibeMex.Tools.VerticalLayoutExpand comp;

        private List<GameObject> content;

        private Queue<MibeMex.Tools.AssetsDownloader.BundleDatas> queue;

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
            this.queue = new Queue<MibeMex.Tools.AssetsDownloader.BundleDatas>();
            this.content = new List<GameObject>();
            this.mainReady = this.stampReady = false;
            if(AndroidTv.IsAndroidTv())
            {
                return;
            }
            Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.downloadPartCompleted += this.CompletPart;
            Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.downloadFailed += this.Failed;
            base.StartCoroutine(this.WaitingQueue());

            this.mainManifest = this.link +"/"+ MibeMex.Tools.PlatformIdentifier.platform +"/"+ MibeMex.Tools.PlatformIdentifier.platform + ".manifest";
            Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.DownloadListManifest(this.mainManifest, this.downDatas);
        }

        void OnEnable()
        {
            // Listens again after a disable; taking the handlers off first keeps Awake's from doubling.
            if(AndroidTv.IsAndroidTv())
            {
                return;
            }
            Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.downloadPartCompleted -= this.CompletPart;
            Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.downloadPartCompleted += this.CompletPart;
            Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.downloadFailed -= this.Failed;
            Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.downloadFailed += this.Failed;
        }

        void OnDisable()
        {

            if(this.downDatas != null && this.downDatas.datas != null)
                foreach (MibeMex.Tools.AssetsDownloader.BundleDatas x in this.downDatas.datas)
                {
                    if(x.bundle != null)
                        x.bundle.Unload(true);
                }
            if(Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance != null)
            {
                Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.downloadPartCompleted -= this.CompletPart;
                Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.downloadFailed -= this.Failed;
            }
        }

        private void CompletPart(string path, MibeMex.Tools.AssetsDownloader.DownloadDatas datas)
        {
            this.downDatas = datas;
           
            if (path == mainManifest)
            {
                foreach (MibeMex.Tools.AssetsDownloader.BundleDatas x in datas.datas)
                {
                    Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.DownloadBundleManifest(this.link + "/" + MibeMex.Tools.PlatformIdentifier.platform + "/" + x.name + ".manifest", this.downDatas);
                }
            }
            else
            {
                MibeMex.Tools.AssetsDownloader.BundleDatas bundle = GameActions.Find(datas.datas, x => x.name == Path.GetFileNameWithoutExtension(path));
                if (bundle.name == mainBundleName)
                {
                    this.main = Instantiate(bundle.bundle.LoadAsset<GameObject>(bundle.mainAssetPrefab), this.transform) as GameObject;
                    this.main.SetActive(false);
                    ReturnHome comp;
                    if ((comp = GameActions.GetComponentHierarchy<ReturnHome>(this.main.transform)) != null)
                        comp.root = this.main;
                    this.comp = GameActions.GetComponentHierarchy<MibeMex.Tools.VerticalLayoutExpand>(this.main.transform);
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
            if (this.mainReady && this.stampReady && this.stamp.mainFrame == null)
            {
                this.stamp.mainFrame = this.main;
            }
        }

        private void Failed(string path, MibeMex.Tools.AssetsDownloader.DownloadDatas datas)
        {
            try
            {
                GameActions.Find(downDatas.datas, x => x.name == Path.GetFileNameWithoutExtension(path)).shouldUpdate = true;
                Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.DownloadBundleManifest(path, this.downDatas);
            }
            catch(Exception)
            {
                if (path == mainManifest)
                {
                    if (datas.tries < MibeMex.Tools.AssetsDownloader.maxTries)
                        Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.DownloadListManifest(path, this.downDatas);
                    if (datas.datas != null)
                        this.CompletPart(path, datas);
                }
                else if (GameActions.Find(this.downDatas.datas, x => x.name == Path.GetFileNameWithoutExtension(path)).tries < MibeMex.Tools.AssetsDownloader.maxTries)
                    Tools.Singleton<MibeMex.Tools.AssetsDownloader>.Instance.DownloadBundleManifest(path, this.downDatas);
            }
        }

        private System.Collections.IEnumerator WaitingQueue()
        {
            yield return new WaitUntil(() => this.mainReady);
            while(this.queue.Count > 0)
            {
                this.LoadAsset(this.queue.Dequeue());
            }
        }

        private void LoadAsset(MibeMex.Tools.AssetsDownloader.BundleDatas bundle)
        {
            GameObject inst = Instantiate(bundle.bundle.LoadAsset<GameObject>(bundle.mainAssetPrefab), this.comp.transform) as GameObject;
            inst.name = bundle.value.ToString();
            inst.SetActive(true);
            Tools.AssetsResources res = GameActions.GetComponentHierarchy<Tools.AssetsResources>(inst.transform);
            if(res != null)
            {
                res.VersionDifference = bundle.version - bundle.oldVersion;
                res.Link = this.link + "/" + MibeMex.Tools.PlatformIdentifier.platform + "/";
            }
            this.content.Add(inst);
            foreach (GameObject x in this.content)
            {
                int temp = int.Parse(x.name.ToString());
                if (temp > bundle.value && inst.transform.GetSiblingIndex() > x.transform.GetSiblingIndex())
                {
                    inst.transform.SetSiblingIndex(x.transform.GetSiblingIndex());
                }
                else if (temp < bundle.value && inst.transform.GetSiblingIndex() < x.transform.GetSiblingIndex())
                {
                    x.transform.SetSiblingIndex(inst.transform.GetSiblingIndex());
                }
            }
        }
    }
}
