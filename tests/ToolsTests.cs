using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MibeMex.Kumo;
using MibeMex.Tools;
using MibeMex.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static MibeMex.Utils.Consequence;

public class ToolsTests : World
{
    [Fact]
    public void AdsLink_ParentalCheckGuardsTheStoreLink()
    {
        ParentalCheckManager m = null; Button ad = null;
        void Scene(bool gate) => Host.Play(() =>
        {
            if (gate)
            {
                m = Make<ParentalCheckManager>();
                m.panel = new GameObject("panel"); m.panel.SetActive(false);
                m.question = Make<Text>(); m.answer = Make<InputField>();
            }
            ad = Make<Button>("ad");
            Set(ad.gameObject.AddComponent<AdsLink>(), "urlGoogle", "store:app");
        });
        bool Tap(bool right)
        {
            ad.onClick.Invoke();
            Assert.True(m.panel.activeSelf);
            var n = Regex.Matches(m.question.text, @"\d+").Select(x => int.Parse(x.Value)).ToArray();
            Assert.Equal(2, n.Length);
            Assert.All(n, x => Assert.InRange(x, 2, 9));
            m.answer.text = (n[0] * n[1] + (right ? 0 : 1)).ToString();
            m.Validate();
            Assert.False(m.panel.activeSelf);
            return (bool)Host.AnalyticsEvents.Last().Value["store:app"];
        }
        Scene(true);
        for (int i = 0; i < 20; i++) Assert.True(Tap(true));
        Assert.Equal(Enumerable.Repeat("store:app", 20), Host.OpenedUrls);
        Assert.False(Tap(false));
        Assert.Equal(20, Host.OpenedUrls.Count);
        Scene(false);
        ad.onClick.Invoke();
        Assert.Equal(21, Host.OpenedUrls.Count);
        Assert.Equal(22, Host.AnalyticsEvents.Count);
    }

    [Fact]
    public void BackButton_ClosesTheLastOpenedPanelThenQuits()
    {
        BackButtonPanel a = null, b = null;
        Host.Play(() =>
        {
            a = Make<BackButtonPanel>("a"); b = Make<BackButtonPanel>("b");
            a.gameObject.SetActive(false); b.gameObject.SetActive(false);
        });
        b.gameObject.SetActive(true); a.gameObject.SetActive(true);
        Host.Press(KeyCode.Escape); Host.Frame();
        Assert.False(a.gameObject.activeSelf); Assert.True(b.gameObject.activeSelf);
        Host.PressButton("Cancel"); Host.Frame();
        Assert.False(b.gameObject.activeSelf); Assert.False(Host.QuitRequested);
        Host.Press(KeyCode.Escape); Host.Frame();
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void FileHandler_AppendsTruncatesAndReadsMissingAsEmpty()
    {
        string f = Path.Combine(Application.persistentDataPath, "f");
        Assert.Equal("", FileHandler.ReadFile(f));
        FileHandler.WriteFile(f, "ab", false);
        FileHandler.WriteFile(f, "cd", true);
        Assert.Equal("abcd", FileHandler.ReadFile(f));
        FileHandler.WriteFile(f, "x", false);
        Assert.Equal("x", FileHandler.ReadFile(f));
        FileHandler.WriteFile(f, new byte[] { 1, 2, 3 });
        FileHandler.WriteFile(f, new byte[] { 9 });
        Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(f));
    }

    class P : IPrioritizable
    {
        public float Priority { get; set; }
        public bool Compare(IPrioritizable o) => o.Priority > Priority;
    }

    [Fact]
    public void PriorityQueue_PopsThePreferredThenNull()
    {
        var q = new PriorityQueue();
        foreach (var p in new[] { 1f, 3f, 2f }) q.Push(new P { Priority = p });
        Assert.Equal(new[] { 3f, 2f, 1f }, new[] { q.Pop().Priority, q.Pop().Priority, q.Pop().Priority });
        Assert.Null(q.Pop());
    }

    [Fact]
    public void Segment_ClosestPointOfLineAndSegment()
    {
        var s = new Segment(Vector2.zero, new Vector2(2, 2));
        var p = new Vector2(4, 2);
        Assert.Equal("(3.00, 3.00)", s.Shortest_Intersection(p).ToString());
        Assert.Equal(1.41421f, s.Shortest_Distance(p), 4);
        Assert.Equal("(2.00, 2.00)", s.Shortest_Intersection(p, true).ToString());
        Assert.Equal(2f, s.Shortest_Distance(p, true), 4);
        s.SetLine(Vector2.zero, new Vector2(0, 2));
        Assert.Equal("(0.00, 1.00)", s.Shortest_Intersection(new Vector2(1, 1)).ToString());
        s.SetLine(new Vector2(0, 1), new Vector2(2, 1));
        Assert.Equal("(1.00, 1.00)", s.Shortest_Intersection(new Vector2(1, 3)).ToString());
    }

