/*
 * Exercises the MibeMex.Kumo gameplay components by building each scene inside Host.Play,
 * advancing frames or time, and then checking animator parameters, transforms, object activity and
 * the clips audio sources played. The helpers at the top assemble shared pieces: a registered
 * audio pool prefab with a half-second clip, a global animation check whose consequence fires a
 * "won" trigger, and a Victory component that swaps a shown and a hidden object. Host, Make and
 * Set are used unqualified and carry the scene, time and reflection plumbing for every test.
 */
using System.Collections.Generic;
using System.Linq;
using MibeMex.Kumo;
using MibeMex.Utils;
using UnityEngine;
using Xunit;
using Link = MibeMex.Kumo.AnimatorLinker;

public class KumoTests : World
{
    /// <summary>
    /// Converts a state or parameter name to the integer hash the animator API compares, so state
    /// lists and GetCurrentAnimatorStateInfo use one key.
    /// </summary>
    static int H(string s) => Animator.StringToHash(s);
    /// <summary>
    /// The name and tag are the same string; the collision messages below rely on the tag to tell
    /// water, wind, lightning and fire apart.
    /// </summary>
    static GameObject Tagged(string tag) => new GameObject(tag) { tag = tag };
    /// <summary>
    /// Float vectors are compared to within 0.001 in length, and the actual vector is the failure
    /// message.
    /// </summary>
    static void Near(Vector3 want, Vector3 got) => Assert.True((want - got).magnitude < 1e-3f, got.ToString());

    /// <summary>Registers Global/AudioPool and gives a clip of 0.5 s.</summary>
    static AudioClip Pool()
    {
        // The pool prefab holds only an AudioSource, so any sound routed through
        // "Global/AudioPool" leaves a source whose played list the tests can read.
        Host.Prefab("Global/AudioPool", go => go.AddComponent<AudioSource>());
        // The 0.5 s length drives the timing checks: the sound emitter test expects a source still
        // active after 0.4 s and returned after 0.6 s.
        return new AudioClip { length = 0.5f };
    }

    /// <summary>A global check of one link whose consequence sets a's "won" trigger.</summary>
    static CheckAnimation Check(Link linker, string valid, Animator a)
    {
        // Held as object so the reflective Set calls write to the very instance that is later cast
        // and stored in toTrigger.
        object won = new Consequence();
        Set(won, "_animator", a); Set(won, "_name", "won");
        var c = Make<CheckAnimation>();
        // One link: the check is met when the linker's animator is in the state named by valid.
        c.animatorsToCheck = new[] { new CheckAnimation.AnimatorLink { linker = linker, validAnimation = new[] { valid } } };
        c.toTrigger = new[] { (Consequence)won };
        // Marks the check as part of the level win; the second test shows victory waits until the
        // last such check is satisfied.
        c.usedByGlobalWin = true;
        return c;
    }

    /// <summary>
    /// Returns the inactive "shown" object so a test can tell when the Victory component has
    /// enabled it and disabled hidden.
    /// </summary>
    static GameObject Victory(GameObject hidden)
    {
        var shown = new GameObject("shown");
        shown.SetActive(false);
        var v = Make<Victory>();
        v.toEnable = new[] { shown };
        v.toDisable = new[] { hidden };
        return shown;
    }

