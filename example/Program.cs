/*
 * Builds the menu and game scenes entirely in code and drives them with commands read from
 * standard input. Main registers both builders with Engine, requests scene 0, and runs one frame.
 * At the end of that frame the pending scene is built and its root objects are awakened, and
 * Engine.Run then handles stdin lines until input ends or a quit command arrives. The builders
 * create objects through Go and Add, fill fields by name through Set, and attach button listeners.
 * Prefab templates are parented under an inactive holder.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine's part. It builds the menu (scene 0) and "Game" (scene 1) from the
/// game's classes, with their serialized fields set and buttons wired, and runs them on commands
/// read from standard input. Art and sound are blank placeholders.
/// </summary>
public static class Program
{
    /// <summary>
    /// Shoot's building mask is made from this layer (1 &lt;&lt; 8 = 256), and only the building
    /// parts get the layer.
    /// </summary>
    private const int BuildingLayer = 8;

    public static void Main()
    {
        // Registration has to come first, because the requested index is looked up in the scene
        // list when the frame ends.
        Register();
        SceneManager.LoadScene(0);
        // The menu is built and awakened at the end of this first frame, and its Start calls run
        // on the next one.
        Engine.Frame();
        // Each command advances at least one frame, and "wait N" advances round(N * 60) frames.
        Engine.Run(Console.In);
    }

    public static void Register()
    {
        // Registration order sets the build index: Menu is 0 and Game is 1. LoadLevelAsync looks a
        // scene up here by name.
        Engine.AddScene("Menu", BuildMenu);
        Engine.AddScene("Game", BuildGame);
    }

    private static void BuildMenu()
    {
        var canvas = Canvas();
        var panel = Go("NamePanel", canvas);
        var loader = Add<Loader>("Loader");
        loader.playerName = Add<TMP_InputField>("PlayerName", panel);
        loader.error = Text("Error", canvas);
        loader.errorColor = new Color(1, 0, 0);
        loader.slider = Add<Slider>("Loading", canvas);
        var links = Add<OpenUrl>("Links");
        Button("Start", panel, loader.OnButtonPressed);
        Button("Privacy", panel, links.OpenPP);
        Button("Credits", panel, links.OpenCrd);
    }

    private static void BuildGame()
    {
        // With no parent, the local position is the world position. The camera sits at (0, 6, -8)
        // and tilts 20 degrees down toward the building row at z = 12.
        var cam = Add<Camera>("Main Camera", null, 0, 6, -8);
        cam.transform.rotation = Quaternion.Euler(20, 0, 0);
        var light = Add<Light>("Light");
        // Set reaches the field whether or not it is public.
        Set(light.gameObject.AddComponent<TransformFollower>(), "lead", cam.transform);

        // Prefabs sit under an inactive holder: they never run and nothing in the scene sees them.
        var prefabs = Go("Prefabs", null, 0, 0, 0, false);
        // BombTrigger.SpawnSmoke instantiates this smoke template, and each Bullet's aim points at
        // the marker below.
        var smoke = Go("Smoke", prefabs);
        var marker = Go("Marker", prefabs);
        marker.gameObject.AddComponent<MeshRenderer>();
        // GameDB.Instance is only assigned in Awake, which runs after the whole scene is built, so
        // every field set here is already in place by then.
        var db = Add<GameDB>("GameDB");
        // The drop chances add up to 100. In GetBulletForDrop, rolls 0 to 69 give Ball, 70 to 84
        // MultiBall, 85 to 94 FireBall and 95 to 99 CowBall, and any roll of 100 or more falls
        // back to Ball.
        db.bullets = new List<Bullet>
        {
            Bullet("Ball", true, 0.8f, 70, prefabs, smoke, marker),
            Bullet("MultiBall", false, 1.6f, 15, prefabs, smoke, marker),
            Bullet("FireBall", false, 2.2f, 10, prefabs, smoke, marker),
            Bullet("CowBall", false, 4f, 5, prefabs, smoke, marker)
        };

        var envSpawn = Go("Environments");
        for (int i = 0; i < 4; i++)
        {
            var env = Add<Enviroment>("Env" + i, envSpawn);
            // Each environment starts inactive, so none of them awakes or runs until it is
            // activated.
            env.gameObject.SetActive(false);
            // The four light values are 1, 0.8, 0.6 and 0.4. Fog density goes from 0.01 to 0.04,
            // and the fog's blue channel goes from 0.7 to 1.0.
            env.lightValue = 1 - i * 0.2f;
            Set(env, "fogColor", new Color(0.5f, 0.6f, 0.7f + i * 0.1f), "fogDensity", 0.01f * (i + 1),
                "materials", new[] { new Material { name = "Wall" + i }, new Material { name = "Roof" + i } });
            // The ground's centre is (0, -0.5, 12) and its size is 60 x 1 x 80. Its top is at y =
            // 0 and it spans z from -28 to 52, which covers both catapults.
            var ground = Add<BoxCollider>("Ground", env.transform, 0, 0, 12);
            ground.center = new Vector3(0, -0.5f, 0);
            ground.size = new Vector3(60, 1, 80);
            ground.gameObject.AddComponent<MeshRenderer>();
        }

        // Building k stands 2 parts wide and 2 + k high, each part worth 25.
        var buildingSpawn = Go("Buildings", null, 0, 0, 12);
        for (int k = 0; k < 5; k++)
        {
            var building = Add<Building>("Building" + k, buildingSpawn);
            building.gameObject.SetActive(false);
            // The score equals 25 times the part count: k = 0 has 4 parts and scores 100, and k =
            // 4 has 12 parts and scores 300. Building.Break awards maxScore divided by all parts,
            // so every part is worth exactly 25.
            building.maxScore = 25 * 2 * (2 + k);
            for (int row = 0; row < 2 + k; row++)
            {
                for (int col = 0; col < 2; col++)
                {
                    // The two columns sit at x = -0.6 and x = 0.6 and are 1.2 wide, so they touch.
                    // Rows are centred at y = 0.5 + row, so the bottom row stands on the ground.
                    var part = Add<BoxCollider>("Part", building.transform, col * 1.2f - 0.6f, 0.5f + row, 0);
                    part.size = new Vector3(1.2f, 1, 1.2f);
                    part.gameObject.layer = BuildingLayer;
                    part.gameObject.AddComponent<MeshRenderer>();
                }
            }
        }

        // The player catapult sits at z = 0 facing +z, and the enemy sits at z = 24 turned 180
        // degrees, so the buildings at z = 12 stand between them.
        var playerCatapult = Catapult("Player", true, 0, 0);
        var enemyCatapult = Catapult("Enemy", false, 24, 180);

        var canvas = Canvas();
        var gm = Add<GameManager>("GameManager");
        var shoot = Add<Shoot>("Shoot");
        var message = Text("Message", canvas);
        var turnImage = Add<Image>("TurnImage", canvas);
        // The top bar is created first because the player and enemy bars take it as their
        // topScore.
        var top = Bar("Top", canvas, null, 0);
        var player = Bar("Player", canvas, top, 2);
        var enemy = Bar("Enemy", canvas, top, 1);
        gm.audio = Add<AudioSource>("GameAudio");

        // The panel is built inactive, and its Close lambda captures the panel so it can hide it
        // again.
        var hint = Go("Hint", canvas, 0, 0, 0, false).gameObject;
        Add<Text>("HintText", hint.transform).text = "攻击建筑脆弱的地方会\n引起坍塌，可获得大量分数";
        Button("Close", hint.transform, () => hint.SetActive(false));
        var video = Go("Video", canvas, 0, 0, 0, false).gameObject;
        Button("Watch", video.transform, gm.kanship);
        Button("Close", video.transform, () => video.SetActive(false));
        var pausePanel = Go("PausePanel", canvas, 0, 0, 0, false).gameObject;
        // A button's listeners run in the order they were given, so the pause call happens before
        // the panel is shown.
        Button("Pause", canvas, gm.puase, gm.HideWin, () => pausePanel.SetActive(true));
        Button("Resume", pausePanel.transform, gm.back, gm.ShowWin, () => pausePanel.SetActive(false));
        Button("Home", pausePanel.transform, gm.rstart);
        gm.tishichuang = hint;
        gm.shipinchuang = video;

        var card = Add<BulletCard>("Card", prefabs);
        card.gameObject.AddComponent<Button>();
        Add<Image>("Selected", card.transform);
        var body = Go("Body", card.transform);
        // GetChild(0) is the "Selected" image only because that image was added before Body and
        // Grey.
        Set(card, "bulletImage", Add<Image>("Icon", body), "bulletsCount", Text("Count", body),
            "bgImage", card.gameObject.AddComponent<Image>(), "bgImageShadow", card.gameObject.AddComponent<Shadow>(),
            "selectImage", card.transform.GetChild(0).gameObject, "greyImage", Go("Grey", card.transform).gameObject);
        Set(Add<BulletSelector>("Selector", canvas), "bulletCardPrefab", card);
        Add<ShooterEnabler>("ShootArea", canvas);

        // The computer searches the rect around the building's face on the screen.
        var aim = Add<RectTransform>("AIAim", canvas);
        // The camera converts a point on the building's front face (z = 12 - 0.6) into screen
        // pixels. Subtracting half the screen size turns those into centre-based canvas
        // coordinates, so screen (640, 360) maps to (0, 0).
        var face = cam.WorldToScreenPoint(new Vector3(0, 2, 11.4f));
        aim.localPosition = new Vector3(face.x - Screen.width / 2f, face.y - Screen.height / 2f, 0);
        aim.sizeDelta = new Vector2(160, 200);
        var dragHint = Text("DragHint", canvas, "拖动");
        dragHint.gameObject.SetActive(false);
        // The player's bullet is the first entry in the list, Ball, which is the only infinite
        // bullet.
        Set(shoot, "AIAim", aim, "AIshooter", enemyCatapult, "AIAimSpeed", 3f,
            "canvas", canvas.GetComponent<Canvas>(), "building", (LayerMask)(1 << BuildingLayer),
            "playerBullet", db.bullets[0], "playerShooter", playerCatapult,
            "audio", shoot.gameObject.AddComponent<AudioSource>(), "dragToTapText", dragHint);

        var settings = Add<Settings>("Settings", canvas);
        var nameError = Text("NameError", settings.transform, "名字太短");
        // The error text starts fully transparent, and the screen listing marks it as faded.
        nameError.color = new Color(1, 0, 0, 0);
        Set(settings, "soundToggle", Add<Toggle>("Sound", settings.transform),
            "vibroToggle", Add<Toggle>("Vibration", settings.transform),
            "newName", Add<TMP_InputField>("NewName", settings.transform),
            "error", nameError, "errorColor", new Color(1, 0, 0),
            "playerScore", player);
        Button("Rename", settings.transform, settings.ChangeName);

        var victory = Add<Victory>("Victory", canvas);
        var winPanel = Go("WinPanel", victory.transform, 0, 0, 0, false);
        var winStars = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            // The three filled stars sit at x = 560, 640 and 720. Victory.Win shows only the first
            // count of them.
            var star = Add<Image>("Star" + (i + 1), winPanel, 560 + 80 * i, 400);
            star.type = Image.Type.Filled;
            winStars[i] = star.transform;
        }
        var stars = Add<Stars>("Stars", winPanel, 640, 600);
        stars.star = Add<Image>("StarIcon", stars.transform).transform;
        var fill = Add<Image>("StarsFill", stars.transform);
        fill.type = Image.Type.Filled;
        Set(stars, "starsCount", Text("StarsCount", stars.transform), "fillImage", new[] { fill },
            "starsGet", new AudioClip(), "audio", canvas.GetComponent<AudioSource>());
        var fly = Add<StarFly>("StarFly", prefabs);
        fly.gameObject.AddComponent<Image>();
        fly.speed = 2;
        fly.offset = 50;
        fly.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
        Button("Next", winPanel, gm.LoadNext);
        var losePanel = Go("LosePanel", victory.transform, 0, 0, 0, false);
        Button("Retry", losePanel, gm.ReloadScene);
        // Reward cards are instantiated under Rewards from the same card template the selector
        // uses.
        Set(victory, "winPanel", winPanel.gameObject, "losePanel", losePanel.gameObject, "winStars", winStars,
            "stars", stars, "starFlyPrefab", fly, "rewards", Go("Rewards", winPanel), "rewardCardPrefab", card);

        // GameManager is wired last so that every object it refers to already exists.
        Set(gm, "light", light, "shoot", shoot, "yourColor", new Color(0.2f, 0.5f, 1), "enemyColor", new Color(1, 0.3f, 0.2f),
            "player", player, "enemy", enemy, "topScore", top, "toplevel", Text("Level", canvas),
            "winsText", Text("Winner", canvas), "topNextLevel", Text("NextLevel", canvas), "win", victory,
            "loading", Go("LoadingPanel", canvas).gameObject, "confetti", Go("Confetti", canvas, 0, 0, 0, false).gameObject,
            "buildingSpawn", buildingSpawn, "envSpawn", envSpawn, "message", message, "img", turnImage);
    }

    private static Bullet Bullet(string name, bool infinite, float radius, int dropChance, Transform prefabs,
        Transform smoke, Transform marker)
    {
        var ball = Add<Rigidbody>(name, prefabs);
        // A radius of 0.3 sets the ball's contact size. The radius argument is BombTrigger's
        // separate breaking range, which runs from 0.8 to 4.
        ball.gameObject.AddComponent<SphereCollider>().radius = 0.3f;
        ball.gameObject.AddComponent<LineRenderer>();
        ball.gameObject.AddComponent<MeshRenderer>();
        Set(ball.gameObject.AddComponent<RotateForward>(), "objToRotate", Go("Spin", ball.transform), "speed", 360f);
        var trigger = ball.gameObject.AddComponent<BombTrigger>();
        Set(trigger, "radius", radius, "smoke", smoke.gameObject);
        var bullet = ScriptableObject.CreateInstance<Bullet>();
        bullet.name = bullet.bulletName = name;
        bullet.infinite = infinite;
        bullet.icon = new Sprite { name = name };
        bullet.selected = new Color(1, 0.9f, 0.4f);
        bullet.deSelected = Color.gray;
        bullet.startSound = new AudioClip();
        bullet.bullet = trigger;
        bullet.aim = marker.gameObject;
        bullet.aimSpeed = 1;
        // With force 1 the flight lasts 1 s, and this lift brings the ball down on the marker.
        bullet.force = 1;
        // A vertical speed of g/2 brings the ball back to its starting height after 2v/g = 1 s.
        bullet.up = -Physics.gravity.y / 2;
        bullet.stepCount = 60;
        bullet.dropChance = dropChance;
        return bullet;
    }

    private static Catapult Catapult(string side, bool isPlayer, float z, float yaw)
    {
        var catapult = Add<Catapult>(side + "Catapult", null, 0, 0, z);
        catapult.transform.rotation = Quaternion.Euler(0, yaw, 0);
        catapult.gameObject.AddComponent<MeshRenderer>();
        var arm = Go(side + "Arm", catapult.transform, 0, 0.5f, 0);
        // The holder sits one unit up the arm, so it turns with the arm when Catapult.Fire swings
        // it.
        catapult.ballHolder = Go(side + "Holder", arm, 0, 1, 0);
        // The shoot point is placed in the catapult's frame, so the enemy's 180-degree yaw also
        // turns it around.
        catapult.startShootPoint = Go(side + "ShootPoint", catapult.transform, 0, 2, 0.5f);
        Set(catapult, "isPlayer", isPlayer, "arm", arm);
        return catapult;
    }

    private static PlayerScore Bar(string side, Transform canvas, PlayerScore top, int issl)
    {
        var bar = Add<PlayerScore>(side + "Bar", canvas);
        Set(bar, "score", Add<Slider>(side + "Score", bar.transform), "topScore", top,
            "name", Text(side + "Name", bar.transform), "scoreText", Text(side + "Points", bar.transform),
            "scoreAddText", Text(side + "Add", bar.transform), "bonusText", Text(side + "Bonus", bar.transform));
        bar.issl = issl;
        return bar;
    }

    private static Transform Canvas()
    {
        // Each canvas gets an AudioSource, and the Stars counter plays its clip through it.
        var canvas = Add<Canvas>("Canvas");
        canvas.gameObject.AddComponent<AudioSource>();
        return canvas.transform;
    }

    private static Transform Go(string name, Transform parent = null, float x = 0, float y = 0, float z = 0,
        bool active = true)
    {
        var go = new GameObject(name);
        // Passing false keeps the local values, so x, y and z are offsets from the parent; a null
        // parent places the object at the root.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        // Under an inactive parent, the object stays inactive in the hierarchy even when it is
        // active itself.
        go.SetActive(active);
        return go.transform;
    }

    private static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
        where T : Component
    {
        return Go(name, parent, x, y, z).gameObject.AddComponent<T>();
    }

    private static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var label = Add<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    private static void Button(string name, Transform parent, params UnityAction[] calls)
    {
        var button = Add<Button>(name, parent);
        foreach (var call in calls)
        {
            button.onClick.AddListener(call);
        }
    }

    /// <summary>Sets serialized fields given as name, value pairs.</summary>
    private static void Set(object target, params object[] pairs)
    {
        // The pairs must alternate a string name and a value. An odd count fails on the last
        // index, and a name that is not a string fails its cast.
        for (int i = 0; i < pairs.Length; i += 2)
        {
            // Engine.Set searches the type and its base types for the field and throws
            // ArgumentException if none is found, so a misspelled name stops the build at once.
            Engine.Set(target, (string)pairs[i], pairs[i + 1]);
        }
    }
}