    [Fact]
    public void Singleton_FindsTheSceneOneOrMakesOneKeptAcrossLoads()
    {
        Exit e = null;
        Host.Play(() => e = Make<Exit>());
        Assert.Same(e, Exit.Instance);
        Host.Scene("Empty", () => { });
        Host.LoadScene("Empty");
        Assert.False(e);
        e = Exit.Instance;
        Host.LoadScene("Empty");
        Assert.True(e);
        Assert.Same(e, Exit.Instance);
        Application.Quit();
        Assert.Null(Exit.Instance);
    }

    [Fact]
    public void VerticalLayoutExpand_FitsItsChildren()
    {
        RectTransform r = null;
        RectTransform Child(float h)
        {
            var c = new GameObject().AddComponent<RectTransform>();
            c.sizeDelta = new Vector2(0, h); c.SetParent(r, false);
            return c;
        }
        Host.Play(() =>
        {
            r = new GameObject().AddComponent<RectTransform>();
            var g = r.gameObject.AddComponent<VerticalLayoutGroup>();
            g.padding.top = 5; g.padding.bottom = 7; g.spacing = 10;
            r.gameObject.AddComponent<VerticalLayoutExpand>();
            Child(40); Child(20);
        });
        Host.Frames(2);
        Assert.Equal(82f, r.sizeDelta.y);
        var c = Child(30);
        Host.Frames(2);
        Assert.Equal(122f, r.sizeDelta.y);
        Object.Destroy(c.gameObject);
        Host.Frames(2);
        Assert.Equal(82f, r.sizeDelta.y);
        foreach (Transform t in r) Object.Destroy(t.gameObject);
        Host.Frames(2);
        Assert.Equal(0f, r.sizeDelta.y);
    }