    [Fact]
    public void AnimatorLinker_CarriesTheWeather_AndAWinStateEndsTheLevel()
    {
        // The wick collider is put on layer 8, named Fire here, and is the one that later receives
        // the fire trigger.
        Host.Layers[8] = "Fire";
        var pop = Pool();
        // The pop clip is registered under "FX/Mouth Pop"; receiving water is expected to play it
        // through the pool.
        Host.Asset("FX/Mouth Pop", pop);
        Link linker = null; GameObject leaf = null, wick = null, shown = null, hidden = null, bump = null, wet = null; Camera cam = null;
        Host.Play(() =>
        {
            Make<WorldPlacement>();
            var sky = Make<CameraPosition>();
            cam = sky.gameObject.AddComponent<Camera>();
            // A gradient with one green key evaluates to green everywhere, so the final camera
            // colour check holds whatever the strike value is.
            sky.cameraBackgroundColorInStrike = new Gradient { colorKeys = new[] { new GradientColorKey(Color.green, 0) } };
            linker = Make<Link>();
            var a = linker.animator = linker.gameObject.AddComponent<Animator>();
            a.Play("Idle");
            // All six use-case flags are on, so every parameter the test touches is updated.
            linker.parametersUseCases = Enumerable.Repeat(true, 6).ToArray();
            // Idle moves to Wet once water reaches 3; Wet has no conditions, so it is where the
            // linker comes to rest.
            linker.myAnimator = new List<Link.MyAnimatorState> {
                new Link.MyAnimatorState(H("Idle")) { conditions = { new Link.ConditionData(Link.ELookingFor.water, 3, H("Wet")) } },
                new Link.MyAnimatorState(H("Wet")) };
            // One effect turning up to 30 degrees over 1 s, so any target it runs on shows a
            // non-zero z rotation.
            var spin = new[] { new TouchCovfefe.Data { valueMaxF = 30, time = 1 } };
            bump = new GameObject("bump"); wet = new GameObject("wet");
            linker.onReceiveWater = new Link.AnimationChange { target = bump, datas = spin };
            // covfefe[1]: the water transition, as time (case 0) is in use too.
            linker.covfefe = new[] { new Link.AnimationChange(), new Link.AnimationChange { target = wet, datas = spin } };
            leaf = Make<Collider2D>("leaf", linker.transform).gameObject;
            wick = Make<Collider2D>("wick", linker.transform).gameObject;
            wick.layer = 8;
            // The only global check, with Wet as its winning state, so entering Wet ends the
            // level.
            Check(linker, "Wet", a);
            hidden = new GameObject("hidden");
            shown = Victory(hidden);
        });
        // One frame lets every component start before collisions arrive.
        Host.Frame();
        var an = linker.animator;
        // Two water hits put water at 2, below the threshold of 3, so the animator stays in Idle
        // while the receive-water effect still runs on bump.
        leaf.SendMessage("OnParticleCollision", Tagged("water"));
        leaf.SendMessage("OnParticleCollision", Tagged("water"));
        Host.Frame();
        Assert.Equal(2, an.GetInteger("water"));
        Assert.NotEqual(0f, bump.transform.eulerAngles.z);
        Assert.Contains(pop, Object.FindObjectOfType<AudioSource>().played);

        // Wind arrives with a ParticleSystem on its sender; lightning by particle collision; fire
        // as a 2D trigger on the Fire-layer wick.
        var wind = Tagged("wind");
        wind.AddComponent<ParticleSystem>();
        leaf.SendMessage("OnParticleCollision", wind);
        leaf.SendMessage("OnParticleCollision", Tagged("lightning"));
        wick.SendMessage("OnTriggerEnter2D", Tagged("fire").AddComponent<Collider2D>());
        Assert.Equal(5f, an.GetFloat("wind"));
        Assert.True(an.GetBool("lightning") && an.GetBool("fire"));
        // No state has changed yet, so the water transition effect has not run on wet and victory
        // is still hidden.
        Assert.Equal(0f, wet.transform.eulerAngles.z);
        Assert.False(shown.activeSelf);

        // Entering Wet by hand: after one frame the transition effect turns wet, water and the
        // other weather parameters are cleared, the check fires "won", and victory swaps shown and
        // hidden.
        an.Play("Wet");
        Host.Frame();
        Assert.NotEqual(0f, wet.transform.eulerAngles.z);
        Assert.Equal(0, an.GetInteger("water"));
        Assert.False(an.GetBool("lightning") || an.GetBool("fire") || an.GetFloat("wind") != 0);
        Assert.True(an.GetBool("won") && shown.activeSelf && !hidden.activeSelf);
        Assert.Equal(Color.green, cam.backgroundColor);
    }

    [Fact]
    public void CheckAnimation_WinAndSuperWin_OnlyTheLastGlobalCheckEnds()
    {
        // Three global checks on the same linker and state; only the last one left can end the
        // level.
        Link linker = null; CheckAnimation a = null, b = null, c = null; GameObject shown = null;
        Host.Play(() =>
        {
            linker = Make<Link>();
            linker.animator = linker.gameObject.AddComponent<Animator>();
            a = Check(linker, "Won", linker.animator);
            b = Check(linker, "Won", linker.animator);
            c = Check(linker, "Won", linker.animator);
            shown = Victory(null);
        });
        Host.Frame();
        // Winning removes a's link from the linker, so looking up its id throws; the second Win
        // must not fail either.
        a.Win(); a.Win();
        Assert.Throws<KeyNotFoundException>(() => linker.IsInWinState(a.animatorsToCheck[0].id));
        // Destroying c drops its link after a frame too, leaving b as the only global check, and
        // victory is still not shown.
        Object.Destroy(c.gameObject);
        Host.Frame();
        Assert.Throws<KeyNotFoundException>(() => linker.IsInWinState(c.animatorsToCheck[0].id));
        Assert.False(shown.activeSelf);
        // SuperWin forces the animator into Won and, as the last global check, shows victory.
        b.SuperWin();
        Assert.Equal(H("Won"), linker.animator.GetCurrentAnimatorStateInfo(0).shortNameHash);
        Assert.True(shown.activeSelf);
    }

