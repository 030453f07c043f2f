/*
 * Checks the world-level Kumo components: the load signal from WorldPlacement, line merging and
 * following, camera follow, shake and sky colour, parallax backgrounds, the eye that watches the
 * cloud, character selection, vehicles and the hen. Sky builds a shared scene into fields kept on
 * the test instance: a cloud 5 units above the centre, a camera 10 units up following it, one
 * background tagged "bg" and an eye under a head at (0, 2). L builds straight lines with one node
 * per whole x, which the merge, follower, vehicle and hen tests walk.
 */
using System.Collections.Generic;
using MibeMex.Kumo;
using MibeMex.Utils;
using UnityEngine;
using Xunit;
using static MibeMex.Kumo.CharacterPlacement;

public class KumoWorldTests : World
{
    [Fact]
    public void DelayStart_WaitsForTheWorldThenEnables()
    {
        Animator animator = null; GameObject shown = null;
        Host.Play(() =>
        {
            Make<WorldPlacement>();
            var delay = Make<DelayStart>();
            animator = delay.gameObject.AddComponent<Animator>();
            shown = new GameObject("shown");
            shown.SetActive(false);
            delay.animator = animator;
            delay.toEnable = new[] { shown };
            delay.timeBeforeEnable = 0.5f;
        });
        // After the first frame the world is not yet loaded and the animator is held off;
        // isAllLoaded turns true on the second frame.
        Host.Frame();
        Assert.False(animator.enabled);
        Assert.False(WorldPlacement.isAllLoaded);
        Host.Frame();
        Assert.True(WorldPlacement.isAllLoaded);
        // The 0.5 s wait counts from loading: still off after 0.4 s, on after 0.6 s.
        Host.Run(0.4f);
        Assert.False(animator.enabled);
        Assert.False(shown.activeSelf);
        Host.Run(0.2f);
        Assert.True(animator.enabled);
        Assert.True(shown.activeSelf);
    }

    /// <summary>A straight line along x with a sampled point at each whole x from..to.</summary>
    static Line L(string name, int from, int to)
    {
        var l = Make<Line>(name);
        l.nodes = new List<Line.Node>();
        // Nodes from..to inclusive, so from 0 to 2 gives three nodes.
        for (int x = from; x <= to; x++)
            l.nodes.Add(new Line.Node { mode = Line.EMode.TagentFull, position = new Vector3(x, 0) });
        return l;
    }

    /// <summary>
    /// Shared by the tests that call Sky; each call rebuilds the scene and reassigns them.
    /// </summary>
    CameraPosition cam; Kumo_Input kumo; EyeLookingKumo eye; MeshRenderer mesh;

    /// <summary>The world: the cloud above the centre, the camera following it, a tagged background, an eye.</summary>
    void Sky() => Host.Play(() =>
    {
        Make<WorldPlacement>();
        kumo = Make<Kumo_Input>();
        kumo.transform.position = new Vector3(0, 5);
        cam = Make<Camera>().gameObject.AddComponent<CameraPosition>();
        cam.transform.position = new Vector3(0, 10, -10);
        // The camera does not move until the cloud is 10 degrees ahead and never lets it get more
        // than 30 degrees ahead.
        cam.kumo = kumo; cam.angleStartMoving = 10; cam.angleMax = 30; cam.shake = new CameraPosition.ShakeData();
        cam.tagBybackground = new[] { "bg" }; cam.backgroundsSpeedByLayers = new[] { .5f };
        cam.backgroundColorByLayerInStrike = new[] { new Gradient { colorKeys = new[] { new GradientColorKey(Color.magenta, 0), new GradientColorKey(Color.green, 1) } } };
        cam.cameraBackgroundColorInStrike = new Gradient();
        mesh = Make<MeshRenderer>("mesh", new GameObject { tag = "bg" }.transform);
        var head = new GameObject("head");
        head.transform.position = new Vector3(0, 2);
        eye = Make<EyeLookingKumo>("eye", head.transform);
        eye.transform.localPosition = Vector3.zero;
        // The pupil may move at most 0.5 from the head.
        eye.radiusMax = .5f;
    });

