/*
 * Checks the shared utility components and the GameActions helpers, mostly by building a small
 * scene in Host.Play and reading what the host recorded: labels drawn, URLs opened, logs, sounds
 * played and objects selected. Host switches such as AndroidTv, ProductName and Version configure
 * what the platform reports before each test. Static helpers are called directly with hand-built
 * hierarchies, arrays and vectors, and coroutine helpers run on CoroutineHolder.instance while
 * Host.Run advances time.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using M = TouchCovfefe.EMovement;

public class RootTests : World
{
    [Fact]
    public void AndroidTv_AsksTheDeviceOnceThenKeepsTheAnswer()
    {
        Host.AndroidTv = true;
        Assert.True(AndroidTv.IsAndroidTv());
        Host.AndroidTv = false;
        // The first answer is kept, so changing the device reports nothing new until Host.Reset
        // clears it.
        Assert.True(AndroidTv.IsAndroidTv());
        Host.Reset();
        Assert.False(AndroidTv.IsAndroidTv());
    }

    [Theory, InlineData(true), InlineData(false)]
    public void AutoSelect_HighlightsAndOnTvTakesTheSelectionForAWhile(bool tv)
    {
        Host.AndroidTv = tv;
        EventSystem es = null; GameObject before = null; autoSelect sel = null;
        Host.Play(() =>
        {
            es = Make<EventSystem>();
            before = new GameObject("before");
            es.SetSelectedGameObject(before);
            sel = Make<autoSelect>();
            sel.gameObject.AddComponent<Animator>();
        });
        Assert.True(sel.GetComponent<Animator>().GetBool("Highlighted"));
        // Highlighted is always set; only on TV does the object take the selection, and disabling
        // it gives the selection back.
        Assert.Same(tv ? sel.gameObject : before, es.currentSelectedGameObject);
        sel.gameObject.SetActive(false);
        Assert.Same(before, es.currentSelectedGameObject);
    }

    [Fact]
    public void CoroutineHolder_OneHolderRunsStaticCoroutinesAndComesBackAfterALoad()
    {
        var h = CoroutineHolder.instance;
        Assert.Same(h, CoroutineHolder.instance);
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(CoroutineHolder)));
        int steps = 0;
        // StartCoroutine runs up to the first yield at once, so two frames give three steps.
        h.StartCoroutine(Count(() => steps++));
        Host.Frames(2);
        Assert.Equal(3, steps);
        Host.Play(() => { });
        // Loading a scene destroys the old holder, and instance creates a new one; Unity's bool
        // conversion is false for destroyed objects.
        Assert.False(h);
        Assert.True(CoroutineHolder.instance);
    }

    static System.Collections.IEnumerator Count(Action a)
    {
        for (int i = 0; i < 3; i++) { a(); yield return null; }
    }

    [Fact]
    public void FPSDisplay_ShowsTheSmoothedFrameTime()
    {
        Host.Play(() => Make<FPSDisplay>());
        Host.Frame(0.02f);
        // A first 20 ms frame shows only 2.0 ms, so the value starts from zero and approaches the
        // real frame time, reading 20.0 ms (50 fps) after 300 frames.
        Assert.Equal(new[] { "2.0 ms (500 fps)" }, Host.Labels);
        Host.Frames(300, 0.02f);
        Assert.Equal(new[] { "20.0 ms (50 fps)" }, Host.Labels);
    }

    [Fact]
    public void GameActions_PlaysAnimationsAndSounds()
    {
        Animator[] a = null; AudioSource s = null;
        Host.Play(() =>
        {
            a = Enumerable.Range(0, 5).Select(i => Make<Animator>("a" + i)).ToArray();
            a[1].gameObject.SetActive(false);
            a[2].gameObject.SetActive(false);
            a[4].gameObject.SetActive(false);
            s = Make<AudioSource>();
        });
        DataEnum_Animation P(int i, string t, bool force = true) =>
            new DataEnum_Animation { item = a[i].gameObject, trigger = t, forceEnabled = force };
        // The null entry is skipped; forceEnabled turns on a[1] before its trigger, a[2] stays
        // off, "DISABLE" hides a[3] and "Enable" shows a[4] without setting a parameter.
        GameActions.PlayAnimations(new[] { null, P(0, "jump"), P(1, "jump"), P(2, "jump", false), P(3, "DISABLE"), P(4, "Enable") });
        Assert.True(a[0].GetBool("jump") && a[1].GetBool("jump") && a[1].gameObject.activeSelf);
        Assert.False(a[2].GetBool("jump") || a[2].gameObject.activeSelf);
        Assert.False(a[3].gameObject.activeSelf || a[3].GetBool("DISABLE"));
        Assert.True(a[4].gameObject.activeSelf);
        Assert.False(a[4].GetBool("Enable"));

        AudioClip x = new AudioClip(), y = new AudioClip();
        GameActions.PlaySound(s, x);
        GameActions.PlaySound(null, x);
        GameActions.PlaySound(s, (AudioClip)null);
        // A null source or clip plays nothing, and null entries in an array are skipped, leaving
        // x, x, y.
        GameActions.PlaySound(s, new[] { x, null, y });
        Assert.Equal(new[] { x, x, y }, s.playing);
        // With the random flag only one clip of the array is played, so one more entry.
        GameActions.PlaySound(s, new[] { x, y }, true);
        Assert.Equal(4, s.played.Count);
        Assert.Contains(s.played[3], new[] { x, y });
    }

    [Fact]
    public void GameActions_TimersCallBackWithTheirData()
    {
        var h = CoroutineHolder.instance;
        object[] got = null, waitData = null; bool plain = false, waited = false, ready = false;
        h.StartCoroutine(GameActions.Timer(0.5f, d => got = d, 1, "x"));
        h.StartCoroutine(GameActions.Timer(0.5f, () => plain = true));
        h.StartCoroutine(GameActions.WaitUntil(new WaitUntil(() => ready), () => waited = true));
        h.StartCoroutine(GameActions.WaitUntil(new WaitUntil(() => ready), d => waitData = d, 2));
        Host.Run(0.45f);
        // Nothing fires before 0.5 s, and WaitUntil waits for ready whatever the time.
        Assert.False(got != null || plain || waited || waitData != null);
        Host.Run(0.1f);
        // Extra arguments reach the callback as its object array.
        Assert.Equal(new object[] { 1, "x" }, got);
        Assert.True(plain);
        ready = true;
        Host.Frame();
        Assert.True(waited);
        Assert.Equal(new object[] { 2 }, waitData);
    }

    [Fact]
    public void GameActions_SearchesByNameTypeAndArraysAndOrientation()
    {
        Transform root = null; Animator low = null, up = null;
        Host.Play(() =>
        {
            root = Make<AudioSource>("Head").transform;
            low = Make<Animator>("eye", root);
            up = Make<Animator>("Eye", Make<Transform>("Face", root));
        });
        // By default names match without regard to case and as a part of the name, taking the
        // first in the order Head, eye, Face, Eye; true asks for the exact case.
        Assert.Same(low, GameActions.GetComponentHierarchy<Animator>(root, "EYE"));
        Assert.Same(up, GameActions.GetComponentHierarchy<Animator>(root, "Eye", true));
        Assert.Null(GameActions.GetComponentHierarchy<Animator>(root, "EYE", true));
        Assert.Null(GameActions.GetComponentHierarchy<AudioSource>(root, "eye"));
        Assert.Equal(new[] { low, up }, GameActions.GetComponentsHierarchy<Animator>(root, "EY"));
        Assert.Equal(new[] { up }, GameActions.GetComponentsHierarchy<Animator>(root, "Ey", true));
        // With no name the first matching component is returned.
        Assert.Same(low, GameActions.GetComponentHierarchy<Animator>(root));
        Assert.Equal(new[] { "Head", "eye", "Face", "Eye" },
            GameActions.GetComponentsHierarchy<Transform>(root).Select(t => t.name));

        var arr = new[] { "a", "b" };
        Assert.Equal(1, GameActions.IndexOf(arr, "b"));
        Assert.Equal(-1, GameActions.IndexOf(arr, "c"));
        Assert.True(GameActions.Contains(arr, "a"));
        Assert.False(GameActions.Contains(arr, "c"));
        Assert.Equal("b", GameActions.Find(arr, e => e != "a"));
        Assert.Null(GameActions.Find(arr, e => e == "c"));
        // A null array gives null instead of throwing.
        Assert.Null(GameActions.Find<string>(null, e => true));

        var o = Vector3.zero;
        // y is ignored: positive x is east, negative z counts as north and positive z as south,
        // and no x or z gives NONE.
        Assert.Equal(Orientation.NORTH_EAST, GameActions.GetOrientation(o, new Vector3(1, 5, -1)));
        Assert.Equal(Orientation.SOUTH_WEST, GameActions.GetOrientation(o, new Vector3(-1, 0, 2)));
        Assert.Equal(Orientation.WEST, GameActions.GetOrientation(o, new Vector3(-1, 0, 0)));
        Assert.Equal(Orientation.NONE, GameActions.GetOrientation(o, new Vector3(0, 3, 0)));
    }

    [Fact]
    public void Gradient_AppliesItsColoursFromStartToEndOverTheDuration()
    {
        var g = new Gradient { colorKeys = new[] { new GradientColorKey(new Color(0, 0, 0), 0), new GradientColorKey(Color.white, 1) } };
        var seen = new System.Collections.Generic.List<float>();
        g.ChangeColorOverTime(c => seen.Add(c.r), 0.5f);
        Host.Run(1f);
        int n = seen.Count;
        Host.Run(1f);
        Assert.Equal(n, seen.Count);
        Assert.InRange(n, 30, 33);
        Assert.Equal(0f, seen[0]);
        // Over 0.5 s the callback runs each frame, starting at the first key and ending exactly on
        // the last, and not after.
        Assert.Equal(1f, seen[n - 1]);
        Assert.Equal(seen.OrderBy(r => r), seen);
        Assert.Contains(seen, r => r > 0.4f && r < 0.6f);
    }

    [Fact]
    public void OpenLink_OpensItsUrlAndAnEscapedMailto()
    {
        Host.ProductName = "Cloud & Co";
        Host.DeviceModel = "Pixel 7";
        OpenLink l = null;
        // Both links are opened by the host, so their URLs can be read back.
        Host.Play(() => { l = Make<OpenLink>(); l.URL = "https://example.com/a?b=1"; });
        l.OpenURL();
        l.SendMail();
        Assert.Equal("https://example.com/a?b=1", Host.OpenedUrls[0]);
        var u = Host.OpenedUrls[1];
        Assert.DoesNotContain("+", u);
        Assert.DoesNotContain(" ", u);
        var p = u.Split('?', '&');
        Assert.Equal(3, p.Length);
        Assert.Equal("mailto:support%40lumo-games.example", p[0]);
        // The product name is escaped with %20 and %26, so its ampersand does not split the query
        // into a fourth part.
        Assert.Equal("subject=Cloud%20%26%20Co", p[1]);
        Assert.StartsWith("body=So%20sorry", p[2]);
        // Unescaped, the body carries a device line with the model name.
        Assert.Contains("\nDevice: Pixel 7\n", Uri.UnescapeDataString(p[2]));
    }

    [Fact]
    public void RandomRotation2D_TurnsZOnEachEnableKeepingXAndY()
    {
        RandomRotation2D r = null;
        Host.Play(() => { r = Make<RandomRotation2D>(); r.transform.eulerAngles = new Vector3(10, 20, 5); });
        var zs = new System.Collections.Generic.List<float>();
        for (int i = 0; i < 3; i++)
        {
            var e = r.transform.eulerAngles;
            Assert.Equal(10, e.x, 2);
            Assert.Equal(20, e.y, 2);
            zs.Add(e.z);
            r.gameObject.SetActive(false);
            r.gameObject.SetActive(true);
        }
        // Each enable picks a new z, never keeping the starting 5, while x and y stay.
        Assert.DoesNotContain(5f, zs);
        Assert.Equal(3, zs.Distinct().Count());
    }

    [Fact]
    public void TouchCovfefe_EachKindMovesOneAtATimeThenBackToThePose()
    {
        TouchCovfefe c = null;
        Host.Play(() =>
        {
            c = Make<TouchCovfefe>();
            c.transform.localPosition = new Vector3(1, 2, 0);
            c.transform.eulerAngles = new Vector3(0, 0, 30);
            c.effects = new[] { Fx(M.rotation, 10), Fx(M.scale, 10), Fx(M.translation, 10), Fx(M.rotation, 0.5f) };
        });
        var t = c.transform;
        for (int i = 0; i < 3; i++) c.StartCase(i);
        Host.Frames(3, 0.25f);
        // Rotation, scale and translation run together, one effect of each kind.
        Assert.True(Math.Abs(t.eulerAngles.z - 30) > 10);
        Assert.True(t.localScale.x > 1.05f && t.localScale.y > 1.05f);
        Assert.True(t.localPosition.x > 2 && t.localPosition.y > 3);
        // The short rotation replaces the long one and ends exactly on its time.
        c.StartCase(3);
        Host.Run(0.75f, 0.25f);
        Assert.Equal(30, t.eulerAngles.z, 3);
        Assert.True(t.localPosition.x > 1.01f);
        Host.Run(10f, 0.25f);
        // Once every effect ends, position, scale and rotation return exactly to the pose.
        Assert.Equal(new Vector3(1, 2, 0), t.localPosition);
        Assert.Equal(Vector3.one, t.localScale);
        Assert.Equal(30, t.eulerAngles.z, 3);
    }

    static TouchCovfefe.Data Fx(M m, float time) =>
        new TouchCovfefe.Data { movement = m, valueMax = new Vector2(3, 4), valueMaxF = 90, time = time, movementQt = 1 };

    [Fact]
    public void TouchDebug_ShowsSupportAndEachTouch()
    {
        Host.Play(() => Make<TouchDebug>());
        Host.Touches.Add(new Touch { fingerId = 3, phase = TouchPhase.Moved, pressure = 0.5f, tapCount = 2 });
        Host.Frame();
        Assert.Contains("Touch Supported ?    True", Host.Labels);
        Assert.Contains("1 touch", Host.Labels);
        Assert.Contains("#3 at Moved pressure: 0.5 tap:2", Host.Labels);
        Host.TouchSupported = false;
        Host.Frame();
        // Without touch support only the four lines remain, and the support line shows False.
        Assert.Equal(4, Host.Labels.Count);
        Assert.Contains("Touch Supported ?    False", Host.Labels);
    }

    [Fact]
    public void RecusiveAction_VisitsTheTreeAndFalseSkipsChildren()
    {
        var root = new GameObject("root").transform;
        Make<Transform>("a1", Make<Transform>("a", root));
        Make<Transform>("b1", Make<Transform>("b", root));
        var seen = new System.Collections.Generic.List<string>();
        root.RecusiveAction(t => { seen.Add(t.name); return t.name != "a"; });
        // Returning false for "a" skips its child a1, but the walk goes on to b and b1.
        Assert.Equal(new[] { "root", "a", "b", "b1" }, seen);
    }

    [Fact]
    public void UIVersion_ShowsProductVersionAndTheVersionResource()
    {
        Host.ProductName = "Cloud";
        Host.Version = "2.3";
        Text text = null;
        Host.Play(() => { text = Make<Text>(); text.gameObject.AddComponent<UIVersion>(); });
        // Product name, the set version and the version resource value in brackets.
        Assert.Equal("Cloud version: 2.3 (1)", text.text);
    }
}
