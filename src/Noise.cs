/*
 * Samples Mathf.PerlinNoise at a position divided by chunk width, scaled, then offset.
 */
using UnityEngine;

public class Noise : MonoBehaviour
{
    public static float Get2DPerlin(Vector2 position, float offset, float scale)
    {
        return Mathf.PerlinNoise((position.x + .1f) / VoxelData.chunkWidth * scale + offset, (position.y + .1f) / VoxelData.chunkWidth * scale + offset);
    }
}