    [Fact]
    public void VideoPlayerToRawImage_PreparesTogglesStopsOthersAndShowsProgress()
    {
        VideoPlayerToRawImage v = null, o = null; PlayPauseButton b = null; Slider s = null;
        Host.Play(() =>
        {
            v = Make<VideoPlayerToRawImage>(); o = Make<VideoPlayerToRawImage>();
            v.GetComponent<VideoPlayer>().clip = new VideoClip { length = 2 };
            var url = o.GetComponent<VideoPlayer>();
            url.source = VideoSource.Url; url.length = 2;
            Make<Slider>("os", o.transform);
            b = Make<PlayPauseButton>("b", v.transform);
            b.GetComponent<RawImage>().texture = b.playIcon = new Texture();
            b.pauseIcon = new Texture();
            s = Make<Slider>("s", v.transform);
        });
        VideoPlayer vp = v.GetComponent<VideoPlayer>(), op = o.GetComponent<VideoPlayer>();
        o.ShowAndPlay();
        Host.Frame();
        Assert.True(op.isPlaying);
        v.Prepare();
        Assert.False(s.gameObject.activeSelf || b.gameObject.activeSelf);
        Assert.Equal(0f, v.GetComponent<RawImage>().color.a);
        Host.Frame();
        Assert.True(s.gameObject.activeSelf && b.gameObject.activeSelf);
        Assert.Equal(1f, v.GetComponent<RawImage>().color.a);
        Assert.Same(b.playIcon, b.GetComponent<RawImage>().texture);
        v.Play();
        Assert.True(vp.isPlaying && b.GetComponent<RawImage>().texture == b.pauseIcon);
        Assert.False(op.isPlaying);
        Host.Run(0.5f);
        Assert.InRange(s.value, 0.24f, 0.26f);
        v.Play();
        Assert.False(vp.isPlaying);
        Assert.Same(b.playIcon, b.GetComponent<RawImage>().texture);
        v.Play();
        v.Hide();
        Assert.False(vp.isPlaying || vp.isPrepared || s.gameObject.activeSelf);
        Assert.DoesNotContain(Host.Logs, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void Consequence_TriggersPlaysSetsBoolsEnablesAndDisables()
    {
        Animator an = null; GameObject on = null, off = null; CheckAnimation check = null;
        Consequence C(Etype t, string n, params GameObject[] g)
        {
            object c = new Consequence();
            Set(c, "_type", t); Set(c, "_name", n); Set(c, "_animator", an); Set(c, "_gameObjects", g);
            return (Consequence)c;
        }
        Host.Play(() =>
        {
            check = Make<CheckAnimation>();
            an = check.gameObject.AddComponent<Animator>();
            an.SetBool("Open", true);
            on = new GameObject("on"); on.SetActive(false); off = new GameObject("off");
            check.toTrigger = new[] { C(Etype.AnimatorTrigger, "Go"), C(Etype.AnimatorToPlay, "Run"),
                C(Etype.AnimatorBoolean, "Open"), C(Etype.GameobjectToEnable, null, null, on), C(Etype.GameobjectToDisable, null, off) };
        });
        check.Win();
        Assert.True(an.GetBool("Go"));
        Assert.False(an.GetBool("Open"));
        Assert.Equal(Animator.StringToHash("Run"), an.GetCurrentAnimatorStateInfo(0).shortNameHash);
        Assert.True(on.activeSelf);
        Assert.False(off.activeSelf);
    }

    /// <summary>A straight line through the given local points, at position at, sampled in quarters.</summary>
    static Line MakeLine(Vector3 at, Vector3 p0, Vector3 p1)
    {
        var l = Make<Line>();
        l.transform.position = at;
        Set(l, "breakPrecision", 4);
        Vector3 d = (p1 - p0) / 3;
        l.nodes.Add(new Line.Node { position = p0, tangentRight = p0 + d });
        l.nodes.Add(new Line.Node { position = p1, tangentLeft = p1 - d });
        return l;
    }

    [Fact]
    public void Line_SamplesFindsTheClosestAndGivesWorldPositions()
    {
        Line a = null, b = null;
        int id; float pos;
        Assert.Null(Line.FindClosestLine(Vector3.zero, out id, out pos));
        Host.Play(() =>
        {
            a = MakeLine(new Vector3(10, 0), Vector3.zero, new Vector3(3, 0));
            b = MakeLine(Vector3.zero, Vector3.zero, new Vector3(0, 3));
        });
        Assert.Equal(new[] { 0, .75f, 1.5f, 2.25f, 3, 3 }, a._breakNodes.Select(n => n.position.x));
        Assert.Equal(new[] { .75f, .75f, .75f, .75f, 0, -1 }, a._breakNodes.Select(n => n.distance));
        Assert.Equal("(11.20, 0.00, 0.00)", a.GetWorldPosition(.6f, 1).ToString());
        Assert.Equal("(13.00, 0.00, 0.00)", a.GetWorldPosition(.5f, 9).ToString());
        Assert.Equal("(10.00, 0.00, 0.00)", a.GetWorldPosition(.5f, -1).ToString());
        Assert.Same(a, Line.FindClosestLine(new Vector3(11.4f, .2f), out id, out pos));
        Assert.Equal(2, id);
        b.gameObject.SetActive(false);
        b.gameObject.SetActive(true);
        Assert.Same(b, Line.FindClosestLine(new Vector3(.2f, 3), out id, out pos));
        Assert.Equal(4, id);
    }

    [Fact]
    public void Line_MergesLinesWhoseEndsMeetEitherWayRound()
    {
        Line a = null, b = null, c = null;
        Host.Play(() =>
        {
            Make<WorldPlacement>();
            a = MakeLine(Vector3.one, -Vector3.one, new Vector3(2, -1, -1));
            b = MakeLine(new Vector3(3, 0), Vector3.zero, new Vector3(0, 3));
            c = MakeLine(new Vector3(0, 3), new Vector3(6, 0), new Vector3(3, 0));
        });
        Host.Frames(2);
        Assert.Empty(b._breakNodes);
        Assert.Empty(c._breakNodes);
        Assert.Equal(b.transform.position, b.GetWorldPosition(.5f, 0));
        Assert.Same(a, b.realRef);
        Assert.Same(a, c.realRef);
        var n = a._breakNodes;
        Assert.Equal("(-1.00, -1.00, -1.00)", n[0].position.ToString());
        Assert.Equal("(2.00, 2.00, -1.00)", n[10].position.ToString());
        Assert.Equal("(5.00, 2.00, -1.00)", n[n.Count - 1].position.ToString());
        Assert.Equal(9f, n.Take(n.Count - 1).Sum(x => x.distance), 4);
    }
}
