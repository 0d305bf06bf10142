using UnityEngine;

public class ZombieController : MonoBehaviour
{
    public int health = 10;
    float hitCooldown;

    void Start()
    {
        // Counts zombies alive in the scene. The inactive prefab never starts, so it is not
        // counted.
        MobSpawner.mobCount++;
    }

    void OnDestroy()
    {
        MobSpawner.mobCount--;
    }

    public bool TakeDamage(int amount)
    {
        // Returns false for a dead zombie, so hits on a corpse can be told apart.
        if (health <= 0) return false;
        health -= amount;
        if (health <= 0)
        {
            foreach (BreakableLimb limb in GetComponentsInChildren<BreakableLimb>())
                limb.Break();
            GetComponent<BasicIKController>().enabled = false;
            // The body stays for 10 seconds after death.
            Destroy(gameObject, 10);
        }
        return true;
    }

    void Update()
    {
        hitCooldown -= Time.deltaTime;
        if (health <= 0 || hitCooldown > 0) return;
        GameObject player = World.GetWorld().player;
        Vector3 d = player.transform.position - transform.position;
        // Hits within 1.5 horizontally and 2 vertically, at most once a second.
        if (new Vector2(d.x, d.z).magnitude < 1.5f && Mathf.Abs(d.y) < 2)
        {
            player.GetComponent<PlayerController>().TakeDamage(1);
            hitCooldown = 1;
        }
    }
}
