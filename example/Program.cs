// The start: does the Unity player's part for one small game scene, built in code as the editor's scene
// file would hold it, and runs a few seconds of frames through the engine stand-in's Host.
using System;
using System.Collections.Generic;
using MibeMex.Kumo;
using MibeMex.Utils;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Free mode with both tangents set to the node's own position, so neither tangent is offset
    /// from the node.
    /// </summary>
    static Line.Node Node(float x, float y)
    {
        var p = new Vector3(x, y, 0);
        return new Line.Node { mode = Line.EMode.Free, position = p, tangentLeft = p, tangentRight = p };
    }

    /// <summary>
    /// The parent is set before the world position, so x and y stay world coordinates under any
    /// parent; callers pass a child's world spot, such as the car body at (2, 10.5) under the car
    /// at (2, 10).
    /// </summary>
    static T Add<T>(string name, Transform parent, float x, float y) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = new Vector3(x, y, 0);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Two colour keys, from at time 0 and to at time 1; no alpha keys are set.
    /// </summary>
    static Gradient Gradient(Color from, Color to)
    {
        return new Gradient { colorKeys = new[] { new GradientColorKey(from, 0), new GradientColorKey(to, 1) } };
    }

    static void Main()
    {
        // The engine assets that the scripts load from their Resources folders.
        Host.Prefab("Global/AudioPool", go => go.AddComponent<AudioSource>());
        Host.Asset("FX/Mouth Pop", new AudioClip { name = "Mouth Pop", length = 0.1f });
        var fxSetup = ScriptableObject.CreateInstance<FxPoolData>();
        // One linker, for drip_water, pointing at an unnamed prefab that holds a ParticleSystem;
        // the chimney's FxEmitter asks for that type, and the end of Main counts that
        // ParticleSystem's emissions.
        fxSetup.fxPool = new[] { new FxPoolData.FxLinker { type = FxType.drip_water, fx = Host.Prefab(null, go => go.AddComponent<ParticleSystem>()) } };
        Host.Asset("FX/FxSetup", fxSetup);

        // Declared outside the scene lambda so that the lambda can fill them and the frame loops
        // below can read them afterwards.
        Kumo_Input cloud = null; CameraPosition cam = null; Hen hen = null; Vehicle car = null;
        AnimatorLinker house = null; GameObject roof = null, rainbow = null, den = null, renard = null, farHills = null;
        Host.Play(() =>
        {
            // WorldPlacement's selectedCharacter is private and never set here, so AddCharacter
            // compares each character with that field's default value.
            Add<WorldPlacement>("World", null, 0, 0);
            Add<CharacterPlacement>("Pango", null, -2, 9);
            var absent = Add<CharacterPlacement>("Renard", null, 2, 9);
            absent.characterName = CharacterPlacement.ECharacter.Renard;
            renard = absent.gameObject;
            den = new GameObject("Empty den");
            den.SetActive(false);
            // den starts inactive; the printout after the first frame shows whether it was turned
            // on for Renard.
            absent.toEnableIfCharacterNotSelected = new[] { den };

            var road = Add<Line>("Road", null, 0, 0);
            road.nodes = new List<Line.Node> { Node(-8, 10), Node(8, 10) };
            var henFollower = Add<LineFollower>("Hen", null, -4, 10);
            henFollower.speed = 1;
            hen = henFollower.gameObject.AddComponent<Hen>();
            hen.lineName = "Road";
            car = Add<Vehicle>("Car", null, 2, 10);
            car.car_Renderer = Add<SpriteRenderer>("Body", car.transform, 2, 10.5f).gameObject;
            car.wheelFront = Add<LineFollower>("Front wheel", car.transform, 2.6f, 10);
            car.wheelBack = Add<LineFollower>("Back wheel", car.transform, 1.4f, 10);
            // Both wheels follow the same road, whose two nodes run from x = -8 to x = 8 at y =
            // 10.
            car.wheelFront.line = car.wheelBack.line = road;
            car.wheelRadius = 0.3f;
            car.speed = 2;

            cloud = Add<Kumo_Input>("Cloud", null, 0, 12);
            cloud.radiusCameraCenter = 8;
            cam = Add<CameraPosition>("Camera", null, 0, 8);
            cam.gameObject.AddComponent<Camera>();
            cam.transform.position = new Vector3(0, 8, -10);
            cam.kumo = cloud;
            cam.angleStartMoving = 10;
            cam.angleMax = 30;
            // Each per-layer array has one entry, for the single tag "Background" that Hills and
            // Far hills carry.
            cam.tagBybackground = new[] { "Background" };
            cam.backgroundsSpeedByLayers = new[] { 0.5f };
            cam.backgroundColorByLayerInStrike = new[] { Gradient(Color.white, new Color(0.4f, 0.4f, 0.6f)) };
            cam.cameraBackgroundColorInStrike = Gradient(Color.white, new Color(0.2f, 0.2f, 0.3f));
            var hills = Add<MeshRenderer>("Hills", null, 0, 0);
            hills.tag = "Background";
            var face = new GameObject("Face");
            face.transform.position = new Vector3(3, 9, 0);
            Add<EyeLookingKumo>("Eye", face.transform, 3, 9).radiusMax = 0.3f;

            house = Add<AnimatorLinker>("House", null, -3, 9);
            house.animator = house.gameObject.AddComponent<Animator>();
            house.animator.Play("Dry");
            house.parametersUseCases = new[] { false, true, false, false, false, false };
            var dry = new AnimatorLinker.MyAnimatorState(Animator.StringToHash("Dry"));
            // The condition pairs water, the number 3 and the Wet hash; the rain loop below sends
            // exactly three water particles to the roof.
            dry.conditions.Add(new AnimatorLinker.ConditionData(AnimatorLinker.ELookingFor.water, 3, Animator.StringToHash("Wet")));
            house.myAnimator = new List<AnimatorLinker.MyAnimatorState> { dry, new AnimatorLinker.MyAnimatorState(Animator.StringToHash("Wet")) };
            var bounce = new TouchCovfefe.Data { movement = TouchCovfefe.EMovement.scale, valueMax = new Vector2(1.2f, 1.2f), time = 0.5f, movementQt = 2 };
            house.covfefe = new[] { new AnimatorLinker.AnimationChange { target = house.gameObject, datas = new[] { bounce } } };
            house.onReceiveWater = new AnimatorLinker.AnimationChange { target = house.gameObject, datas = new[] { bounce } };
            roof = Add<Collider2D>("Roof", house.transform, -3, 9.5f).gameObject;
            Add<FxEmitter>("Chimney drip", house.transform, -3, 10).fx = FxType.drip_water;
            var check = Add<CheckAnimation>("House check", null, 0, 0);
            check.usedByGlobalWin = true;
            check.animatorsToCheck = new[] { new CheckAnimation.AnimatorLink { linker = house, validAnimation = new[] { "Wet" } } };
            rainbow = new GameObject("Rainbow");
            rainbow.SetActive(false);
            Add<Victory>("Victory", null, 0, 0).toEnable = new[] { rainbow };
            // A layer hidden at load: once shown, it joins the parallax a second later.
            farHills = new GameObject("Far hills") { tag = "Background" };
            farHills.SetActive(false);
            var parallax = farHills.AddComponent<AddParallaxBackground>();
            parallax.delayParalaxe = true;
            parallax.timeBeforeAdd = 1;
        });

        // Full right push: Kumo_Input turns the cloud clockwise at Lerp(20, 60, 1) = 60° a second.
        // Starting from 90° at (0, 12), its angle falls to 30° after one second, and its z
        // rotation, angle - 90, then reads 300.
        Host.SetAxis("Horizontal", 1);
        // 240 frames with a printout every 30th, at frames 0, 30, ... 210, eight in all.
        for (int frame = 0; frame < 240; frame++)
        {
            Host.Frame();
            if (frame == 0)
                Console.WriteLine("Selected character only: Renard shown {0}, its empty den shown {1}", renard.activeSelf, den.activeSelf);
            if (frame == 30) farHills.SetActive(true);
            if (frame % 30 == 0) Print(cloud, cam, hen, car, house);
        }
        // With the axis back at 0, Kumo_Input skips its turning step, so the cloud holds its angle
        // during the rain.
        Host.SetAxis("Horizontal", 0);

        Console.WriteLine("Rain on the house");
        // The tag "water" is neither "lightning" nor "wind", so a RemoteParticleCollider that
        // receives this object passes it to toNotifyParticle.
        var rain = new GameObject("Rain") { tag = "water" };
        for (int drop = 0; drop < 3; drop++)
        {
            // Delivered by message name as a particle hit on the roof's collider, with ten frames
            // between drops.
            roof.SendMessage("OnParticleCollision", rain);
            Host.Frames(10);
            Print(cloud, cam, hen, car, house);
        }

        Console.WriteLine("The house turns to its valid state");
        // Wet is played directly; the two frames that follow give the check and Victory time to
        // run before rainbow is read.
        house.animator.Play("Wet");
        Host.Frames(2);
        Print(cloud, cam, hen, car, house);
        if (rainbow.activeSelf)
            Console.WriteLine("Victory");
        int sounds = 0;
        // Assumes every child of the sound emitter has an AudioSource, as the Global/AudioPool
        // prefab gives its objects; their played counts are summed.
        foreach (Transform source in GameObject.FindObjectOfType<GlobalSoundEmmiter>().transform)
            sounds += source.GetComponent<AudioSource>().played.Count;
        Console.WriteLine("Particles emitted by the drip: {0}; sounds played from the pool: {1}",
            GameObject.FindObjectOfType<ParticleSystem>().emitted.Count, sounds);
        // Only lines that start with "Exception" or "Error" are shown; Debug.LogError adds the
        // "Error: " prefix.
        foreach (var log in Host.Logs)
            if (log.StartsWith("Exception") || log.StartsWith("Error")) Console.WriteLine(log);
    }

    static void Print(Kumo_Input cloud, CameraPosition cam, Hen hen, Vehicle car, AnimatorLinker house)
    {
        // Only the Wet hash is named, so any other state on layer 0 prints as Dry.
        int state = house.animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        Console.WriteLine("t={0:F2}s cloud {1,6:F1}° camera {2,6:F1}° hen {3} car {4} house water {5} state {6}",
            Time.time, cloud.transform.eulerAngles.z, cam.transform.eulerAngles.z, hen.transform.position,
            car.transform.position, house.animator.GetInteger("water"), state == Animator.StringToHash("Wet") ? "Wet" : "Dry");
    }
}