    [Fact]
    public void WorldPlacement_MergesGlobalLinesWhoseEndsMeetOnceLoaded()
    {
        Line a = null, b = null;
        Host.Play(() => { Make<WorldPlacement>(); a = L("a", 0, 2); b = L("b", 2, 4); });
        Host.Frame();
        // Lines merge only once the world is loaded, on the second frame: 3 nodes, then 3 + 3 − 1
        // = 5, as the shared end at x 2 is counted once.
        Assert.Equal(3, a.segementCount);
        Host.Frame();
        Assert.Equal(5, a.segementCount);
        Assert.Equal(4, a.GetWorldPosition(1, 3).x);
        // b now points at a, and a follower given b is moved onto a and snapped to x 3.
        Assert.Same(a, b.realRef);
        var f = Make<LineFollower>();
        f.line = b;
        f.transform.position = new Vector3(3, 1);
        f.Attached();
        Assert.Same(a, f.line);
        Assert.Equal(3, f.transform.position.x);
        // Loading a scene resets the load flag.
        Host.LoadScene("Main");
        Assert.False(WorldPlacement.isAllLoaded);
    }

    [Fact]
    public void GarbeRix_PerQuaterUpdatesOnlyInTheCamerasEighth_NoneNever()
    {
        Sky();
        Host.Frames(4);
        // With kumo cleared the camera stops following and keeps the 300 degree angle set below.
        cam.kumo = null;
        cam.transform.eulerAngles = new Vector3(0, 0, 300);
        bool Moves(float z, GarbeRix.UpdateMode mode)
        {
            Set(eye, "_updateMode", mode);
            eye.transform.eulerAngles = new Vector3(0, 0, z);
            eye.transform.localPosition = Vector3.zero;
            Host.Frame();
            return eye.transform.localPosition.y != 0;
        }
        // PerQuater moves the eye only when its angle lies in the camera's eighth: 300 and 320 do,
        // 270 and 0 do not.
        Assert.True(Moves(300, GarbeRix.UpdateMode.PerQuater));
        Assert.True(Moves(320, GarbeRix.UpdateMode.PerQuater));
        Assert.False(Moves(270, GarbeRix.UpdateMode.PerQuater));
        Assert.False(Moves(0, GarbeRix.UpdateMode.PerQuater));
        // None never updates, even inside the camera's eighth.
        Assert.False(Moves(300, GarbeRix.UpdateMode.None));
    }

    [Fact]
    public void CharacterPlacement_HidesTheCharacterNotSelectedAndShowsItsStandIns()
    {
        CharacterPlacement Ch(ECharacter name)
        {
            var c = Make<CharacterPlacement>();
            c.characterName = name;
            c.toEnableIfCharacterNotSelected = new[] { new GameObject() };
            c.toEnableIfCharacterNotSelected[0].SetActive(false);
            c.toDisableIfCharacterNotSelected = new[] { new GameObject() };
            return c;
        }
        CharacterPlacement lapin = null, cochon = null;
        Host.Play(() =>
        {
            // The selected character is set privately on WorldPlacement before the placements
            // start.
            Set(Make<WorldPlacement>(), "selectedCharacter", ECharacter.Lapin);
            lapin = Ch(ECharacter.Lapin); cochon = Ch(ECharacter.Cochon);
        });
        Host.Frame();
        Assert.True(lapin.gameObject.activeSelf);
        Assert.False(lapin.toEnableIfCharacterNotSelected[0].activeSelf);
        Assert.True(lapin.toDisableIfCharacterNotSelected[0].activeSelf);
        Assert.False(cochon.gameObject.activeSelf);
        Assert.True(cochon.toEnableIfCharacterNotSelected[0].activeSelf);
        Assert.False(cochon.toDisableIfCharacterNotSelected[0].activeSelf);
    }