    [Fact]
    public void AnimationTrigger_SetsTheTrigger_AWrongIndexLogsAnError()
    {
        AnimationTrigger t = null;
        Host.Play(() =>
        {
            t = Make<AnimationTrigger>();
            t.list.Add(new AnimationTrigger.ObjTrigger { obj = t.gameObject.AddComponent<Animator>(), trigger = "go" });
        });
        // Index 0 sets the trigger; 1 and -1 are both out of range and each logs an error
        // beginning "Error: Index".
        t.SendTrigger(0); t.SendTrigger(1); t.SendTrigger(-1);
        Assert.True(t.list[0].obj.GetBool("go"));
        Assert.Equal(2, Host.Logs.Count(l => l.StartsWith("Error: Index")));
    }

    [Fact]
    public void AutoDestroy_PooledGoesBackToItsSpawner_OtherwiseDestroyed()
    {
        var prefab = Host.Prefab("A", go => go.AddComponent<AutoDestroy>());
        Spawner s = null; AutoDestroy lone = null;
        Host.Play(() =>
        {
            s = Make<Spawner>(); s.toSpawn = prefab; s.root = s.gameObject;
            lone = Make<AutoDestroy>();
        });
        s.SpawnObject();
        var a = s.transform.GetChild(0).gameObject;
        // The spawned object goes back to its spawner deactivated, while the lone one with no
        // spawner is destroyed.
        a.GetComponent<AutoDestroy>().DestroyObject();
        lone.DestroyObject();
        Host.Frame();
        Assert.False(a.activeSelf);
        // Compared with ==, as Unity's equality reports destroyed objects as null.
        Assert.True(lone == null);
        // The second spawn reuses the pooled object, so the spawner still has one child, now
        // active.
        s.SpawnObject();
        Assert.True(a.activeSelf && s.transform.childCount == 1);
    }

    [Fact]
    public void EscapeKey_PressedThenReloadWithin3s_BackHandlerOff()
    {
        int builds = 0; Animator an = null;
        Host.Play(() =>
        {
            // Counts how often the scene is built, so reloads can be counted.
            builds++;
            var k = Make<EscapeKey>();
            an = k.animator = k.gameObject.AddComponent<Animator>();
            k.loadScene = k.gameObject.AddComponent<LoadScene>();
        });
        Host.Frame();
        // The first back press only sets Pressed on the animator.
        Host.Press(KeyCode.Escape); Host.Frame();
        Assert.True(an.GetBool("Pressed"));
        // After 3.5 s the window has passed, so Cancel counts as a fresh first press and does not
        // reload.
        Host.Run(3.5f);
        Host.PressButton("Cancel"); Host.Frames(2);
        Assert.Equal(1, builds);
        // Escape within the window of that Cancel press reloads the scene, while Exit stays
        // inactive and no quit is requested.
        Host.Press(KeyCode.Escape); Host.Frames(2);
        Assert.Equal(2, builds);
        Assert.False(MibeMex.Tools.Exit.Instance.gameObject.activeSelf || Host.QuitRequested);
    }

    [Fact]
    public void FxEmitters_ShareTheirTypesPooledSystem_AtItsRatePlaceAndSpeed()
    {
        var data = ScriptableObject.CreateInstance<FxPoolData>();
        var fx = Host.Prefab(null, go =>
        {
            var p = go.AddComponent<ParticleSystem>(); var e = p.emission; var shape = p.shape;
            // Rate 2 over time and an edge shape, so particles spread along a line through each
            // emitter.
            e.rateOverTime = 2; shape.shapeType = ParticleSystemShapeType.SingleSidedEdge;
        });
        data.fxPool = new[] { new FxPoolData.FxLinker { type = FxType.shiny, fx = fx } };
        Host.Asset("FX/FxSetup", data);
        Host.Play(() =>
        {
            var far = Make<FxEmitter>(); far.fx = FxType.shiny; far.transform.position = new Vector3(0, 10, 0);
            var near = Make<FxEmitter>(); near.fx = FxType.shiny; near.transform.position = new Vector3(4, 0, 0); near.angularCoef = 90;
            // fire_flame has no entry in the pool data, so this emitter adds nothing.
            Make<FxEmitter>().fx = FxType.fire_flame;
        });
        Host.Run(0.9f);
        var emitted = Object.FindObjectOfType<ParticleSystem>().emitted;
        // Both shiny emitters feed the one pooled system, giving four particles in 0.9 s.
        Assert.Equal(4, emitted.Count);
        // Spread along the tangent, sent inward turned by angularCoef alone.
        Assert.Equal(10, emitted[2].position.y, 3); Assert.InRange(emitted[2].position.x, -1, 1);
        // far sits at (0, 10), so inward is straight down at speed 5.
        Near(new Vector3(0, -5, 0), emitted[2].velocity);
        Assert.Equal(4, emitted[3].position.x, 3); Assert.InRange(emitted[3].position.y, -1, 1);
        // near sits at (4, 0); inward is (-1, 0), and turning it 90 degrees gives (0, -1), so it
        // also moves down at speed 5.
        Near(new Vector3(0, -5, 0), emitted[3].velocity);
    }

