// Builds the three scenes that Unity would load from its scene files (splash, menu, game) and the
// prefabs they hold. Art is blank placeholders.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Root objects of the scene being built, which Load activates once the build ends.
    /// </summary>
    static List<GameObject> roots = new List<GameObject>();

    public static void Register()
    {
        // Build index 0 is the splash, 1 the menu and 2 the game.
        SceneManager.sceneBuilders[0] = () => Load(() => Obj("Splash").AddComponent<AdvanceScene>());
        SceneManager.sceneBuilders[1] = () => Load(Menu);
        SceneManager.sceneBuilders[2] = () => Load(Game);
    }

    // Objects are built inactive, filled in, then activated, as a scene load does.
    static void Load(System.Action build)
    {
        // Clearing first keeps roots of an earlier scene from being activated again.
        roots.Clear();
        build();
        roots.ForEach(r => r.SetActive(true));
    }

    /// <summary>
    /// A root is created inactive and joins roots only when active is true, so roots made with
    /// active false stay inactive until something clones or activates them; a child skips this and
    /// follows its parent. The position is local to the parent.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent == null)
        {
            go.SetActive(false);
            if (active)
            {
                roots.Add(go);
            }
        }
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static T Add<T>(GameObject go, string tag = "Untagged") where T : Component, new()
    {
        // The tag is set on the whole object, so the last Add or Box call on an object decides its
        // tag.
        go.tag = tag;
        return go.AddComponent<T>();
    }

    static BoxCollider Box(GameObject go, float x, float y, float z, string tag = "Untagged")
    {
        BoxCollider box = Add<BoxCollider>(go, tag);
        box.size = new Vector3(x, y, z);
        return box;
    }

    static Slider Slider(string name, float min, float max, float value, System.Action<float> changed)
    {
        // The listener is added after the start value is set, so building the slider does not call
        // it.
        Slider slider = Obj(name).AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;
        slider.onValueChanged.AddListener(changed);
        return slider;
    }

    static void Menu()
    {
        Obj("Menu").AddComponent<MainMenuScript>();
        MainMenuScript settings = Obj("Settings").AddComponent<MainMenuScript>();
        settings.isSettings = true;
        settings.sensText = Obj("SensText").AddComponent<TextMeshProUGUI>();
        settings.distText = Obj("DistText").AddComponent<TextMeshProUGUI>();
        // Sensitivity spans 0.1 to 10 and view distance 2 to 8 chunks, each starting from the
        // current VoxelData setting.
        settings.sensSlider = Slider("Sensitivity", 0.1f, 10, VoxelData.mouseSens, settings.SetSensitivity);
        settings.distanceSlider = Slider("Distance", 2, 8, VoxelData.viewDistanceChunks, settings.SetDist);
        settings.volumeSlider = Slider("Volume", -80, 0, 0, v => { });
        settings.mixer = new AudioMixer();
        settings.resDrop = Obj("Resolution").AddComponent<TMP_Dropdown>();
        settings.resDrop.onValueChanged.AddListener(settings.SetResolution);
        settings.toggle = Obj("Fullscreen").AddComponent<Toggle>();
        settings.toggle.onValueChanged.AddListener(settings.SetFullscreen);
    }

    static void Game()
    {
        World world = Obj("World").AddComponent<World>();
        world.material = new Material();
        // Indexes are block ids: 0 air, 1 dirt, 2 grass, 3 stone, 4 bedrock, 5 wood, 9 leaves, the
        // ids that World.GenerateVoxel and Chunk.Populate write.
        string[] names = { "air", "dirt", "grass", "stone", "bedrock", "wood", "unused", "unused", "unused", "leaves" };
        // Atlas ids of the sides, the top and the bottom.
        int[] sides = { 0, 1, 2, 0, 9, 5, 0, 0, 0, 11 }, tops = { 0, 1, 7, 0, 9, 6, 0, 0, 0, 11 }, bottoms = { 0, 1, 1, 0, 9, 6, 0, 0, 0, 11 };
        world.blockTypes = new BlockType[10];
        for (int i = 0; i < 10; i++)
        {
            // Solid are ids 1 to 5 and 9, so air and the unused ids make no faces; grass, for
            // example, takes atlas id 2 on the sides, 7 on top and 1 below.
            world.blockTypes[i] = new BlockType
            {
                blockName = names[i], isSolid = i > 0 && i < 6 || i == 9, backFaceTexture = sides[i], frontFaceTexture = sides[i],
                topFaceTexture = tops[i], bottomFaceTexture = bottoms[i], leftFaceTexture = sides[i], rightFaceTexture = sides[i]
            };
        }
        // Only dirt, stone, wood and leaves get a drop and the other entries stay null;
        // Chunk.EditVoxel spawns drops only for these ids and turns grass into dirt first.
        world.itemDrops = new GameObject[10];
        foreach (byte id in new byte[] { 1, 3, 5, 9 })
        {
            // Each drop is an inactive root with a 0.3 box and a Rigidbody, carrying its block id
            // in BlockPlace.
            GameObject drop = Obj("Drop " + names[id], active: false);
            Add<Rigidbody>(drop);
            Box(drop, 0.3f, 0.3f, 0.3f);
            Add<BlockPlace>(drop).blockType = id;
            world.itemDrops[id] = drop;
        }
        world.audioClips = new AudioClip[5];
        string[] clips = { "block hit", "enemy hit", "thud", "player hurt", "footstep" };
        for (int i = 0; i < 5; i++)
        {
            // Each clip is 22050 mono samples at 44100 Hz, half a second; the order matters, as
            // PlayerController plays index 3 when hurt.
            world.audioClips[i] = AudioClip.Create(clips[i], 22050, 1, 44100, false);
        }
        world.sun = Obj("Sun", world.transform).transform;
        Obj("Interpolation").AddComponent<InterpolationController>();

        GameObject player = Obj("Player");
        world.player = player;
        // The 0.6 x 1.8 x 0.6 box is centered 0.9 up, so it spans from the feet at the transform
        // to 1.8 above, the same box PlayerController.Solid tests.
        Box(player, 0.6f, 1.8f, 0.6f, "Player").center = new Vector3(0, 0.9f, 0);
        PlayerController pc = player.AddComponent<PlayerController>();
        pc.world = world;
        // The camera sits 1.6 above the feet; PlayerController.Throw uses that height to clear the
        // box.
        pc.cam = Obj("Camera", player.transform, 0, 1.6f).AddComponent<Camera>();
        pc.blockHitParticle = Obj("Particles", active: false);
        // Seven entries per array, one per hotbar slot: slot 0 deals 1 and is the only one that
        // breaks blocks, slot 1 deals 4, and slots 2, 3, 4 and 6 throw dirt, wood, stone and
        // leaves.
        pc.itemDamage = new[] { 1, 4, 0, 0, 0, 0, 0 };
        pc.canBreak = new[] { true, false, false, false, false, false, false };
        pc.itemBlocks = new byte[] { 0, 0, 1, 5, 3, 0, 9 };
        pc.itemCount = new int[7];
        // The weapon floats without gravity; PlayerController.FixedUpdate moves it by velocity
        // each physics step, and its Attack and BlockBreak scripts point back to the player.
        GameObject weapon = Obj("Weapon", player.transform, 0.4f, 1.2f, 0.6f);
        pc.weapon = Add<Rigidbody>(weapon);
        pc.weapon.useGravity = false;
        Box(weapon, 0.2f, 0.2f, 0.6f);
        Add<Attack>(weapon).player = pc;
        weapon.GetComponent<Attack>().particlePrefab = pc.blockHitParticle;
        Add<BlockBreak>(weapon).player = pc;

        // The spawner is a child of the player, so it moves with it.
        MobSpawner spawner = Obj("MobSpawner", player.transform).AddComponent<MobSpawner>();
        spawner.world = world;
        spawner.enemyPrefab = Zombie();

        HeartCounter hud = Obj("HeartCounter").AddComponent<HeartCounter>();
        hud.fullHeart = new Sprite { name = "full" };
        hud.halfHeart = new Sprite { name = "half" };
        hud.emptyHeart = new Sprite { name = "empty" };
        // Ten hearts 20 apart, then seven slots 50 apart and 40 below, each slot with its own
        // counter.
        hud.hearts = new Image[10];
        hud.hotbarSlots = new Image[7];
        hud.counters = new TextMeshProUGUI[7];
        for (int i = 0; i < 10; i++)
        {
            hud.hearts[i] = Obj("Heart", hud.transform, i * 20).AddComponent<Image>();
        }
        for (int i = 0; i < 7; i++)
        {
            hud.hotbarSlots[i] = Obj("Slot", hud.transform, i * 50, -40).AddComponent<Image>();
            hud.counters[i] = Obj("Counter", hud.hotbarSlots[i].transform).AddComponent<TextMeshProUGUI>();
        }
        hud.hotbarSelect = Obj("Selector", hud.transform).AddComponent<Image>();
        pc.heartCounter = hud;
        // The game-over screen stays inactive until PlayerController.TakeDamage brings health to
        // zero.
        pc.gameOverScreen = Obj("GameOver", active: false);
        pc.gameOverScreen.AddComponent<GameOverScreen>();
    }

    // The zombie prefab: a body with two IK legs (thigh, knee, foot), their targets and poles, and a head.
    static GameObject Zombie()
    {
        // The body is an inactive root cloned as a prefab; its Box comes after Add<Rigidbody>, so
        // the tag ends as Enemy.
        GameObject body = Obj("Zombie", active: false);
        Rigidbody rb = Add<Rigidbody>(body);
        rb.mass = 5;
        Box(body, 0.6f, 0.8f, 0.4f, "Enemy");
        body.AddComponent<ZombieController>();
        BasicIKController controller = body.AddComponent<BasicIKController>();
        GameObject head = Obj("Head", body.transform, 0, 0.65f);
        // The head's Rigidbody is kinematic and sits 0.65 above the body's origin.
        controller.headRb = Add<Rigidbody>(head);
        controller.headRb.isKinematic = true;
        Box(head, 0.45f, 0.45f, 0.45f, "Enemy");
        ZombieIK[] feet = new ZombieIK[2];
        for (int side = 0; side < 2; side++)
        {
            // The left leg is built first at x -0.2, the right at 0.2.
            float x = side == 0 ? -0.2f : 0.2f;
            GameObject[] leg = new GameObject[3];
            Transform parent = body.transform;
            for (int i = 0; i < 3; i++)
            {
                // Each segment is a child of the one before: the thigh hangs 0.4 below the body at
                // the leg's x, the knee and foot each 0.45 below their parent.
                leg[i] = Obj(i == 0 ? "Thigh" : i == 1 ? "Knee" : "Foot", parent, i == 0 ? x : 0, i == 0 ? -0.4f : -0.45f);
                Add<Rigidbody>(leg[i]).isKinematic = true;
                Box(leg[i], 0.2f, 0.45f, 0.2f, "Enemy").center = new Vector3(0, -0.2f, 0);
                // Each joint links to its parent's Rigidbody, the body's for the thigh and the
                // previous segment's otherwise, so a parent needs its Rigidbody before the child's
                // joint is made.
                leg[i].AddComponent<CharacterJoint>().connectedBody = parent.GetComponent<Rigidbody>();
                parent = leg[i].transform;
            }
            ZombieIK ik = feet[side] = leg[2].AddComponent<ZombieIK>();
            // Goal and pole are children of the body, not the leg, so moving the leg does not move
            // them: the goal sits 1.3 below and 0.2 ahead, the pole 0.8 below and 1 ahead.
            ik.goal = Obj("Target", body.transform, x, -1.3f, 0.2f).transform;
            ik.pole = Obj("Pole", body.transform, x, -0.8f, 1).transform;
            ik.leftLeg = side == 0;
            ik.mainRb = rb;
            // The BreakableLimb on the thigh gets all three segments, the knee and foot under two
            // fields each.
            BreakableLimb limb = leg[0].AddComponent<BreakableLimb>();
            limb.ik = ik;
            limb.other = limb.limb2 = leg[1];
            limb.third = limb.limb3 = leg[2];
            limb.limb1 = leg[0];
            if (side == 0)
            {
                controller.leftLegSegments = leg;
            }
            else
            {
                controller.rightLegSegments = leg;
            }
        }
        // Each foot refers to the other, which only works once both legs exist.
        feet[0].oppositeLeg = feet[1].transform;
        feet[1].oppositeLeg = feet[0].transform;
        return body;
    }
}
