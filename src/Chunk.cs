/*
 * Holds the block ids of one 16 x 64 x 16 column of the world, fills them with terrain and trees,
 * and turns the solid blocks into one mesh for drawing and collision. World creates a chunk, calls
 * Populate, possibly on a worker task, and calls UpdateChunk only after isVoxelMapPopulated is
 * set. EditVoxel changes blocks and remeshes every chunk that touches the change. It also moves
 * groups of blocks that reach neither the ground nor the edge of a 64 x 64 area into PhysicsChunk
 * objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class Chunk
{
    const int W = VoxelData.chunkWidth, H = VoxelData.chunkHeight, A = VoxelData.textureAtlasSizeBlocks;
    // The fill's stack pops the last pushed first: down, then sideways, then up.
    static readonly int[] fillOrder = { 2, 0, 1, 4, 5, 3 };

    public ChunkCoord coord;
    public byte[,,] voxelMap = new byte[W, H, W];
    /// <summary>
    /// Set last by Populate, possibly on another thread, and read on the main thread; remeshing
    /// skips a chunk until it is true.
    /// </summary>
    public volatile bool isVoxelMapPopulated;

    World world;
    /// <summary>
    /// World position of the chunk's corner: the coordinate times 16 on x and z.
    /// </summary>
    Vector3 origin;
    MeshFilter meshFilter;
    MeshCollider meshCollider;
    List<Vector3> vertices = new List<Vector3>();
    List<int> triangles = new List<int>();
    List<Vector2> uvs = new List<Vector2>();

    public Chunk(ChunkCoord _coord, World _world)
    {
        coord = _coord;
        world = _world;
        origin = new Vector3(coord.x * W, 0, coord.z * W);
        GameObject go = new GameObject("Chunk " + coord.x + " " + coord.z);
        go.layer = LayerMask.NameToLayer("Ground");
        go.transform.SetParent(world.transform);
        go.transform.position = origin;
        meshFilter = go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().material = world.material;
        meshCollider = go.AddComponent<MeshCollider>();
    }

    // Thread-safe.
    public void Populate()
    {
        // Columns run as x = i / W and z = i % W; for example i = 17 gives x 1, z 1.
        for (int i = 0; i < W * W; i++)
        {
            int x = i / W, z = i % W;
            Vector2 c = new Vector2(origin.x + x, origin.z + z);
            int h = world.GetTerrainHeight(c);
            // Only up to the surface, so leaves of earlier trees stay.
            for (int y = 0; y <= h; y++)
                voxelMap[x, y, z] = World.GenerateVoxel(y, h);
            // A tree on the grass, where it fits inside the chunk.
            float n = Noise.Get2DPerlin(c, world.offset + 500, 7f);
            // Trees need n of at least 0.8 and a column 2 or more from every edge, so the leaves,
            // which reach 2 sideways, stay inside the array.
            if (n < 0.8f || x < 2 || z < 2 || x >= W - 2 || z >= W - 2)
                continue;
            // The trunk rises 4 to 6 blocks above the surface: n = 0.85 gives 85 % 3 = 1, so top =
            // h + 5.
            int top = h + 4 + (int)(n * 100) % 3;
            for (int y = h + 1; y <= top; y++)
                voxelMap[x, y, z] = 5;
            // Leaves fill three layers around the top; the two lower ones take cells with dx² +
            // dz² up to 5, the highest up to 2, and only where the cell is air.
            for (int dy = -1; dy < 2; dy++)
                for (int dx = -2; dx < 3; dx++)
                    for (int dz = -2; dz < 3; dz++)
                        if (dx * dx + dz * dz <= (dy < 1 ? 5 : 2) && voxelMap[x + dx, top + dy, z + dz] == 0)
                            voxelMap[x + dx, top + dy, z + dz] = 9;
        }
        isVoxelMapPopulated = true;
    }

    bool IsSolid(Vector3 p)
    {
        // Outside this chunk's array the world answers, so faces on a border are hidden by the
        // neighbor's blocks, or by generated terrain when the neighbor is not loaded.
        int x = (int)p.x, y = (int)p.y, z = (int)p.z;
        if (x < 0 || x >= W || y < 0 || y >= H || z < 0 || z >= W)
            return world.CheckForVoxel(origin + p);
        return world.blockTypes[voxelMap[x, y, z]].isSolid;
    }

    public void UpdateChunk()
    {
        vertices.Clear();
        triangles.Clear();
        uvs.Clear();
        const float s = VoxelData.normalizedBlockTextureSize;
        for (int n = 0; n < W * H * W; n++)
        {
            // Index n splits into x = n / 1024, y = n / 16 % 64 and z = n % 16; n = 1040 gives (1,
            // 1, 0).
            Vector3 p = new Vector3(n / (H * W), n / W % H, n % W);
            BlockType block = world.blockTypes[voxelMap[(int)p.x, (int)p.y, (int)p.z]];
            // Non-solid blocks make no faces; a solid block gets a face only where the neighbor in
            // that direction is not solid.
            for (int i = 0; i < 6 && block.isSolid; i++)
            {
                if (IsSolid(p + VoxelData.faceChecks[i]))
                    continue;
                int v = vertices.Count;
                for (int k = 0; k < 4; k++)
                    vertices.Add(p + VoxelData.voxelVerts[VoxelData.voxelTris[i, k]]);
                // Four corners per face and two triangles over them, in the order
                // VoxelData.voxelTris gives.
                triangles.AddRange(new[] { v, v + 1, v + 2, v + 2, v + 1, v + 3 });
                // As PhysicsChunk.AddTexture: atlas rows count from the top.
                int t = block.GetTextureID(i);
                // With the 4 x 4 atlas and s = 0.25, id 6 gives u = 2 * 0.25 = 0.5 and w = 1 -
                // 0.25 - 0.25 = 0.5.
                float u = t % A * s, w = 1 - t / A * s - s;
                uvs.AddRange(new[] { new Vector2(u, w), new Vector2(u, w + s), new Vector2(u + s, w), new Vector2(u + s, w + s) });
            }
        }
        Mesh mesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray(), uv = uvs.ToArray() };
        mesh.RecalculateNormals();
        meshFilter.mesh = mesh;
        // The same mesh serves the renderer and the collider, so collision matches the visible
        // faces.
        meshCollider.sharedMesh = mesh;
    }

    // Sets the block at a world position and notes the chunks that show it.
    void Set(Vector3 p, byte id, HashSet<Chunk> dirty)
    {
        // The remainder by W gives the position inside its chunk, which holds because positions in
        // the world are not negative.
        world.GetChunkFromVec(p).voxelMap[(int)p.x % W, (int)p.y, (int)p.z % W] = id;
        // The chunk itself and those of the six neighbors are marked, so a change on a border also
        // remeshes the chunk beside it; the set keeps each chunk once.
        foreach (Vector3 f in VoxelData.faceChecks)
            dirty.Add(world.GetChunkFromVec(p + f));
    }

    static void Remesh(HashSet<Chunk> dirty)
    {
        // Null entries, which come from positions in unloaded chunks, and chunks not yet populated
        // are skipped.
        foreach (Chunk c in dirty)
            if (c != null && c.isVoxelMapPopulated)
                c.UpdateChunk();
    }

    public void EditVoxel(Vector3 pos, byte id)
    {
        HashSet<Chunk> dirty = new HashSet<Chunk>();
        Set(pos, id, dirty);
        Remesh(dirty);
    }

    public void EditVoxel(Vector3 pos, byte id, Vector3 force, Vector3 forcePos)
    {
        byte old = world.GetVoxel(pos, false);
        // Grass drops as dirt; only dirt, stone, wood and leaves spawn a drop, thrown up by 3 and
        // against the force scaled by 12, with a random spin.
        if (old == 2)
            old = 1;
        if (old == 1 || old == 3 || old == 5 || old == 9)
        {
            GameObject go = GameObject.Instantiate(world.itemDrops[old], forcePos, Quaternion.identity);
            Rigidbody rb = go.GetComponent<Rigidbody>();
            rb.AddForce(Vector3.up * 3f - force * 12f, ForceMode.VelocityChange);
            rb.AddTorque(5f * new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)), ForceMode.VelocityChange);
            go.GetComponent<BlockPlace>().canPickUp = true;
        }
        HashSet<Chunk> dirty = new HashSet<Chunk>();
        Set(pos, id, dirty);

        // Each solid group beside pos that reaches neither y 0 nor beyond the 64x64 map of a
        // PhysicsChunk around pos breaks loose. seen keeps the fill that reached each cell.
        Vector3 p0 = new Vector3(Mathf.Floor(pos.x), Mathf.Floor(pos.y), Mathf.Floor(pos.z));
        // The PhysicsChunk's map starts two chunks before pos's chunk on x and z; for p0.x = 37,
        // 37 / 16 = 2.31 rounds to 2, so the map starts at chunk 0 and covers x 0 to 63.
        ChunkCoord pc = new ChunkCoord(Mathf.RoundToInt(p0.x / W) - 2, Mathf.RoundToInt(p0.z / W) - 2);
        Dictionary<Vector3, int> seen = new Dictionary<Vector3, int>();
        for (int i = 0; i < 6; i++)
        {
            Vector3 start = p0 + VoxelData.faceChecks[i];
            // A start already reached by an earlier fill belongs to that fill's group and is not
            // filled again.
            if (!world.CheckForVoxel(start) || !seen.TryAdd(start, i))
                continue;
            List<Vector3> group = new List<Vector3>();
            Stack<Vector3> stack = new Stack<Vector3>(new[] { start });
            // Setting group to null ends this loop at once, while the cells seen so far keep this
            // fill's index, so later fills count them as grounded too.
            while (group != null && stack.Count > 0)
            {
                Vector3 p = stack.Pop();
                float x = p.x - pc.x * W, z = p.z - pc.z * W;
                // A cell of an earlier fill is grounded.
                if (p.y < 1 || seen[p] != i || x < 0 || z < 0 || x >= 4 * W || z >= 4 * W)
                    group = null;
                else
                {
                    group.Add(p);
                    foreach (int f in fillOrder)
                    {
                        Vector3 n = p + VoxelData.faceChecks[f];
                        // A neighbor is pushed when solid and either new or owned by another fill;
                        // the second case is pushed so that its pop marks this group as grounded,
                        // while cells already in this fill are not pushed again.
                        if (world.CheckForVoxel(n) && (seen.TryAdd(n, i) || seen[n] != i))
                            stack.Push(n);
                    }
                }
            }
            if (group == null)
                continue;
            // A group that stayed free is copied into a PhysicsChunk and cleared from the world,
            // weighing 3 per block, then pushed by the same force at the same point.
            PhysicsChunk chunk = new PhysicsChunk(pc, world);
            foreach (Vector3 p in group)
            {
                chunk.SetVoxel(p, world.GetVoxel(p, false));
                Set(p, 0, dirty);
            }
            chunk.SetMass(group.Count * 3);
            chunk.UpdateChunk();
            chunk.ApplyForce(force, forcePos);
            chunk.SetActive();
        }
        // All chunks touched by the edit and by the removed groups are remeshed once, at the end.
        Remesh(dirty);
    }
}

/// <summary>
/// Equal when x and z match; the hash mixes both so coordinates work as dictionary keys, for
/// example (1, 2) hashes to 397 ^ 2 = 399.
/// </summary>
public struct ChunkCoord : System.IEquatable<ChunkCoord>
{
    public int x, z;

    public ChunkCoord(int _x, int _z)
    {
        x = _x;
        z = _z;
    }

    public bool Equals(ChunkCoord other)
    {
        return x == other.x && z == other.z;
    }

    public override int GetHashCode()
    {
        return x * 397 ^ z;
    }
}