    [Fact]
    public void GlobalSoundEmmiter_PlaysAtAPlaceOrUnderAParent_SourceComesBackAtTheEnd()
    {
        var clip = Pool();
        GameObject parent = null;
        Host.Play(() => { parent = new GameObject("p"); parent.transform.position = new Vector3(5, 0, 0); });
        var a = GlobalSoundEmmiter.PlaySound(clip, new Vector3(1, 2, 0));
        var b = GlobalSoundEmmiter.PlaySound(clip, new Vector3(1, 0, 0), parent: parent.transform);
        // Half pitch makes the 0.5 s clip last 1 s, so this source outlives a and b.
        var slow = GlobalSoundEmmiter.PlaySound(clip, pitch: .5f);
        Assert.Equal(new Vector3(1, 2, 0), a.transform.position);
        // The (1, 0, 0) offset is local to the parent at (5, 0, 0), placing b at (6, 0, 0).
        Assert.Equal(new Vector3(6, 0, 0), b.transform.position);
        Assert.Same(parent.transform, b.transform.parent);
        Assert.True(a.played.Contains(clip) && b.played.Contains(clip));
        Host.Run(0.4f);
        Assert.True(b.gameObject.activeSelf);
        Host.Run(0.2f);
        Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
        Assert.True(slow.gameObject.activeSelf);
        // Returned sources sit under the same pool parent, and the next request reuses a.
        Assert.Same(a.transform.parent, b.transform.parent);
        Assert.Same(a, GlobalSoundEmmiter.PlaySound(clip));
        Host.Run(0.5f);
        Assert.False(slow.gameObject.activeSelf);
        // A loop with no release condition comes back once it is stopped.
        var loop = GlobalSoundEmmiter.PlaySound(clip, loop: true);
        Host.Run(1);
        Assert.True(loop.gameObject.activeSelf);
        loop.Stop();
        Host.Frame();
        Assert.False(loop.gameObject.activeSelf);
    }

    [Fact]
    public void Spawner_AtFakeRootFacingOut_SortingRises_LimitPlaysASound_ListGivesARandomOne()
    {
        var beep = Pool();
        var toSpawn = Host.Prefab("A", go => Make<SpriteRenderer>("s", go.transform).sortingOrder = 1);
        var other = Host.Prefab("B", go => { });
        Spawner s = null; SpawnerList l = null; GameObject root = null;
        Host.Play(() =>
        {
            root = new GameObject("root");
            var fake = new GameObject("fake");
            fake.transform.position = new Vector3(-5, 0, 0);
            s = Make<Spawner>();
            // limit 2 with limitSpawnQuantity: only two objects are kept and extra spawns play the
            // beep.
            s.toSpawn = toSpawn; s.root = root; s.fakeRoot = fake; s.limit = 2; s.limitSpawnQuantity = true;
            s.soundAboveLimit = beep; s.increaseSpriteSortingOrder = 2;
            l = Make<SpawnerList>();
            l.toSpawn = toSpawn; l.root = l.gameObject; l.toSpawnRandom = new[] { other }; l.timeBetweenRandomSpawn = 1;
        });
        s.SpawnObject(); s.SpawnObject();
        // No beep while within the limit.
        Assert.Null(Object.FindObjectOfType<AudioSource>());
        s.SpawnObject(); s.SpawnObject();
        Assert.Equal(2, root.transform.childCount);
        var first = root.transform.GetChild(0);
        // Spawns are placed at the fake root's position and turned 90 degrees around z.
        Assert.Equal(new Vector3(-5, 0, 0), first.position);
        Assert.Equal(90f, first.eulerAngles.z, 3);
        // The prefab's sorting order of 1 rises by 2 per spawn, giving 3 then 5.
        Assert.Equal(new[] { 3, 5 }, root.GetComponentsInChildren<SpriteRenderer>().Select(r => r.sortingOrder));
        // Each of the two spawns over the limit plays the beep on its own pool source.
        Assert.Equal(2, Object.FindObjectsOfType(typeof(AudioSource)).Count(a => ((AudioSource)a).played.Contains(beep)));
        l.SpawnObject(); l.SpawnObject(); l.SpawnObject();
        // With a single random option, the test can name each spawn: the plain prefab, then the
        // random one, then the plain prefab again.
        Assert.Equal("A(Clone) B(Clone) A(Clone)", string.Join(" ", l.transform.Cast<Transform>().Select(t => t.name)));
    }
}
