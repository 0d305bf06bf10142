using UnityEngine;

public static class VoxelData
{
    public const int chunkWidth = 16;
    public const int chunkHeight = 64;
    public const int worldSizeInChunks = 10;
    // The atlas is 4x4 blocks, so one block spans a quarter of it.
    public const int textureAtlasSizeBlocks = 4;
    public const float normalizedBlockTextureSize = 1f / textureAtlasSizeBlocks;

    // Set by the menu; these defaults apply to a game started without it.
    public static float mouseSens = 1f;
    public static int startLoadChunks = 2;
    public static int viewDistanceChunks = 4;
    public static bool useThreading;
    public static bool alwaysDay;
    public static bool spawnWithSword;
    public static bool invulnerable;
    public static bool spawnZombies = true;
    public static int seed;

    public static readonly Vector3[] voxelVerts =
    {
        new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0),
        new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 1, 1), new Vector3(0, 1, 1)
    };

    // back, front, top, bottom, left, right
    public static readonly Vector3[] faceChecks =
    {
        new Vector3(0, 0, -1), new Vector3(0, 0, 1), new Vector3(0, 1, 0),
        new Vector3(0, -1, 0), new Vector3(-1, 0, 0), new Vector3(1, 0, 0)
    };

    // Corners of each face as seen from outside: bottom-left, top-left, bottom-right, top-right,
    // so triangles 0-1-2 and 2-1-3 turn clockwise.
    public static readonly int[,] voxelTris =
    {
        { 0, 3, 1, 2 }, { 5, 6, 4, 7 }, { 3, 7, 2, 6 }, { 1, 5, 0, 4 }, { 4, 7, 0, 3 }, { 1, 2, 5, 6 }
    };
}