    [Fact]
    public void CameraPosition_FollowsTheCloudWithinItsAngles_ShakesAndColoursTheSky()
    {
        Sky();
        Host.Frames(2);
        Host.SetAxis("Horizontal", -1);
        Host.Frames(9);
        // Nine frames in, the cloud has not reached the 10 degree start angle, so the camera has
        // not turned.
        Assert.Equal(0, Mathf.DeltaAngle(0, cam.transform.eulerAngles.z), 3);
        Assert.Equal(0, CameraPosition.quater);
        // Past 0/360 on the way.
        for (int i = 0; i < 480; i++)
        {
            Host.Frame();
            // Throughout, the cloud stays between 0 and 30 degrees ahead of the camera, including
            // when the angle wraps past 0/360.
            Assert.InRange(Mathf.DeltaAngle(cam.transform.eulerAngles.z, kumo.transform.eulerAngles.z), 0, 30.01f);
        }
        Assert.Equal(99, cam.transform.eulerAngles.z, 1);
        Assert.Equal(6, CameraPosition.quater);
        // The cloud keeps its 5 unit distance from the centre while orbiting.
        Assert.Equal(5, kumo.transform.position.magnitude, 3);

        float Off()
        {
            float a = (cam.transform.eulerAngles.z + 90) * Mathf.Deg2Rad;
            // Distance from where the camera should sit: 10 units out along its angle plus 90
            // degrees, which is (0, 10) at angle 0.
            return ((Vector2)cam.transform.position - new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 10).magnitude;
        }
        Host.SetAxis("Horizontal", 0);
        CameraPosition.LaunchShake();
        float most = 0;
        for (int i = 0; i < 30; i++) { Host.Frame(); most = Mathf.Max(most, Off()); }
        Assert.True(most > .2f);
        Host.Run(1);
        // The shake pushes the camera more than 0.2 off its circle, then it settles back within 1
        // s without leaving z −10.
        Assert.Equal(0, Off(), 3);
        Assert.Equal(-10, cam.transform.position.z);

        CameraPosition.UpdateStrikeSkyColor(1);
        Assert.Equal(Color.green, mesh.materials[0].color);
        // The camera's gradient has no keys set, and a default Gradient evaluates to white.
        Assert.Equal(Color.white, cam.GetComponent<Camera>().backgroundColor);
    }

    [Fact]
    public void AddParallaxBackground_AddsAtOnceOrAfterTimeBeforeAdd()
    {
        Sky();
        Host.Frames(2);
        GameObject Bg(bool delay) => Object.Instantiate(Host.Prefab(null, g =>
        {
            g.tag = "bg";
            g.transform.eulerAngles = new Vector3(0, 0, 20);
            var add = g.AddComponent<AddParallaxBackground>();
            add.delayParalaxe = delay;
            add.timeBeforeAdd = .5f;
        }), null);
        GameObject now = Bg(false), later = Bg(true);
        Host.Run(.45f);
        // Added at once, the 20 degree tilt reads 10 by 0.45 s; the delayed one keeps 20 until its
        // 0.5 s wait is over.
        Assert.Equal(10, now.transform.eulerAngles.z, 3);
        Assert.Equal(20, later.transform.eulerAngles.z, 3);
        Host.Run(.1f);
        Assert.Equal(10, later.transform.eulerAngles.z, 3);
    }

    [Fact]
    public void EyeLookingKumo_PupilTurnsTowardTheCloudWithinRadiusMax()
    {
        Sky();
        Host.Frames(4);
        // The cloud at (0, 5) is straight above the head at (0, 2), so the eye sits radiusMax 0.5
        // up, at y 2.5.
        Assert.Equal(2.5f, eye.transform.position.y, 3);
        // The cloud is now about 0.32 from the head, within 0.5, so the eye lands on it exactly.
        kumo.transform.position = new Vector3(-.3f, 2.1f);
        Host.Frame();
        Assert.Equal(-.3f, eye.transform.position.x, 3);
        Assert.Equal(2.1f, eye.transform.position.y, 3);
    }

