/*
 * Tests that run the game's download code against a local HTTP server. Each test starts its own
 * listener on a free loopback port, which serves files from a fresh temporary folder. The `fails`
 * table makes chosen paths answer 500 a set number of times, and `hits` records every path
 * requested. The tests place manifests and bundle files with `Put`, `Manifest` and `Bundle`, then
 * drive frames through `Host` until the loaders under test report success or failure. `Dispose`
 * closes the listener and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MibeMex.MelteFen;
using MibeMex.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Datas = MibeMex.Tools.AssetsDownloader.DownloadDatas;

/// <summary>
/// xUnit builds a new instance for each test, so each test gets its own server, folder and
/// counters.
/// </summary>
public class DownloadTests : World, IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory().FullName, url;
    readonly HttpListener http = new HttpListener();
    /// <summary>
    /// Holds how many more requests to each path get a forced 500.
    /// </summary>
    readonly Dictionary<string, int> fails = new Dictionary<string, int>();
    /// <summary>
    /// Holds every requested path in arrival order, duplicates included. It is read through `Hits`.
    /// </summary>
    readonly List<string> hits = new List<string>();

    public DownloadTests()
    {
        // Binding to port 0 lets the system pick a free port. The listener is stopped at once so
        // that `HttpListener` can claim the same port under the prefix.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start(); url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/"; l.Stop();
        http.Prefixes.Add(url); http.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext c;
                // `GetContextAsync` throws once `Dispose` closes the listener, and this ends the
                // serving loop.
                try { c = await http.GetContextAsync(); } catch { return; }
                string name = c.Request.Url.AbsolutePath.TrimStart('/'), file = Path.Combine(root, name);
                bool bad;
                // The lock guards `hits` and `fails` between the server thread and the test
                // thread. With `fails["x"] = 1`, the first request sees 1 > 0, so it fails and
                // stores 0; the second sees 0, so it succeeds and stores -1. A path that was never
                // listed short-circuits and stores 0.
                lock (hits) { hits.Add(name); bad = fails.TryGetValue(name, out int n) && n-- > 0; fails[name] = n; }
                // A path with no file behind it is also answered with 500.
                if (bad || !File.Exists(file)) c.Response.StatusCode = 500;
                else c.Response.OutputStream.Write(File.ReadAllBytes(file));
                c.Response.Close();
            }
        });
    }

    public void Dispose() { http.Close(); Directory.Delete(root, true); }

    int Hits(string name) { lock (hits) return hits.Count(h => h == name); }

    void Put(string name, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, name)));
        File.WriteAllText(Path.Combine(root, name), text);
    }

    /// <summary>
    /// Builds manifest text: the list version, a fixed CRC, then one Info entry per bundle with its
    /// Name, a zero Hash and its Value.
    /// </summary>
    static string Manifest(int version, params (string name, int value)[] bundles)
    {
        return "ManifestFileVersion: " + version + "\nCRC: 1\nHashes:\nBundles:\n"
            + string.Concat(bundles.Select(b => "- Info:\n  Name: " + b.name + "\n  Hash: 0\n  Value: " + b.value + "\n"));
    }

    /// <summary>A bundle on the server naming its one prefab, and that prefab's asset.</summary>
    void Bundle(string path, string name, Action<GameObject> build = null)
    {
        // A bundle's own manifest lists no bundles, and its version is 1. Tests that want to
        // change it overwrite it with `Put`.
        Put(path + ".manifest", Manifest(1));
        Put(path, "assets/" + name + ".prefab\n");
        // The prefab gets a `RectTransform` before the optional build step, so the step's children
        // hang under a rect transform.
        Host.Prefab("assets/" + name + ".prefab", g => { g.AddComponent<RectTransform>(); build?.Invoke(g); });
    }

    [Fact]
    public void AdsLoader_BuildsFrameStampAndAdsByValue_RetriesFailure_StampOpensBackCloses()
    {
        // Bundles are listed out of order. The three ad bundles carry Values 5, 2 and 9; the frame
        // and stamp bundles carry 0.
        Put("ANDROID/ANDROID.manifest", Manifest(1, ("ad5", 5), ("mainframe", 0), ("ad2", 2), ("timbre", 0), ("ad9", 9)));
        foreach (var ad in new[] { "ad5", "ad2", "ad9" }) Bundle("ANDROID/" + ad, ad);
        Bundle("ANDROID/mainframe", "main", g =>
        {
            g.AddComponent<ReturnHome>();
            var list = new GameObject("list");
            list.transform.parent = g.transform;
            list.AddComponent<RectTransform>(); list.AddComponent<VerticalLayoutGroup>(); list.AddComponent<VerticalLayoutExpand>();
        });
        Bundle("ANDROID/timbre", "stamp", g => { g.AddComponent<Button>(); g.AddComponent<StampAds>(); });
        // The first request for ad5 fails. The asserted two hits show that the loader retried
        // once.
        fails["ANDROID/ad5"] = 1;
        AdsAssetsLoader loader = null; RectTransform place = null;
        Host.Play(() =>
        {
            loader = Make<AdsAssetsLoader>();
            place = Make<RectTransform>("place");
            Set(loader, "link", url);
            Set(loader, "timbrePlace", place);
        });
        // The list sits as the first child of the main frame, which is itself the loader's first
        // child.
        Func<Transform> list = () => loader.transform.GetChild(0).GetChild(0);
        Assert.True(Host.RunUntil(() => loader.IsReady && list().childCount == 3));
        Assert.Equal(2, Hits("ANDROID/ad5"));
        // The ads are expected as children named by Value, in ascending order, whatever their
        // order in the manifest.
        Assert.Equal(new[] { "2", "5", "9" }, list().Cast<Transform>().Select(t => t.name));
        var main = loader.transform.GetChild(0).gameObject;
        Assert.False(main.activeSelf);
        // One more frame lets the stamp appear under `place` before its button is fetched.
        Host.Frame();
        var click = place.GetChild(0).GetComponent<Button>().onClick;
        click.Invoke();
        Assert.True(main.activeSelf);
        // Escape, handled during the next frame, hides the frame again. After that, `OnTouch` on
        // `ReturnHome` is checked to hide it as well.
        Host.Press(KeyCode.Escape);
        Host.Frame();
        Assert.False(main.activeSelf);
        click.Invoke();
        main.GetComponent<ReturnHome>().OnTouch();
        Assert.False(main.activeSelf);
        Assert.DoesNotContain(Host.Logs, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// One downloader and its two handlers are shared by `Fetch` and `Load` for a whole test. The
    /// handlers are attached only on the first `Fetch`.
    /// </summary>
    AssetsDownloader loader;
    string done, failed;
    Datas got;

    string Cache(string name) { return loader.GetCachePath + name; }

    Datas Fetch(string path)
    {
        if (loader == null)
        {
            loader = AssetsDownloader.Instance;
            loader.downloadPartCompleted += (p, d) => { done = p; got = d; };
            loader.downloadFailed += (p, d) => failed = p;
        }
        // Clearing `done` makes the wait below end only on this call's completion. `failed` is not
        // cleared here, so callers reset it themselves.
        done = null;
        loader.DownloadListManifest(url + path, new Datas());
        Assert.True(Host.RunUntil(() => done != null));
        return got;
    }

    void Load(string name, Datas d)
    {
        done = null;
        loader.DownloadBundleManifest(url + name + ".manifest", d);
        // The wait also ends on failure. A refused or failed bundle therefore returns with `done`
        // still null.
        Assert.True(Host.RunUntil(() => done != null || failed != null));
    }

    [Fact]
    public void Downloader_NewerDownloadsAndCaches_UnchangedFromCache_GoneDeleted()
    {
        Put("m.manifest", Manifest(1, ("a", 1), ("b", 2)));
        Bundle("a", "a"); Bundle("b", "b");
        var m = Fetch("m.manifest");
        // On the first run there is no cached list, so the fetched list counts as newer and must
        // update.
        Assert.True(m.shouldUpdate);
        Assert.Equal(new[] { "a", "b" }, m.datas.Select(x => x.name));
        Load("a", m);
        Assert.Equal("assets/a.prefab", m.datas[0].mainAssetPrefab);
        Assert.Equal(1, m.datas[0].version);
        Assert.True(File.Exists(Cache("a")) && File.Exists(Cache("a.manifest")) && File.Exists(Cache("m.manifest")));

        // The server's bundle changes, but the list version does not. The cached copy is used, so
        // the name stays `a.prefab` and the server sees only one request for `a`.
        Put("a", "assets/changed.prefab");
        m = Fetch("m.manifest");
        Assert.False(m.shouldUpdate);
        Load("a", m);
        Assert.Equal("assets/a.prefab", m.datas[0].mainAssetPrefab);
        Assert.Equal(1, Hits("a"));

        // A failed fetch of a newer bundle: a later start with a newer list fetches it.
        Put("a.manifest", Manifest(2)); fails["a"] = 1;
        // List version 2 with a bundle manifest of version 2: fetching `a` fails once, and
        // `failed` reports the manifest URL.
        Put("m.manifest", Manifest(2, ("a", 1), ("b", 2)));
        Load("a", Fetch("m.manifest"));
        Assert.Equal(url + "a.manifest", failed);
        failed = null;
        // Only a newer list (version 3) brings the retry that finally fetches the changed bundle.
        Put("m.manifest", Manifest(3, ("a", 1), ("b", 2)));
        m = Fetch("m.manifest");
        Load("a", m);
        Assert.Equal("assets/changed.prefab", m.datas[0].mainAssetPrefab);

        // Bundle `a` is dropped from the list, so its cached bundle and manifest are expected to
        // be deleted.
        Put("m.manifest", Manifest(4, ("b", 2)));
        Assert.True(Fetch("m.manifest").shouldUpdate);
        Assert.False(File.Exists(Cache("a")) || File.Exists(Cache("a.manifest")));
        Assert.Null(failed);
    }

    [Fact]
    public void Downloader_RefusesNameLeavingCacheOrNotListed()
    {
        // A bundle named ".." is refused before any request: `failed` is set, but the server never
        // sees the path.
        Put("m.manifest", Manifest(1, ("..", 1)));
        var m = Fetch("m.manifest");
        Load("..", m);
        Assert.Equal(url + "...manifest", failed);
        Assert.Equal(0, Hits("...manifest"));
        // Bundle `b` is not in the list, and it is refused on both tries, not only the first.
        for (int i = 0; i < 2; i++)
        {
            failed = null;
            Load("b", m);
            Assert.Equal(url + "b.manifest", failed);
        }
    }

    [Fact]
    public void Downloader_CleansOldCacheFilesAtAwake_WhenOnline()
    {
        string dir = Host.PersistentDataPath + "/Assets/";
        Directory.CreateDirectory(dir);
        // One file was last accessed 8 days ago and one 6 days ago. Only the older one is expected
        // to go, and only when the network is reachable.
        File.WriteAllText(dir + "old", ""); File.SetLastAccessTimeUtc(dir + "old", DateTime.UtcNow.AddDays(-8));
        File.WriteAllText(dir + "new", ""); File.SetLastAccessTimeUtc(dir + "new", DateTime.UtcNow.AddDays(-6));
        Host.Reachability = NetworkReachability.NotReachable;
        Make<AssetsDownloader>();
        Assert.True(File.Exists(dir + "old"));
        Host.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Make<AssetsDownloader>();
        Assert.False(File.Exists(dir + "old"));
        Assert.True(File.Exists(dir + "new"));
    }

    int loads, reloads;

    /// <summary>
    /// Builds the resources component inside `Host.Play`, with a `VideoPlayer` on the same object.
    /// Its `onLoad` and `onReload` events count into `loads` and `reloads`.
    /// </summary>
    T Res<T>(string[] files) where T : AssetsResources
    {
        T res = null;
        Host.Play(() =>
        {
            res = Make<T>();
            res.gameObject.AddComponent<VideoPlayer>();
            var load = new UnityEvent(); load.AddListener(() => loads++);
            var reload = new UnityEvent(); reload.AddListener(() => reloads++);
            Set(res, "files", files); Set(res, "onLoad", load); Set(res, "onReload", reload);
        });
        return res;
    }

    [Fact]
    public void Resources_DownloadThenLoad_VersionChangeDownloadsAgain()
    {
        Put("r/a.txt", "one");
        var res = Res<AssetsResources>(new[] { "a.txt" });
        // Set in the frame it is enabled: one download, one onLoad.
        res.VersionDifference = 1;
        res.Link = url + "r/";
        Assert.True(Host.RunUntil(() => loads == 1));
        Host.Frames(5);
        Assert.Equal(1, loads);
        Assert.Equal(1, Hits("r/a.txt"));
        string file = AssetsDownloader.Instance.GetCachePath + "a.txt";
        Assert.Equal("one", File.ReadAllText(file));

        Put("r/a.txt", "two");
        // A negative difference is expected to act inside the setter: `reloads` is already 2 and
        // the cached file is gone, before the download that follows.
        res.VersionDifference = -1;
        Assert.Equal(2, reloads);
        Assert.False(File.Exists(file));
        Assert.True(Host.RunUntil(() => loads == 2));
        Assert.Equal("two", File.ReadAllText(file));

        // A zero difference fires `onLoad` at once from the cache, with no new request, so the hit
        // count stays at 2.
        res.VersionDifference = 0;
        Assert.Equal(3, loads);
        Assert.Equal(2, Hits("r/a.txt"));

        // Deactivated while downloading: the next activation downloads again.
        res.VersionDifference = 1;
        // Switching the object off and on again in the same frame restarts the interrupted
        // download.
        res.gameObject.SetActive(false);
        res.gameObject.SetActive(true);
        Assert.True(Host.RunUntil(() => loads == 4));
    }

    [Fact]
    public void VideoResources_PointsPlayerAtCachedMp4_FetchesAgainWhenMissing()
    {
        Put("v/poster.png", "p"); Put("v/clip.mp4", "v");
        // The clip fails once. Loading still ends with exactly one `onLoad` and one `onReload`.
        fails["v/clip.mp4"] = 1;
        var res = Res<VideoPlayerResources>(new[] { "poster.png", "clip.mp4" });
        res.Link = url + "v/";
        var vp = res.GetComponent<VideoPlayer>();
        Assert.True(Host.RunUntil(() => loads == 1));
        Assert.Equal(1, reloads);
        Assert.Equal(VideoSource.Url, vp.source);
        // The player is pointed at the cached copy of the clip through its URL source.
        Assert.Equal(AssetsDownloader.Instance.GetCachePath + "clip.mp4", vp.url);
        Host.Frames(5);
        Assert.Equal(1, loads);
    }
}
