/*
 * Moves the player from input each frame: mouse look, walking and jumping stopped by the world's
 * solid blocks, hotbar choice with keys 1 to 7, and an attack that either swings the held item or
 * throws a block. The weapon's Rigidbody is steered each physics step toward a rest point or,
 * during a swing, a point ahead of the view. Health and item counts go to the HeartCounter
 * whenever they change, and at zero health the game-over screen shows and this component disables
 * itself.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public World world;
    public Camera cam;
    public HeartCounter heartCounter;
    public GameObject gameOverScreen;
    public Rigidbody weapon;
    public GameObject blockHitParticle;
    public bool[] canBreak;
    public int[] itemDamage;
    public byte[] itemBlocks;
    /// <summary>
    /// Indexed by hotbar slot, 0 to 6.
    /// </summary>
    public int[] itemCount = new int[7];
    public int health = 20;
    public int currItem;
    public int currDamage;
    public float hitTime;

    float pitch;
    float yVel;
    float swing;
    bool grounded;

    void Start()
    {
        if (VoxelData.spawnWithSword) itemCount[1] = 1;
        heartCounter.UpdateHealth(health);
        heartCounter.UpdateItemCounters(itemCount);
        heartCounter.SetHotbarSlot(currItem);
    }

    void Update()
    {
        // Yaw turns the whole body; pitch turns only the camera and stops at 90 up or down.
        transform.rotation *= Quaternion.Euler(0, Input.GetAxis("Mouse X") * VoxelData.mouseSens, 0);
        pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * VoxelData.mouseSens, -90, 90);
        cam.transform.localRotation = Quaternion.Euler(pitch, 0, 0);

        // A jump sets 7 upward only from the ground; otherwise gravity takes 20 per second, down
        // to at most 50.
        yVel = grounded && Input.GetKey(KeyCode.Space) ? 7 : Mathf.Max(yVel - 20 * Time.deltaTime, -50);
        Vector3 d = (transform.right * Input.GetAxis("Horizontal") + transform.forward * Input.GetAxis("Vertical")) * 5 * Time.deltaTime;
        Vector3 p = transform.position;
        // Each axis moves alone and is undone when it would enter a block.
        p.x += d.x;
        if (Solid(p)) p.x -= d.x;
        p.z += d.z;
        if (Solid(p)) p.z -= d.z;
        p.y += yVel * Time.deltaTime;
        grounded = false;
        // Standing still, the player still falls a little each frame, enters the block below and
        // is set back, which keeps grounded true while on the ground.
        if (Solid(p))
        {
            // Falling lands on top of the block the feet entered.
            if (yVel < 0)
            {
                // Example: feet at 10.8 inside the block at 10 end at 11.
                p.y = Mathf.Floor(p.y) + 1;
                grounded = true;
            }
            else p.y -= yVel * Time.deltaTime;
            yVel = 0;
        }
        transform.position = p;

        for (int i = 0; i < 7; i++)
        {
            // KeyCode.Alpha1 + i walks the number keys, so key 1 picks slot 0 and key 7 slot 6.
            if (Input.GetKeyDown(KeyCode.Alpha1 + i))
            {
                currItem = i;
                heartCounter.SetHotbarSlot(i);
            }
        }

        // A new attack starts only once the 0.3-second swing has ended, which also clears the
        // damage and break time.
        if (swing > 0)
        {
            swing -= Time.deltaTime;
            if (swing <= 0)
            {
                currDamage = 0;
                hitTime = 0;
            }
        }
        else if (Input.GetMouseButtonDown(0) && (currItem == 0 || itemCount[currItem] > 0))
        {
            // Slot 0 needs no items; a slot holding a block throws it, others swing with that
            // slot's damage, and hitTime is nonzero only for slots that can break.
            if (itemBlocks[currItem] > 0) Throw();
            else
            {
                swing = 0.3f;
                currDamage = itemDamage[currItem];
                hitTime = canBreak[currItem] ? swing : 0;
            }
        }
    }

    void Throw()
    {
        Vector3 f = cam.transform.forward;
        float e = cam.transform.position.y - transform.position.y;
        // Distance along the view to leave the 0.6 x 1.8 x 0.6 box, plus room for the drop.
        float t = Mathf.Min(0.3f / Mathf.Max(Mathf.Abs(f.x), Mathf.Abs(f.z)), (f.y > 0 ? 1.8f - e : e) / Mathf.Abs(f.y)) + 0.5f;
        // Looking straight ahead, f = (0, 0, 1) gives 0.3 / 1 = 0.3 and e / 0 = infinity, so t =
        // 0.8; looking straight down with the camera 1.6 high gives 1.6 + 0.5 = 2.1.
        GameObject drop = Instantiate(world.itemDrops[itemBlocks[currItem]], cam.transform.position + f * t, cam.transform.rotation);
        drop.GetComponent<Rigidbody>().velocity = f * 10;
        itemCount[currItem]--;
        heartCounter.UpdateItemCounters(itemCount);
    }

    // The box's corners at feet, middle and head height.
    bool Solid(Vector3 p)
    {
        for (int i = 0; i < 12; i++)
        {
            // i % 2 picks x, i % 4 picks z and i / 4 picks height 0, 0.9 or 1.8; i = 5 tests (0.3,
            // 0.9, -0.3).
            if (world.CheckForVoxel(p + new Vector3(i % 2 == 0 ? -0.3f : 0.3f, i / 4 * 0.9f, i % 4 < 2 ? -0.3f : 0.3f)))
                return true;
        }
        return false;
    }

    void FixedUpdate()
    {
        Transform c = cam.transform;
        // Held to the right of the view, clear of the player's box; a swing reaches 2 ahead.
        Vector3 point = swing > 0 ? c.position + c.forward * 2 : c.position + c.forward * 0.6f + c.right * 0.5f - c.up * 0.3f;
        // The velocity covers the gap in one fixed step, and the rotation is copied with no spin,
        // so the weapon stays aligned with the view.
        weapon.velocity = (point - weapon.position) / Time.fixedDeltaTime;
        weapon.angularVelocity = Vector3.zero;
        weapon.transform.rotation = c.rotation;
    }

    public void AddItem(int item)
    {
        itemCount[item]++;
        heartCounter.UpdateItemCounters(itemCount);
    }

    public void TakeDamage(int amount)
    {
        // Damage is ignored while invulnerable or already dead; health stops at 0 instead of going
        // negative.
        if (VoxelData.invulnerable || health <= 0) return;
        health = health > amount ? health - amount : 0;
        heartCounter.UpdateHealth(health);
        SoundManager.PlaySound(world.audioClips[3], transform.position);
        if (health <= 0)
        {
            gameOverScreen.SetActive(true);
            weapon.velocity = Vector3.zero;
            // Disabling stops Update and FixedUpdate, so input and the weapon stop too.
            enabled = false;
        }
    }
}
