// One test a job of the design's list, through the example's scenes and the stand-in's frame loop,
// then the rules they rest on.
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class GameTests
{
    PlayerController pc;
    /// <summary>
    /// Looked up on each use, so after every Play it gives the world of the game just started;
    /// LandComesFromTheSeed starts three games in one test.
    /// </summary>
    World world => World.GetWorld();

    /// <summary>
    /// xUnit builds a new instance for each test, so this resets the static settings before every
    /// test; without it, a seed, a flag or the mob limit set by one test would carry into the next.
    /// </summary>
    public GameTests()
    {
        VoxelData.useThreading = VoxelData.alwaysDay = VoxelData.spawnWithSword = VoxelData.invulnerable = VoxelData.spawnZombies = false;
        VoxelData.startLoadChunks = VoxelData.viewDistanceChunks = 2;
        VoxelData.mouseSens = 1;
        VoxelData.seed = 0;
        MobSpawner.maxMobs = 20;
    }

    /// <summary>
    /// Commands go to Program.Run in order, and only the status of the last comes back; with no
    /// commands the result is null.
    /// </summary>
    static string Run(params string[] commands)
    {
        string status = null;
        foreach (string command in commands)
        {
            status = Program.Run(command);
        }
        return status;
    }

    /// <summary>
    /// One frame leaves the splash scene (scene 0 becomes scene 1 in SplashAdvancesToMenu); the
    /// second frame runs inside the menu.
    /// </summary>
    static void Menu()
    {
        Program.Start();
        Run("frames 2");
    }

    /// <summary>
    /// Settings are sent in the menu before Play, so the game starts with them; the player is
    /// looked up only after the two frames that follow.
    /// </summary>
    void Play(params string[] settings)
    {
        Menu();
        Run(settings.Append("send Menu Play").Append("frames 2").ToArray());
        pc = Object.FindObjectOfType<PlayerController>();
    }

    // Turns the view onto a point with the mouse.
    void Aim(Vector3 target)
    {
        Vector3 d = target - pc.cam.transform.position, f = pc.cam.transform.forward;
        // Yaw is the turn between the target direction and the camera's forward in the x-z plane,
        // from atan2(x, z) of each.
        float yaw = Mathf.Atan2(d.x, d.z) - Mathf.Atan2(f.x, f.z);
        // Pitch is measured as positive downward, from atan2(-y, horizontal length). Example: with
        // the camera level and the target 1 ahead and 1 below, pitch is atan2(1, 1) = 45 degrees.
        float pitch = Mathf.Atan2(-d.y, new Vector2(d.x, d.z).magnitude) - Mathf.Atan2(-f.y, new Vector2(f.x, f.z).magnitude);
        // The downward pitch goes out as a negative mouse y. The values are taken as degrees,
        // which holds at sensitivity 1 as the constructor sets;
        // PlayerWalksJumpsLooksAndChoosesASlot shows "mouse 45 -15" turning 90 and 30 degrees at
        // sensitivity 2.
        Run(FormattableString.Invariant($"mouse {yaw * Mathf.Rad2Deg} {-pitch * Mathf.Rad2Deg}"), "frames 1");
    }

    /// <summary>
    /// Sources are checked after every single frame, because a played sound's AudioSource goes away
    /// again (none is left 31 frames after the hurt sound), so one check at the end could miss it.
    /// </summary>
    static bool Heard(string clip, int frames)
    {
        bool heard = false;
        for (int i = 0; i < frames; i++)
        {
            Run("frames 1");
            heard |= Object.FindObjectsOfType<AudioSource>().Any(a => a.clip.name == clip);
        }
        return heard;
    }

    /// <summary>
    /// The prefab goes dz along z from the player, 2 above the terrain height of that column.
    /// </summary>
    GameObject Zombie(float dz)
    {
        Vector3 p = pc.transform.position + new Vector3(0, 0, dz);
        GameObject prefab = Object.FindObjectOfType<MobSpawner>().enemyPrefab;
        return Object.Instantiate(prefab, new Vector3(p.x, world.GetTerrainHeight(new Vector2(p.x, p.z)) + 2, p.z), Quaternion.identity);
    }

    [Fact]
    public void SplashAdvancesToMenu()
    {
        Program.Start();
        Assert.Equal("scene 0", Program.Status());
        Assert.Equal("scene 1", Run("frames 1"));
    }

    [Fact]
    public void MenuPlayStartsGameAndQuitQuits()
    {
        Play();
        Assert.StartsWith("scene 2", Program.Status());
        // Menu starts the program again, so Quit is sent from a fresh menu rather than from the
        // running game.
        Menu();
        Run("send Menu Quit");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void SettingsApplyOnConfirm()
    {
        Menu();
        MainMenuScript settings = GameObject.Find("Settings").GetComponent<MainMenuScript>();
        Assert.Equal(new[] { "1280 x 720", "1920 x 1080", "2560 x 1440" }, settings.resDrop.options.Select(o => o.text));
        Run("send Sensitivity value 2.5", "send Distance value 3.7", "send Volume value -20", "send Resolution value 0",
            "send Fullscreen isOn false", "send Settings SetThreading true", "send Settings SetAlwaysDay true",
            "send Settings SetStartWithGun true", "send Settings SetInvincible true", "send Settings SetSpawn true", "send Settings SetSeed hello");
        // Before confirmation the labels change but VoxelData.mouseSens stays 1; a distance of 3.7
        // shows as "3".
        Assert.Equal(("2.5", "3", 1f), (settings.sensText.text, settings.distText.text, VoxelData.mouseSens));
        Run("send Settings ConfirmSettings");
        settings.mixer.GetFloat("Volume", out float volume);
        // One distance setting sets both the chunks loaded at start and the view distance.
        Assert.Equal((2.5f, 3, 3, -20f), (VoxelData.mouseSens, VoxelData.startLoadChunks, VoxelData.viewDistanceChunks, volume));
        Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.True(VoxelData.useThreading && VoxelData.alwaysDay && VoxelData.spawnWithSword && VoxelData.invulnerable && VoxelData.spawnZombies);
        // string.GetHashCode can differ between .NET processes, so this comparison holds only
        // within the same run.
        Assert.Equal("hello".GetHashCode(), VoxelData.seed);
    }

    [Fact]
    public void LandComesFromTheSeed()
    {
        Func<string, int[]> land = seed =>
        {
            Play("send Settings SetSeed " + seed);
            // Forty heights along z = 80, every 4 units in x from 0 to 156, form the land's
            // fingerprint for a seed.
            return Enumerable.Range(0, 40).Select(i => world.GetTerrainHeight(new Vector2(i * 4, 80))).ToArray();
        };
        int[] one = land("one");
        // This world is the one from seed "one"; id 4 is expected at the bottom layer
        // (BedrockIsNeverBroken treats it as bedrock), and id 5 is the wood that the tree test
        // cuts.
        Assert.Equal(4, world.GetVoxel(new Vector3(70, 0, 70), false));
        Assert.Contains(world.chunks.Values, c => c.voxelMap.Cast<byte>().Contains((byte)5));
        GameObject chunk = GameObject.Find("Chunk 5 5");
        Mesh mesh = chunk.GetComponent<MeshFilter>().mesh;
        Assert.Same(mesh, chunk.GetComponent<MeshCollider>().sharedMesh);
        Assert.NotEmpty(mesh.triangles);
        Assert.All(mesh.uv, uv => Assert.True(uv.x >= 0 && uv.x <= 1 && uv.y >= 0 && uv.y <= 1));
        Assert.Equal(one, land("one"));
        Assert.NotEqual(one, land("two"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ChunksAppearAsThePlayerWalks(bool threading)
    {
        Play("send Settings SetThreading " + threading);
        // A view distance of 2 gives a 5 by 5 square of chunks around the player.
        Assert.Equal(25, world.chunks.Count);
        Run("key S 30", "key Space 30", "frames 30");
        // The loop waits up to 300 frames until every chunk's voxel map is filled; with threading
        // this can take longer than the walk itself.
        for (int i = 0; i < 300 && world.chunks.Values.Any(c => !c.isVoxelMapPopulated); i++)
        {
            Run("frames 1");
        }
        Run("frames 1");
        // Walking backwards adds one new row of 5 chunks: 25 + 5 = 30. One extra frame runs before
        // the mesh colliders are counted.
        Assert.Equal(30, world.chunks.Count);
        Assert.Equal(30, Object.FindObjectsOfType<MeshCollider>().Count(c => c.sharedMesh != null));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SunTurnsUnlessAlwaysDay(bool alwaysDay)
    {
        Play("send Settings SetAlwaysDay " + alwaysDay);
        Vector3 before = world.sun.forward;
        Run("frames 120");
        // A turn under 0.01 degree in 120 frames counts as a still sun.
        Assert.Equal(alwaysDay, Vector3.Angle(before, world.sun.forward) < 0.01f);
    }

    [Fact]
    public void PlayerWalksJumpsLooksAndChoosesASlot()
    {
        Play("send Sensitivity value 2", "send Settings ConfirmSettings");
        Vector3 start = pc.transform.position;
        // At sensitivity 2 this is a 90 degree turn to +x and a 30 degree look down, so forward.y
        // is -sin 30 = -0.5.
        Run("mouse 45 -15", "frames 1");
        Assert.True(Vector3.Distance(pc.transform.forward, Vector3.right) < 0.01f);
        Assert.True(Mathf.Abs(pc.cam.transform.forward.y + 0.5f) < 0.01f);
        Run("key W 30", "key Space 30", "frames 60");
        // After the turn, W moves the player along +x.
        Assert.True(pc.transform.position.x - start.x > 1.5f);
        float y = pc.transform.position.y;
        Run("key Space", "frames 10");
        Assert.True(pc.transform.position.y > y + 0.5f);
        Run("key Alpha3", "frames 1");
        // Alpha3 picks the third slot, whose index is 2 from zero; the select frame must sit on
        // that slot.
        Assert.Equal(2, pc.currItem);
        Assert.Equal(pc.heartCounter.hotbarSlots[2].transform.position, pc.heartCounter.hotbarSelect.transform.position);
    }

    [Fact]
    public void FistSwingCutsATreeThatFalls()
    {
        Play();
        // i is read as x = 40 + i / 4800, y = i / 80 % 60 and z = 40 + i % 80, covering x and z 40
        // to 119 and y 0 to 59; the first wood voxel (5) that stands on grass (2) is a trunk base.
        Vector3 trunk = Enumerable.Range(0, 80 * 80 * 60).Select(i => new Vector3(40 + i / 4800, i / 80 % 60, 40 + i % 80))
            .First(p => world.GetVoxel(p, false) == 5 && world.GetVoxel(p + Vector3.down, false) == 2);
        // The player stands one block west of the trunk, halfway into its z cell, and then aims at
        // the centre of the voxel.
        pc.transform.position = trunk + new Vector3(-1, 0, 0.5f);
        Run("frames 5");
        Aim(trunk + Vector3.one * 0.5f);
        Run("key Mouse0", "frames 10");
        Assert.Equal(0, world.GetVoxel(trunk, false));
        // The drop keeps the broken block's id.
        Assert.Equal(5, Object.FindObjectOfType<BlockPlace>().blockType);
        // Cutting the base leaves exactly one loose piece: the tree above it.
        LateActivate tree = Object.FindObjectsOfType<LateActivate>().Single();
        // The player steps out from under the leaves.
        pc.transform.position += new Vector3(-4, 4, 0);
        // The thud must come within 90 frames, and by then the tree must have fallen below y =
        // -0.5.
        Assert.True(Heard("thud", 90));
        Assert.True(tree.transform.position.y < -0.5f);
    }

    [Fact]
    public void BedrockIsNeverBroken()
    {
        Play();
        // Half a block under the player's position is the voxel it stands on; it is turned into id
        // 4 first.
        Vector3 p = pc.transform.position + Vector3.down * 0.5f;
        world.GetChunkFromVec(p).EditVoxel(p, 4);
        Aim(p + Vector3.up * 0.5f);
        Run("key Mouse0", "frames 10");
        Assert.Equal(4, world.GetVoxel(p, false));
        // A hit on id 4 leaves the block in place, makes no drop and only plays the hit sound.
        Assert.Empty(Object.FindObjectsOfType<BlockPlace>());
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip.name == "block hit");
    }

    // A bar of blocks in the air, cut loose by breaking its end.
    LateActivate Bar(params byte[] ids)
    {
        Vector3 p = new Vector3(pc.transform.position.x, 60, pc.transform.position.z);
        // At height 60 above the player, ids.Length blocks are laid along +x, followed by one
        // block of id 3 at the end.
        for (int i = 0; i <= ids.Length; i++)
        {
            world.GetChunkFromVec(p).EditVoxel(p + Vector3.right * i, i < ids.Length ? ids[i] : (byte)3);
        }
        // Setting the end block to air with this overload cuts the rest loose as a single piece.
        world.GetChunkFromVec(p).EditVoxel(p + Vector3.right * ids.Length, 0, Vector3.zero, p);
        return Object.FindObjectsOfType<LateActivate>().Single();
    }

    [Fact]
    public void BreakingALoosePieceSplitsIt()
    {
        Play();
        LateActivate bar = Bar(3, 3, 3);
        // The second box collider's centre, turned into world space, is the middle block of the
        // three.
        bar.chunk.DestroyVoxel(bar.transform.TransformPoint(bar.GetComponents<BoxCollider>()[1].center), Vector3.zero, Vector3.zero);
        Run("frames 1");
        // Removing the middle leaves two pieces of one block each.
        Assert.Equal(new[] { 1, 1 }, Object.FindObjectsOfType<LateActivate>().Select(l => l.GetComponents<BoxCollider>().Length));
    }

    [Fact]
    public void LoosePieceMeshTakesAtlasUVs()
    {
        Play();
        Vector2[] uv = Bar(5).chunk.meshFilter.mesh.uv;
        // Wood: sides id 5 (row 1, column 1), top id 6 (row 1, column 2); rows count from the atlas top.
        Assert.Equal(new Vector2(0.25f, 0.5f), uv[0]);
        // Tiles are 0.25 wide, four to a row, so id 6 is row 1, column 2: u runs 0.5 to 0.75 and v
        // runs 1 - 2 * 0.25 = 0.5 to 0.75.
        Assert.Equal(new[] { new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.75f), new Vector2(0.75f, 0.5f), new Vector2(0.75f, 0.75f) }, uv.Skip(8).Take(4));
    }

    [Fact]
    public void DropNearThePlayerIsPickedUp()
    {
        Play();
        GameObject drop = Object.Instantiate(world.itemDrops[5], pc.transform.position + new Vector3(1, 2, 0), Quaternion.identity);
        drop.GetComponent<BlockPlace>().canPickUp = true;
        Run("frames 90");
        // The drop from itemDrops[5] is expected to count in itemCount[3].
        Assert.Equal(1, pc.itemCount[3]);
        // Unity-style == null is true once the object has been destroyed, so this checks that the
        // drop was taken away.
        Assert.True(drop == null);
    }

    [Fact]
    public void ThrownBlockIsPlacedWhereItLands()
    {
        Play();
        pc.AddItem(2);
        // The block goes in slot index 2, Alpha3 selects it, the view turns 30 degrees down, and
        // Mouse0 throws it; the count drops to 0 at once.
        Run("key Alpha3", "mouse 0 -30", "frames 1", "key Mouse0", "frames 1");
        Assert.Equal(0, pc.itemCount[2]);
        Run("frames 120");
        Assert.Empty(Object.FindObjectsOfType<BlockPlace>());
        // Dirt of the land lies under grass; a placed block has air above it.
        Vector3 p = pc.transform.position - new Vector3(8, 2, 8);
        // i is read as x = i % 17, y = i / 289 and z = i / 17 % 17, covering a 17 by 8 by 17 block
        // from 8 back, 2 down and 8 to the side of the player.
        Assert.Contains(Enumerable.Range(0, 17 * 17 * 8).Select(i => p + new Vector3(i % 17, i / 289, i / 17 % 17)),
            q => world.GetVoxel(q, false) == 1 && world.GetVoxel(q + Vector3.up, false) == 0);
    }

    [Fact]
    public void ZombiesSpawnOnlyWhenSetAndUpToMaxMobs()
    {
        Play();
        Run("frames 120");
        // spawnZombies is false by default, so no mob may appear.
        Assert.Equal(0, MobSpawner.mobCount);
        MobSpawner.maxMobs = 1;
        // The limit of 1 is set before the new game starts; the constructor puts it back to 20 for
        // the next test.
        Play("send Settings SetSpawn true");
        Run("frames 420");
        Assert.Equal(1, MobSpawner.mobCount);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ZombieWalksToThePlayerAndHitsIt(bool invincible)
    {
        Play("send Settings SetInvincible " + invincible);
        GameObject zombie = Zombie(-5);
        Run("frames 480");
        // Starting 5 units behind along z, the zombie must come within 2 units in 480 frames.
        Assert.True(Vector3.Distance(zombie.transform.position, pc.transform.position) < 2);
        // Full health is 20, so any hit shows unless the player is invincible.
        Assert.Equal(invincible, pc.health == 20);
    }

    [Fact]
    public void SwordHurtsAZombieAndAKillingBlowMakesARagdoll()
    {
        // SetStartWithGun sets the spawnWithSword flag, and Alpha2 then picks slot index 1.
        Play("send Settings SetStartWithGun true", "send Settings SetInvincible true");
        Run("key Alpha2", "frames 1");
        ZombieController zombie = Zombie(-5).GetComponent<ZombieController>();
        for (int i = 0; i < 900 && zombie.health > 0; i++)
        {
            // A swing is started only within 2.1 units of the camera and while currDamage is 0.
            if (Vector3.Distance(pc.cam.transform.position, zombie.transform.position) < 2.1f && pc.currDamage == 0)
            {
                Aim(zombie.transform.position);
                Run("key Mouse0");
            }
            Run("frames 1");
        }
        // The killing blow leaves health at -2.
        Assert.Equal(-2, zombie.health);
        Assert.Contains(Object.FindObjectsOfType<FollowRigidbody>(), f => f.follow.GetComponentInParent<ZombieController>() == zombie);
        // Every breakable limb ends disabled, with its other part unparented and given a
        // non-kinematic Rigidbody.
        Assert.All(zombie.GetComponentsInChildren<BreakableLimb>(), l => Assert.True(!l.enabled && l.other.transform.parent == null && !l.other.GetComponent<Rigidbody>().isKinematic));
        BasicIKController legs = zombie.GetComponent<BasicIKController>();
        Assert.All(legs.leftLegSegments.Concat(legs.rightLegSegments), s => Assert.Null(s.GetComponent<CharacterJointDisabler>()));
    }

    [Fact]
    public void GameOverAtZeroHealthThenRespawnAndQuit()
    {
        Play();
        // 20 damage empties full health; the status of the next frame ends in "game over".
        pc.TakeDamage(20);
        Assert.EndsWith("game over", Run("frames 1"));
        Assert.Contains("health 20 ", Run("send GameOver Respawn", "frames 1"));
        // The player is looked up again, since pc may still point at the player from before the
        // respawn.
        Object.FindObjectOfType<PlayerController>().TakeDamage(20);
        Assert.Equal("scene 1", Run("send GameOver Quit", "frames 1"));
    }

    [Fact]
    public void SoundsPlayAtTheirPoints()
    {
        Play();
        pc.TakeDamage(1);
        AudioSource hurt = Object.FindObjectsOfType<AudioSource>().Single();
        // The hurt sound is placed at the player's position.
        Assert.Equal(("player hurt", pc.transform.position), (hurt.clip.name, hurt.transform.position));
        Run("frames 31");
        // After 31 frames the hurt sound's source is gone.
        Assert.Empty(Object.FindObjectsOfType<AudioSource>());
        // A zombie 3 units behind the player must be heard stepping within 120 frames.
        Zombie(-3);
        Assert.True(Heard("footstep", 120));
    }

    [Fact]
    public void MoveCarriesItsObjectForward()
    {
        Menu();
        GameObject arrow = new GameObject("Arrow");
        // A 90 degree yaw points forward along +x.
        arrow.transform.rotation = Quaternion.Euler(0, 90, 0);
        arrow.AddComponent<Move>();
        Run("frames 60");
        // 60 frames take it 10 units along +x.
        Assert.True(Vector3.Distance(arrow.transform.position, new Vector3(10, 0, 0)) < 0.01f);
    }

    [Fact]
    public void HeartsShowFullHalfAndEmpty()
    {
        Play();
        pc.heartCounter.UpdateHealth(5);
        // Health 5 shows as 2 full hearts, 1 half and 7 empty out of 10, so each heart holds 2
        // points.
        Assert.Contains("hearts full,full,half,empty,empty,empty,empty,empty,empty,empty ", Program.Status());
    }

    [Theory]
    [InlineData(1.5f, 1.5f)]
    [InlineData(5, 2)]
    public void IKReachesAGoalWithinReachAndStretchesTowardOneBeyond(float distance, float reach)
    {
        Menu();
        GameObject hip = new GameObject("Hip");
        // The chain is built under an inactive hip and activated only after the goal is placed, so
        // the IK component first runs with its goal already set.
        hip.SetActive(false);
        Transform bone = hip.transform;
        for (int i = 0; i < 3; i++)
        {
            Transform next = new GameObject("Bone").transform;
            next.SetParent(bone);
            // The first bone sits at the hip and the next two are each 1 below their parent, so
            // the chain reaches 2 from the origin.
            next.localPosition = i == 0 ? Vector3.zero : Vector3.down;
            bone = next;
        }
        BasicIKThing ik = bone.gameObject.AddComponent<BasicIKThing>();
        Vector3 direction = new Vector3(0.6f, -0.8f, 0);
        ik.goal = new GameObject("Goal").transform;
        // The direction (0.6, -0.8, 0) has length 1, so the goal lies exactly at the given
        // distance.
        ik.goal.position = direction * distance;
        hip.SetActive(true);
        Run("frames 120");
        // A goal at 1.5 is within the reach of 2, so the tip reaches it; a goal at 5 is beyond it,
        // so the tip stretches to 2 along the direction, at (1.2, -1.6, 0).
        Assert.True(Vector3.Distance(bone.position, direction * reach) < 0.01f);
    }
}
