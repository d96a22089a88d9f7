// Plays the engine's part for the scripts: builds, as scene build index 0, the objects, components
// and inspector values a designer would have set in the editor. Art is blank placeholders: meshes
// carrying only bounds, plain materials and silent clips. There is no gravity, so the car, the
// enemies and every kill zone share one height band above the ground.
using System;
using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Build runs inside Engine's scene load, so components added here are not woken one by one; once
/// it returns, the engine wakes every active root. Add and Set stand in for the inspector by
/// writing each named field through reflection, so a misspelt name or a wrong value type only fails
/// when Build runs. Templates for Instantiate (weapons, enemies, obstacles, boxes, broken pieces
/// and the tile) are made under the Prefabs root, which is switched off first, so they stay asleep.
/// The static fields keep the UI elements that Program reads to print the screen.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Copied into GameManager's SkipIntro field by the Set call near the end of Build, so changes
    /// take effect only on the next build.
    /// </summary>
    public static bool SkipIntro;

    // What the screen shows, found again on every build.
    public static TMP_Text SpeedText, ScoreText, ComboText, KillText, FuelText, OverScore, OverKills;
    public static Image SpeedBar;
    public static List<Image> Charges;

    public static void Build()
    {
        var game = Make("GameManager");
        var gameManager = game.AddComponent<GameManager>();

        var prefabs = Make("Prefabs");
        // Because this root is inactive, the engine never wakes its children. A copy made by
        // Instantiate keeps the child's own activeSelf and has no parent, so it comes out active.
        prefabs.SetActive(false);
        Transform p = prefabs.transform;

        var audio = Make("AudioManager");
        // Theme is the only looping sound, 120 s long. Each randomiser is a child of the
        // AudioManager object with three short clips.
        Add<AudioManager>(audio,
            "sounds", new[] { Sound("Ignition", 3f, false), Sound("Theme", 120f, true), Sound("Woosh", 1f, false) },
            "popRandomiser", Randomiser(audio, "Pop"), "slapRandomiser", Randomiser(audio, "Slap"), "woodRandomiser", Randomiser(audio, "WoodBreak"));

        // The car, with its kill zone, wheels, trails and attach points.
        var car = Make("Car", null, 0, 0.6f, -20);
        car.tag = "Player";
        car.AddComponent<Rigidbody>();
        // A solid 2 x 1 x 4 box centred on the car, so the body spans z -2 to 2 locally.
        Box(car, new Vector3(2, 1, 4), 0, false);
        // Both virtual cameras start at priority 10, so neither outranks the other until a script
        // changes one.
        var mainCam = Add<CinemachineVirtualCamera>(Make("MainCamera"), "Priority", 10);
        var introCam = Add<CinemachineVirtualCamera>(Make("IntroCamera"), "Priority", 10);
        var volume = Make("GlobalVolume");
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        profile.Add<ChromaticAberration>().intensity.Override(0.1f);
        Add<Volume>(volume, "profile", profile);
        // boostCharges 1 of boostChargesMax 3 matches the three charge images built below, of
        // which only the first starts enabled.
        var carController = Add<CarController>(car, "accelerationFactor", 50f, "turnFactor", 3f, "boostCharges", 1, "boostChargesMax", 3,
            "VirtualCamera", mainCam, "postProcessingControl", volume.AddComponent<PostProcessingControl>());
        var input = car.AddComponent<PlayerInput>();
        Add<CarSFXHandler>(car, "carEngineSource", Source(car, "Engine", true), "tireScreechSource", Source(car, "Screech", true),
            "carHitSource", Source(car, "Crash", false));
        Add<CarWheelHandler>(car, "leftFrontWheel", Make("WheelFL", car.transform, -1, -0.3f, 1.4f), "rightFrontWheel", Make("WheelFR", car.transform, 1, -0.3f, 1.4f),
            "leftRearWheel", Make("WheelRL", car.transform, -1, -0.3f, -1.4f), "rightRearWheel", Make("WheelRR", car.transform, 1, -0.3f, -1.4f));
        Material tyre = new Material("TyreMarks"), blood = new Material("BloodMarks");
        var trails = Add<WheelTrailHandler>(car, "leftTrailRenderer", Painted<TrailRenderer>(Make("TrailL", car.transform), tyre),
            "rightTrailRenderer", Painted<TrailRenderer>(Make("TrailR", car.transform), tyre),
            "leftSmoke", Particles("SmokeL", car), "rightSmoke", Particles("SmokeR", car), "leftWheelDirt", Particles("DirtL", car),
            "rightWheelDirt", Particles("DirtR", car), "boostVFX", Particles("BoostVFX", car), "startColor", tyre, "bloodColor", blood);
        // The trigger is centred 2.5 ahead with depth 1.5, so it covers local z 1.75 to 3.25. This
        // overlaps the body's front at z 2 by 0.25 and reaches 1.25 beyond it.
        var killZone = Make("KillZone", car.transform, 0, 1, 2.5f);
        Box(killZone, new Vector3(2.5f, 3, 1.5f), 0, true);
        // Both calls are added as persistent listeners and run in this order on each kill. Being
        // persistent, they are remapped onto the copy when a hierarchy is instantiated.
        KillZone(killZone, carController.HandleEnemyHit, trails.ChangeTrailColorBloody);

        // Each weapon type is paired with its template. These are the same three types that
        // GameManager gets as PossibleWeaponUpgrades below.
        var weaponPrefabs = new List<WeaponPrefabHolder>
        {
            new WeaponPrefabHolder { weaponType = WeaponType.Saw, prefab = Saw(p) },
            new WeaponPrefabHolder { weaponType = WeaponType.CowCatcher, prefab = CowCatcher(p) },
            new WeaponPrefabHolder { weaponType = WeaponType.WreckingBall, prefab = WreckingBall(p) },
        };
        // Front and back points sit 2.5 from the centre and the sides 1.2, all 0.5 up, just
        // outside the 2 x 4 body.
        Add<CarUpgradeController>(car, "WeaponPrefabs", weaponPrefabs, "AttachPoints", new List<AttachPoint>
        {
            new AttachPoint { Location = AttachPointLocation.Front, Point = Make("FrontPoint", car.transform, 0, 0.5f, 2.5f) },
            new AttachPoint { Location = AttachPointLocation.Left, Point = Make("LeftPoint", car.transform, -1.2f, 0.5f, 0) },
            new AttachPoint { Location = AttachPointLocation.Right, Point = Make("RightPoint", car.transform, 1.2f, 0.5f, 0) },
            new AttachPoint { Location = AttachPointLocation.Back, Point = Make("BackPoint", car.transform, 0, 0.5f, -2.5f) },
        });

        // The intro: the start house area, with the trigger at its end, and the fence on the drive-in
        // path.
        var startHouse = Make("StartHouse", null, 0, 0, -28);
        var fence = Make("Fence", null, 0, 1, -14);
        Box(fence, new Vector3(6, 2, 0.5f), 0, true);
        // Breaking the fence uses its own broken template, separate from the crate's.
        Add<SimpleExplodingFence>(fence, "ExplodingPrefab", Broken("BrokenFence", p));
        var intro = Make("IntroTrigger", startHouse.transform, 0, 1, 20);
        Box(intro, new Vector3(10, 4, 1), 0, true);
        // The controller gets the car's PlayerInput in the field named Car, not the CarController.
        var introController = Add<IntroController>(intro, "StartHouseArea", startHouse, "mainCam", mainCam, "introCam", introCam, "Car", input);

        // Canvases.
        var introCanvas = Make("Intro").AddComponent<Canvas>();
        var mainCanvas = Make("Main").AddComponent<Canvas>();
        Transform ui = mainCanvas.transform;
        SpeedText = Text(ui, "SpeedText", "0");
        SpeedBar = Image(ui, "SpeedBar", true);
        // The bar starts empty and the speed text starts at "0", so the first screen shows bar
        // 0.00.
        SpeedBar.fillAmount = 0f;
        Add<UISpeedPanel>(Make("SpeedPanel", ui), "speedText", SpeedText, "speedImage", SpeedBar);
        Add<UIScoreCount>(Make("Score", ui), "scoreText", ScoreText = Text(ui, "ScoreText", "0"));
        Add<UIComboCount>(Make("Combo", ui), "comboText", ComboText = Text(ui, "ComboText", "x0"), "animator", Make("ComboPop", ui).AddComponent<Animator>());
        Add<UI_KillCount>(Make("Kills", ui), "Out_KillCount", KillText = Text(ui, "KillText", "0"));
        // The fuel dial is an enabled Image, and the text starts at "100".
        Add<UI_FuelTracker>(Make("Fuel", ui), "FuelSlider", Image(ui, "FuelDial", true), "Out_FuelPercent", FuelText = Text(ui, "FuelText", "100"));
        Charges = new List<Image>();
        for (int i = 0; i < 3; i++)
            Charges.Add(Image(ui, "Charge" + i, i < 1));
        Add<UIBoostCharges>(Make("BoostCharges", ui), "charges", Charges);
        var pauseCanvas = Make("Pause").AddComponent<Canvas>();
        var gameOverCanvas = Make("GameOver").AddComponent<Canvas>();
        // Both final texts start empty. Program's game-over line shows whatever GameOverCanvas
        // later writes into them.
        Add<GameOverCanvas>(gameOverCanvas.gameObject, "Out_Score", OverScore = Text(gameOverCanvas.transform, "FinalScore", ""),
            "Out_Kills", OverKills = Text(gameOverCanvas.transform, "FinalKills", ""));

        // Set runs after every canvas and the intro controller exist, because it stores references
        // to them.
        Set(gameManager, "MainCanvas", mainCanvas, "IntroCanvas", introCanvas, "GameOverCanvas", gameOverCanvas, "PauseCanvas", pauseCanvas,
            "introController", introController, "WeaponBoxPrefab", WeaponBox(p), "SkipIntro", SkipIntro,
            "PossibleWeaponUpgrades", new List<WeaponType> { WeaponType.Saw, WeaponType.CowCatcher, WeaponType.WreckingBall });

        // Managers.
        Add<PlayerManager>(Make("PlayerManager"), "Player", carController);
        var cameraManager = Make("CameraManager");
        Add<CameraManager>(cameraManager, "vCam", mainCam, "bumpImpulse", Make("Bump", cameraManager.transform).AddComponent<CinemachineImpulseSource>(),
            "rumbleImpulse", Make("Rumble", cameraManager.transform).AddComponent<CinemachineImpulseSource>());
        GameObject bloodVFX = BloodVFX(p);
        // GetMask returns an int, so it is cast to LayerMask to match the field's type when
        // written by reflection.
        Add<EnemySpawnManager>(Make("EnemySpawnManager"), "Player", car, "SpawnDelay", 2f, "SpawnObstacles", (LayerMask)LayerMask.GetMask("Obstacles"),
            "EnemyPrefabs", new List<EnemyPrefabHolder>
            {
                new EnemyPrefabHolder { Type = EnemyType.NormalEnemy, Prefab = Enemy("NormalEnemy", p, 1f, 1f, "SEEK", bloodVFX) },
                new EnemyPrefabHolder { Type = EnemyType.LargeEnemy, Prefab = Enemy("LargeEnemy", p, 2f, 3f, "FOLLOW_LEADER", bloodVFX) },
            });
        // A single TileData, so every tile is built from the same ground and obstacle table.
        Add<EnvironmentManager>(Make("EnvironmentManager"), "tilePrefab", Tile(p), "tileData", new List<TileData> { TileData(p) });
    }

    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        // Unity's bool conversion: a null parent leaves the object at the scene root.
        if (parent)
            go.transform.SetParent(parent);
        // The position is local, so for children it is an offset from the parent.
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>
    /// Adds a component and fills its fields by name, whatever their access, as the inspector does.
    /// </summary>
    static T Add<T>(GameObject go, params object[] fields) where T : Component, new()
    {
        T component = go.AddComponent<T>();
        Set(component, fields);
        return component;
    }

    /// <summary>
    /// Fills fields by name and value pairs; an enum field takes its value's name.
    /// </summary>
    public static void Set(object target, params object[] fields)
    {
        // Arguments come in name, value pairs; an odd count throws IndexOutOfRangeException when
        // fields[i + 1] is read.
        for (int i = 0; i < fields.Length; i += 2)
        {
            // A misspelt name makes Field climb past object to a null type, which ends in a
            // NullReferenceException.
            FieldInfo f = Field(target.GetType(), (string)fields[i]);
            // A string given for an enum field is parsed by name, so "SEEK" becomes that member.
            // An unknown name throws ArgumentException.
            f.SetValue(target, fields[i + 1] is string name && f.FieldType.IsEnum ? Enum.Parse(f.FieldType, name) : fields[i + 1]);
        }
    }

    /// <summary>
    /// The field of that name, whatever its access, on the type or a base type.
    /// </summary>
    public static FieldInfo Field(Type type, string name) =>
        type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? Field(type.BaseType, name);

    /// <summary>
    /// centerY lifts the box centre; centerY 1 with height 2 puts the box bottom at the object's
    /// origin.
    /// </summary>
    static BoxCollider Box(GameObject go, Vector3 size, float centerY, bool trigger) =>
        Add<BoxCollider>(go, "size", size, "center", new Vector3(0, centerY, 0), "isTrigger", trigger);

    static Mesh Shape(float x, float y, float z) => new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(x, y, z)) };

    /// <summary>
    /// Mono at 44100 Hz, so 3 s gives 132300 samples and the clip's length comes back as 3.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    static Sound Sound(string name, float seconds, bool loop) =>
        new Sound { name = name, clip = Clip(name, seconds), volume = 0.8f, pitch = 1f, loop = loop };

    static AudioSource Source(GameObject go, string clip, bool loop) => Add<AudioSource>(go, "clip", Clip(clip, 1f), "loop", loop);

    static SoundRandomiser Randomiser(GameObject parent, string name)
    {
        var go = Make(name, parent.transform);
        // Three 0.5 s clips named after the object with 1, 2 and 3 appended, so RandomiseSFX has
        // three to choose from.
        return Add<SoundRandomiser>(go, "source", go.AddComponent<AudioSource>(),
            "clips", new List<AudioClip> { Clip(name + "1", 0.5f), Clip(name + "2", 0.5f), Clip(name + "3", 0.5f) });
    }

    static ParticleSystem Particles(string name, GameObject parent) => Make(name, parent.transform).AddComponent<ParticleSystem>();

    static Image Image(Transform parent, string name, bool enabled)
    {
        var image = Make(name, parent).AddComponent<Image>();
        image.enabled = enabled;
        return image;
    }

    static T Painted<T>(GameObject go, Material material) where T : Renderer, new()
    {
        var renderer = go.AddComponent<T>();
        renderer.material = material;
        return renderer;
    }

    /// <summary>
    /// The text component is added through Add so that its text field is set by name like any other
    /// field.
    /// </summary>
    static TMP_Text Text(Transform parent, string name, string text) => Add<TMP_Text>(Make(name, parent), "text", text);

    static KillCollider KillZone(GameObject go, params UnityAction[] onKill)
    {
        var killCollider = go.AddComponent<KillCollider>();
        // Persistent listeners are used, unlike AddListener, because they are part of the event's
        // serialized state and are carried over by Instantiate.
        foreach (UnityAction call in onKill)
            UnityEventTools.AddPersistentListener(killCollider.OnKillColliderDidAKill, call);
        return killCollider;
    }

    static GameObject Broken(string name, Transform p)
    {
        var root = Make(name, p);
        var pieces = new List<Rigidbody>();
        for (int i = 0; i < 4; i++)
            pieces.Add(Make("Piece" + i, root.transform, i % 2 - 0.5f, 0.5f, i / 2 - 0.5f).AddComponent<Rigidbody>());
        Add<BrokenObstacle>(root, "pieces", pieces);
        return root;
    }

    static (Weapon, GameObject) WeaponRoot(string name, Transform p, WeaponType type)
    {
        var root = Make(name, p);
        return (Add<Weapon>(root, "weaponType", type), root);
    }

    static GameObject Saw(Transform p)
    {
        var (weapon, root) = WeaponRoot("Saw", p, WeaponType.Saw);
        Make("Blade", root.transform).AddComponent<SawBlade>();
        var kill = Make("SawKill", root.transform);
        // The kill box is 4 long and centred 1 up, so its bottom is level with the weapon's
        // origin.
        Box(kill, new Vector3(1.5f, 3, 4), 1, true);
        KillZone(kill, weapon.KillEnemies);
        return root;
    }

    static GameObject CowCatcher(Transform p)
    {
        var (weapon, root) = WeaponRoot("CowCatcher", p, WeaponType.CowCatcher);
        var kill = Make("CatcherKill", root.transform, 0, 0, 0.5f);
        Box(kill, new Vector3(3, 3, 1.5f), 1, true);
        KillZone(kill, weapon.KillEnemies);
        return root;
    }

    static GameObject WreckingBall(Transform p)
    {
        var (weapon, root) = WeaponRoot("WreckingBall", p, WeaponType.WreckingBall);
        var anchor = Make("Anchor", root.transform);
        anchor.AddComponent<HingeJoint>();
        Add<MovingJointAnchor>(anchor, "parent", root.transform);
        // The ball hangs 3 behind and 1 above the weapon root, with a trigger radius of 1.5.
        var ball = Make("Ball", root.transform, 0, 1, -3);
        Add<SphereCollider>(ball, "radius", 1.5f, "isTrigger", true);
        KillZone(ball, weapon.KillEnemies);
        return root;
    }

    static GameObject WeaponBox(Transform p)
    {
        var box = Make("WeaponBox", p);
        // The pickup is a trigger, not a solid, so it is driven through. The mesh child sits 0.5
        // up.
        Box(box, new Vector3(2, 2, 2), 1, true);
        Add<WeaponBox>(box, "meshTransform", Make("Mesh", box.transform, 0, 0.5f, 0).transform);
        return box;
    }

    static GameObject BloodVFX(Transform p)
    {
        // The decal is its own template under the Prefabs root and is referenced, not parented, by
        // the blood effect.
        var decal = Make("BloodDecal", p);
        Painted<MeshRenderer>(decal, new Material("BloodDecal"));
        var vfx = Make("BloodVFX", p);
        vfx.AddComponent<ParticleSystem>();
        Add<BloodVFX>(vfx, "bloodDecalPrefab", decal);
        return vfx;
    }

    static GameObject Enemy(string name, Transform p, float radius, float mass, string behaviour, GameObject bloodVFX)
    {
        var enemy = Make(name, p);
        Add<Rigidbody>(enemy, "mass", mass);
        Add<SphereCollider>(enemy, "radius", radius);
        Add<Enemy>(enemy, "BloodVFXPrefab", bloodVFX);
        Add<EnemyMovement>(enemy, "Behaviour", behaviour);
        var body = Make("Body", enemy.transform);
        Painted<MeshRenderer>(body, new Material("Blob"));
        Add<EnemyRoll>(enemy, "ChildSphere", body);
        return enemy;
    }

    static GameObject Obstacle(string name, Transform p, Vector3 size)
    {
        var obstacle = Make(name, p);
        // Centring at half the height puts the collider's base on the origin. Rock, 3 x 4 x 3, is
        // centred at y 2 and spans 0 to 4.
        Box(obstacle, size, size.y / 2, false);
        Add<Obstacle>(obstacle, "mesh", obstacle.AddComponent<MeshFilter>());
        return obstacle;
    }

    static TileData TileData(Transform p)
    {
        var rock = ScriptableObject.CreateInstance<ObstacleData>();
        // The rock is static and scales between 0.8 and 1.5. The crate is destructable and swaps
        // in its broken template.
        Set(rock, "obstaclePrefab", Obstacle("Rock", p, new Vector3(3, 4, 3)), "mesh", Shape(3, 4, 3), "mobility", EObstacleMobility.Static,
            "scaleRange", new Vector2(0.8f, 1.5f));
        var crate = ScriptableObject.CreateInstance<ObstacleData>();
        Set(crate, "obstaclePrefab", Obstacle("Crate", p, new Vector3(2, 2, 2)), "mesh", Shape(2, 2, 2), "mobility", EObstacleMobility.Destructable,
            "destructablePrefab", Broken("BrokenCrate", p));
        var table = ScriptableObject.CreateInstance<ObstacleTable>();
        table.Obstacles.Add(new ObstacleTableEntry(rock, 1f));
        // The crate's weight is 2 and the rock's is 1.
        table.Obstacles.Add(new ObstacleTableEntry(crate, 2f));
        // The editor runs OnValidate when the asset is saved; totalWeight is what it computed.
        typeof(ObstacleTable).GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(table, null);
        var data = ScriptableObject.CreateInstance<TileData>();
        // The ground mesh's bounds are 50 x 2 x 50 and its material is a plain Grass material.
        Set(data, "groundMesh", Shape(50, 2, 50), "groundMaterialOverride", new Material("Grass"), "ObstacleTable", table);
        return data;
    }

    static GameObject Tile(Transform p)
    {
        var tile = Make("Tile", p);
        var ground = Make("Ground", tile.transform);
        var groundCollider = Make("GroundCollider", tile.transform);
        // NameToLayer returns -1 for a layer name that is not defined.
        groundCollider.layer = LayerMask.NameToLayer("Ground");
        Add<Tile>(tile, "groundMesh", ground.AddComponent<MeshFilter>(), "groundRenderer", ground.AddComponent<MeshRenderer>(),
            "groundCollider", Box(groundCollider, Vector3.one, 0, false), "overlapCollider", Box(Make("Overlap", tile.transform), Vector3.one, 0, true));
        return tile;
    }
}