    [Fact]
    public void LineFollower_StandsAtTheMiddleAfterHalfTheLengthAndStopsAtTheEnd()
    {
        LineFollower f = null;
        Host.Play(() =>
        {
            f = Make<LineFollower>();
            f.line = L("l", 0, 4);
            f.enabled = false;
            f.transform.position = new Vector3(.2f, 1);
        });
        int ends = 0;
        f.endOfLine += () => ends++;
        // Attaching from (0.2, 1) snaps the follower onto the line; Move(2) on the 4-long line
        // lands at its middle.
        f.Attached();
        f.Move(2);
        Assert.Equal(new Vector3(2, 0), f.transform.position);
        // Moving past the end stops at x 4.
        f.Move(5);
        Assert.Equal(4, f.transform.position.x);
        f.speed = 1;
        f.enabled = true;
        Host.Run(1);
        // Going on at the end fires endOfLine once and flips speed to −1, so the follower ends
        // back at x 3 after 1 s.
        Assert.Equal(1, ends);
        Assert.Equal(-1, f.speed);
        Assert.Equal(3, f.transform.position.x, 1);
    }

    [Fact]
    public void Vehicle_DrivesWithItsWheelsApartAndTurnsRoundAtTheEnd()
    {
        Vehicle car = null;
        Host.Play(() =>
        {
            Make<WorldPlacement>();
            var road = L("road", 0, 10);
            // Flat up to x 5, then rising with slope 0.5 to y 2.5 at x 10.
            foreach (var n in road.nodes) n.position.y = Mathf.Max(0, n.position.x - 5) / 2;
            car = Make<Vehicle>();
            car.transform.position = new Vector3(3, 0);
            LineFollower Wheel(float x)
            {
                var w = Make<LineFollower>("wheel", car.transform);
                w.transform.localPosition = new Vector3(x, 0);
                w.line = road;
                return w;
            }
            car.wheelFront = Wheel(1); car.wheelBack = Wheel(-1);
            car.car_Renderer = new GameObject("body");
            car.wheelRadius = .5f; car.speed = 2;
        });
        Host.Frames(4);
        float most = 0;
        for (int i = 0; i < 240; i++)
        {
            Host.Frame();
            Vector3 front = car.wheelFront.transform.position, back = car.wheelBack.transform.position;
            // The wheels stay about 2 apart on the flat and along the slope.
            Assert.InRange((front - back).magnitude, 1.9f, 2.001f);
            // The body is placed so the front wheel is one unit ahead along its rotation.
            Assert.Equal(0, (car.transform.position + car.transform.rotation * new Vector3(1, 0) - front).magnitude, 3);
            most = Mathf.Max(most, front.x);
        }
        // The front wheel reaches the end at x 10, the body is mirrored and the car drives back
        // below x 9.
        Assert.Equal(10, most, 3);
        Assert.Equal(-1, car.car_Renderer.transform.localScale.x);
        Assert.True(car.wheelFront.transform.position.x < 9);

        Host.Play(() => { Make<WorldPlacement>(); car = Make<Vehicle>(); car.wheelFront = Make<LineFollower>("w", car.transform); });
        Host.Frames(3);
        Assert.False(car.enabled);
        // A vehicle missing its back wheel disables itself and logs one error.
        Assert.Equal(new[] { "Error: Vehicle: wheel not set" }, Host.Logs);
    }

    [Fact]
    public void Hen_TakesTheLineNamedLineNameAndWalksIt()
    {
        Hen hen = null;
        Host.Play(() =>
        {
            L("other", 0, 4);
            L("path", 10, 14);
            hen = Make<Hen>();
            hen.lineName = "path";
            // The hen starts near "other" but follows "path", the line matching lineName.
            hen.transform.position = new Vector3(1, 1);
            hen.gameObject.AddComponent<LineFollower>().speed = 1;
        });
        Host.Run(1);
        Assert.Equal(11, hen.transform.position.x, 1);
        Assert.Equal(0, hen.transform.position.y);
        // The sprite faces the way the follower moves.
        Assert.Equal(Mathf.Sign(hen.GetComponent<LineFollower>().speed), Mathf.Sign(hen.transform.localScale.x));
    }
}
