/*
 * Spawns enemies around this object on a fixed-step timer while spawning is enabled and the static
 * mobCount is below maxMobs.
 */
using UnityEngine;

public class MobSpawner : MonoBehaviour
{
    public World world;
    public GameObject enemyPrefab;
    public float timeUntilSpawn = 1f;

    public static int mobCount = 0;
    public static int maxMobs = 20;
    private void FixedUpdate()
    {
        if (!VoxelData.spawnZombies)
        {
            return;
        }
        if(maxMobs <= mobCount)
        {
            return;
        }
        if(timeUntilSpawn > 0f)
        {
            timeUntilSpawn -= Time.fixedDeltaTime;
        } else
        {
            // The first spawn comes after 1 second by default and later ones every 5; the timer
            // pauses at the cap.
            timeUntilSpawn = 5f;
            SpawnMob();
        }        
    }

    void SpawnMob()
    {        
        // Random XZ direction times an integer distance from 5 to 19, since the int Range excludes
        // 20.
        Vector2 pos = Random.insideUnitCircle.normalized * Random.Range(5, 20) + new Vector2(transform.position.x, transform.position.z);
        Instantiate(enemyPrefab, new Vector3(pos.x, world.GetTerrainHeight(pos) + 2, pos.y), Quaternion.identity);
    }
}
