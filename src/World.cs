/*
 * Keeps every loaded chunk by coordinate, makes terrain from noise shifted by the seed, and loads
 * chunks in a square around the player. Start places the player at the center and loads a small
 * area without threads; Update loads the view distance each time the player changes chunk and
 * meshes any chunk whose blocks are ready. Block queries use a loaded, populated chunk and
 * otherwise regenerate the terrain, so unloaded places still answer. Awake stores the instance
 * that GetWorld returns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class World : MonoBehaviour
{
    public GameObject player;
    public Material material;
    public BlockType[] blockTypes;
    public GameObject[] itemDrops;
    public AudioClip[] audioClips;
    public Transform sun;
    public Dictionary<ChunkCoord, Chunk> chunks = new Dictionary<ChunkCoord, Chunk>();
    public float offset;

    static World instance;
    ChunkCoord playerChunk;
    List<Chunk> toMesh = new List<Chunk>();

    public static World GetWorld()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        // The seed fixes an offset from 0 up to 1000, so one seed gives the same terrain.
        offset = (float)new System.Random(VoxelData.seed).NextDouble() * 1000;
    }

    void Start()
    {
        int c = VoxelData.worldSizeInChunks * VoxelData.chunkWidth / 2;
        // The center is 10 * 16 / 2 = 80, so the player starts at (80.5, h + 1, 80.5), standing on
        // the surface block.
        player.transform.position = new Vector3(c + .5f, GetTerrainHeight(new Vector2(c, c)) + 1, c + .5f);
        playerChunk = CoordOf(player.transform.position);
        Load(VoxelData.startLoadChunks, false);
    }

    void Update()
    {
        ChunkCoord c = CoordOf(player.transform.position);
        if (!c.Equals(playerChunk))
        {
            playerChunk = c;
            Load(VoxelData.viewDistanceChunks, VoxelData.useThreading);
        }
        MeshPopulated();
        // A day takes 4 minutes from noon (90: straight down).
        sun.rotation = Quaternion.Euler(VoxelData.alwaysDay ? 90 : 90 + Time.time * 1.5f, -30, 0);
    }

    void Load(int d, bool threaded)
    {
        // A square of (2d + 1)² coordinates, 25 for d = 2; coordinates outside the world or
        // already loaded are skipped.
        for (int x = playerChunk.x - d; x <= playerChunk.x + d; x++)
            for (int z = playerChunk.z - d; z <= playerChunk.z + d; z++)
            {
                ChunkCoord c = new ChunkCoord(x, z);
                if (!IsVoxelInWorld(new Vector3(x, 0, z) * VoxelData.chunkWidth) || chunks.ContainsKey(c))
                    continue;
                // The chunk enters the dictionary and the mesh list before its blocks exist, so it
                // is not loaded twice and is meshed once Populate finishes.
                Chunk chunk = chunks[c] = new Chunk(c, this);
                toMesh.Add(chunk);
                if (threaded)
                    Task.Run(chunk.Populate);
                else
                    chunk.Populate();
            }
        MeshPopulated();
    }

    void MeshPopulated()
    {
        // Going backward lets RemoveAt drop an entry without skipping the next; chunks still
        // populating wait for a later call.
        for (int i = toMesh.Count - 1; i >= 0; i--)
            if (toMesh[i].isVoxelMapPopulated)
            {
                toMesh[i].UpdateChunk();
                toMesh.RemoveAt(i);
            }
    }

    static ChunkCoord CoordOf(Vector3 pos)
    {
        // Flooring keeps negative positions apart: x = -1 gives chunk -1, not 0.
        return new ChunkCoord(Mathf.FloorToInt(pos.x / VoxelData.chunkWidth), Mathf.FloorToInt(pos.z / VoxelData.chunkWidth));
    }

    public Chunk GetChunkFromVec(Vector3 pos)
    {
        // Null when the chunk is not loaded.
        chunks.TryGetValue(CoordOf(pos), out Chunk c);
        return c;
    }

    // Thread-safe.
    public int GetTerrainHeight(Vector2 xz)
    {
        // Flooring x and z gives every point of one column the same height.
        return Mathf.FloorToInt(20 + 20 * Noise.Get2DPerlin(new Vector2(Mathf.Floor(xz.x), Mathf.Floor(xz.y)), offset, 0.3f));
    }

    // The generated block at y in a column whose surface is at h.
    public static byte GenerateVoxel(int y, int h)
    {
        // Example with h = 25: y 0 is bedrock, 1 to 21 stone, 22 to 24 dirt, 25 grass, and above
        // that air.
        return (byte)(y == 0 ? 4 : y > h ? 0 : y == h ? 2 : y >= h - 3 ? 1 : 3);
    }

    public byte GetVoxel(Vector3 pos, bool generate)
    {
        // Any place outside the world reads as air.
        if (!IsVoxelInWorld(pos))
            return 0;
        // With generate true the chunks are ignored, so the answer is plain terrain without trees
        // or edits; an unloaded or unpopulated chunk gives the same.
        Chunk c = generate ? null : GetChunkFromVec(pos);
        if (c != null && c.isVoxelMapPopulated)
            return c.voxelMap[(int)pos.x % VoxelData.chunkWidth, (int)pos.y, (int)pos.z % VoxelData.chunkWidth];
        return GenerateVoxel((int)pos.y, GetTerrainHeight(new Vector2(pos.x, pos.z)));
    }

    public bool CheckForVoxel(Vector3 pos)
    {
        return blockTypes[GetVoxel(pos, false)].isSolid;
    }

    public bool IsVoxelInWorld(Vector3 pos)
    {
        const int size = VoxelData.worldSizeInChunks * VoxelData.chunkWidth;
        // The world spans 0 to 160 on x and z and 0 to 64 in height.
        return pos.x >= 0 && pos.x < size && pos.y >= 0 && pos.y < VoxelData.chunkHeight && pos.z >= 0 && pos.z < size;
    }
}

[System.Serializable]
public class BlockType
{
    public string blockName;
    public bool isSolid;
    public int backFaceTexture, frontFaceTexture, topFaceTexture, bottomFaceTexture, leftFaceTexture, rightFaceTexture;

    // Faces in the order of VoxelData.faceChecks.
    public int GetTextureID(int faceIndex)
    {
        // Any index past 4 gives the right face.
        return faceIndex switch
        {
            0 => backFaceTexture,
            1 => frontFaceTexture,
            2 => topFaceTexture,
            3 => bottomFaceTexture,
            4 => leftFaceTexture,
            _ => rightFaceTexture
        };
    }
}
