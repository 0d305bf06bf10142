/*
 * Represents a free, physics-driven piece of voxels built from two objects: physicsObject holds
 * the Rigidbody, LateActivate and one box collider per solid voxel, while chunkObject holds the
 * mesh and follows it through FollowRigidbody. Voxels are written with SetVoxel or SetVoxelLocal,
 * and UpdateChunk then builds the face mesh. DestroyVoxel removes one cell, splits the cells
 * reachable from its neighbours into connected groups, makes each group a new dynamic
 * PhysicsChunk, and destroys this chunk's objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhysicsChunk
{
    public ChunkCoord coord;

    public GameObject physicsObject;
    public GameObject chunkObject;

    public MeshRenderer meshRenderer;
    public MeshFilter meshFilter;
    public MeshCollider meshCollider;
    public Rigidbody rb;
    LateActivate lateActivate;

    int vertexIndex = 0;
    List<Vector3> vertices = new List<Vector3>();
    List<int> triangles = new List<int>();
    List<Vector2> uvs = new List<Vector2>();

    /// <summary>
    /// Grid of block IDs in physicsObject local space, four chunk widths in x and z; ID 0 counts as
    /// empty for splitting and removal.
    /// </summary>
    byte[,,] voxelMap = new byte[VoxelData.chunkWidth * 4, VoxelData.chunkHeight, VoxelData.chunkWidth * 4];

    World world;

    /// <summary>
    /// Same shape as voxelMap; holds the collider last added for each cell.
    /// </summary>
    BoxCollider[,,] colliders = new BoxCollider[VoxelData.chunkWidth * 4, VoxelData.chunkHeight, VoxelData.chunkWidth * 4];

    public bool isVoxelMapPopulated = false;


    public PhysicsChunk(ChunkCoord _coord, World _world)
    {
        coord = _coord;
        world = _world;

        // Init reads world, so it must be assigned first.
        Init();
    }

    public void ApplyForce(Vector3 force, Vector3 pos)
    {
        // Only stored; LateActivate applies it on its next Update after SetActive raises its flag.
        lateActivate.force = force;
        lateActivate.pos = pos;
    }

    public void Init()
    {
        chunkObject = new GameObject();
        chunkObject.tag = "physics chunk";
        meshFilter = chunkObject.AddComponent<MeshFilter>();
        meshRenderer = chunkObject.AddComponent<MeshRenderer>();
        physicsObject = new GameObject();
        physicsObject.tag = "physics chunk";
        lateActivate = physicsObject.AddComponent<LateActivate>();
        lateActivate.chunk = this;
        meshRenderer.material = world.material;
        chunkObject.transform.SetParent(world.transform);
        chunkObject.transform.position = new Vector3(coord.x * VoxelData.chunkWidth, 0, coord.z * VoxelData.chunkWidth);
        chunkObject.name = "Physics Chunk " + coord.x + " " + coord.z;
        chunkObject.layer = LayerMask.NameToLayer("Ground");
        physicsObject.transform.SetParent(world.transform);
        physicsObject.transform.position = new Vector3(coord.x * VoxelData.chunkWidth, 0, coord.z * VoxelData.chunkWidth);
        physicsObject.name = "Physics Chunk Actual " + coord.x + " " + coord.z;
        physicsObject.layer = LayerMask.NameToLayer("Ground");
        rb = physicsObject.AddComponent<Rigidbody>();
        // Kinematic until LateActivate or a split makes it dynamic, so a new chunk does not fall
        // while it is being filled.
        rb.isKinematic = true;
        chunkObject.AddComponent<FollowRigidbody>();
        // FollowRigidbody reads follow in its Start, which runs later, so setting it right after
        // AddComponent is in time.
        chunkObject.GetComponent<FollowRigidbody>().follow = physicsObject.transform;
    }

    public void SetMass(int m)
    {
        rb.mass = m;
    }

    public void SetActive()
    {
        lateActivate.active = true;
    }

    public void UpdateChunk()
    {
        ClearMeshData();

        // Visits every cell of the enlarged grid and rebuilds the mesh from scratch; only solid
        // block types add faces.
        for (int y = 0; y < VoxelData.chunkHeight; y++)
        {
            for (int x = 0; x < VoxelData.chunkWidth * 4; x++)
            {
                for (int z = 0; z < VoxelData.chunkWidth * 4; z++)
                {
                    if (world.blockTypes[voxelMap[x, y, z]].isSolid)
                    {
                        UpdateMeshData(new Vector3(x, y, z));
                    }
                }
            }
        }
            

        CreateMesh();
        // Colliders may have changed since the last build, so the center of mass is recomputed
        // from them.
        rb.ResetCenterOfMass();
    }

    void ClearMeshData()
    {
        vertexIndex = 0;
        vertices.Clear();
        triangles.Clear();
        uvs.Clear();
    }

    public Vector3 position
    {
        get { return physicsObject.transform.position; }
    }

    bool IsVoxelInChunk(int x, int y, int z)
    {
        if (x < 0 || x > VoxelData.chunkWidth * 4 - 1 || z < 0 || z > VoxelData.chunkWidth * 4 - 1 || y < 0 || y > VoxelData.chunkHeight - 1)
        {
            return false;
        } else
        {
            return true;
        }
    }

    public void DestroyVoxel(Vector3 p, Vector3 force, Vector3 forcePos)
    {
        // The world point is moved into physicsObject local space, so a moved or rotated piece
        // still maps to the right cell; it must land inside the grid, because it indexes voxelMap
        // directly.
        Vector3 vec = physicsObject.transform.InverseTransformPoint(p);
        int x = Mathf.FloorToInt(vec.x);
        int y = Mathf.FloorToInt(vec.y);
        int z = Mathf.FloorToInt(vec.z);

        if (voxelMap[x, y, z] == 0)
        {
            return;
        }
        else if (voxelMap[x, y, z] == 1 || voxelMap[x, y, z] == 3 || voxelMap[x, y, z] == 5 || voxelMap[x, y, z] == 9)
        {
            // IDs 1, 3, 5 and 9 drop itemDrops at their own ID and ID 2 drops itemDrops[1]; other
            // IDs drop nothing. The drop is launched upward and against force times 12, with a
            // random spin.
            GameObject go = GameObject.Instantiate(world.itemDrops[voxelMap[x, y, z]]);
            go.transform.position = forcePos;
            go.GetComponent<Rigidbody>().AddForce(Vector3.up * 3f - force * 12f, ForceMode.VelocityChange);
            go.GetComponent<Rigidbody>().AddTorque(5f * new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)), ForceMode.VelocityChange);
            go.GetComponent<BlockPlace>().canPickUp = true;

        }
        else if (voxelMap[x, y, z] == 2)
        {
            GameObject go = GameObject.Instantiate(world.itemDrops[1]);
            go.transform.position = forcePos;
            go.GetComponent<Rigidbody>().AddForce(Vector3.up * 3f - force * 12f, ForceMode.VelocityChange);
            go.GetComponent<Rigidbody>().AddTorque(5f * new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)), ForceMode.VelocityChange);
            go.GetComponent<BlockPlace>().canPickUp = true;
        }
        // Cleared before the split so the removed cell separates its neighbours.
        voxelMap[x, y, z] = 0;

        List<PhysicsChunk> newchunks = UpdateFloatingVoxels(x, y, z);

        foreach (PhysicsChunk c in newchunks)
        {
            if (c != null)
            {
                c.rb.AddForceAtPosition(force, forcePos, ForceMode.VelocityChange);
            }
            
        }

        // This chunk's objects are always destroyed; only cells reached from the removed cell's
        // neighbours live on in the new pieces.
        GameObject.Destroy(chunkObject);
        GameObject.Destroy(physicsObject);
    }

    /// <summary>
    /// Starts a breadth-first flood fill from each solid face neighbour of (x, y, z); seeds reached
    /// by an earlier fill are dropped, so each connected group yields one new chunk. For a
    /// three-voxel bar, removing the middle gives two seeds in separate groups and so two chunks,
    /// while removing an end gives one.
    /// </summary>
    List<PhysicsChunk> UpdateFloatingVoxels(int x, int y, int z)
    {
        List<PhysicsChunk> chunkList = new List<PhysicsChunk>();
        Vector3 voxel = new Vector3(x, y, z);

        List<Vector3> nearbyVoxels = new List<Vector3>();

        for (int i = 0; i < 6; i++)
        {
            Vector3 check = voxel + VoxelData.faceChecks[i];
            int checkx = (int)check.x;
            int checky = (int)check.y;
            int checkz = (int)check.z;

            if (IsVoxelInChunk(checkx, checky, checkz) && voxelMap[checkx, checky, checkz] > 0)
            {
                nearbyVoxels.Add(check);
            }
        }


        while (nearbyVoxels.Count > 0)
        {
            HashSet<Vector3> floatingChunk = new HashSet<Vector3>();
            Queue<Vector3> toBeChecked = new Queue<Vector3>();

            toBeChecked.Enqueue(nearbyVoxels[0]);
            floatingChunk.Add(nearbyVoxels[0]);

            nearbyVoxels.RemoveAt(0);

            while(toBeChecked.Count > 0)
            {
                Vector3 checking = toBeChecked.Dequeue();
                for (int i = 0; i < 6; i++)
                {
                    Vector3 check = checking + VoxelData.faceChecks[i];
                    int checkx = (int)check.x;
                    int checky = (int)check.y;
                    int checkz = (int)check.z;

                    if (IsVoxelInChunk(checkx, checky, checkz) && !floatingChunk.Contains(check) && voxelMap[checkx, checky, checkz] > 0)
                    {
                        floatingChunk.Add(check);
                        toBeChecked.Enqueue(check);
                    }
                }
                
            }
            // Seeds already in this group are dropped so they do not start a second, duplicate
            // piece.
            nearbyVoxels.RemoveAll((Vector3 v) => floatingChunk.Contains(v));
            PhysicsChunk chunk = new PhysicsChunk(coord, world);
            // Three mass units per voxel, e.g. 10 voxels give mass 30.
            chunk.SetMass(floatingChunk.Count * 3);
            foreach (Vector3 vec in floatingChunk)
            {
                int x1 = Mathf.FloorToInt(vec.x);
                int y1 = Mathf.FloorToInt(vec.y);
                int z1 = Mathf.FloorToInt(vec.z);

                chunk.SetVoxelLocal(vec, voxelMap[x1, y1, z1]);
                // Cleared so no later fill can claim the cell again.
                voxelMap[x1, y1, z1] = 0;
            }
            // Built after every cell is set so the mesh and center of mass cover the whole group.
            chunk.UpdateChunk();
            // The pose comes from this chunk's render object and the velocities from its
            // rigidbody, so the piece continues the old motion.
            chunk.physicsObject.transform.position = chunkObject.transform.position;
            chunk.physicsObject.transform.rotation = chunkObject.transform.rotation;
            chunk.rb.isKinematic = false;
            chunk.rb.velocity = rb.velocity;
            chunk.rb.angularVelocity = rb.angularVelocity;
            chunkList.Add(chunk);
        }
        return chunkList;
    }

    public void SetVoxel(Vector3 pos, byte newID)
    {
        int x = Mathf.FloorToInt(pos.x);
        int y = Mathf.FloorToInt(pos.y);
        int z = Mathf.FloorToInt(pos.z);
        // Converts a world position by subtracting only the physics object's floored x and z; y
        // and rotation are not applied.
        x -= Mathf.FloorToInt(position.x);
        z -= Mathf.FloorToInt(position.z);
        voxelMap[x, y, z] = newID;

        // Each non-zero ID adds a unit box collider centred in the cell; setting a cell twice adds
        // a second collider, and setting 0 leaves any existing one in place.
        if(newID > 0)
        {
            BoxCollider col = physicsObject.AddComponent<BoxCollider>();
            col.center = new Vector3(x + .5f, y + .5f, z + .5f);
            col.size = new Vector3(1f, 1f, 1f);
            // Reading col.material gives this collider its own physic material copy, so these
            // values affect only it.
            col.material.dynamicFriction = 0.5f;
            col.material.staticFriction = 0.5f;
            col.material.bounciness = 0.5f;
            colliders[x, y, z] = col;
        }
    }

    /// <summary>
    /// Same as SetVoxel, but pos is already a grid index, as the split passes it.
    /// </summary>
    public void SetVoxelLocal(Vector3 pos, byte newID)
    {
        int x = Mathf.FloorToInt(pos.x);
        int y = Mathf.FloorToInt(pos.y);
        int z = Mathf.FloorToInt(pos.z);

        voxelMap[x, y, z] = newID;

        if (newID > 0)
        {
            BoxCollider col = physicsObject.AddComponent<BoxCollider>();
            col.center = new Vector3(x + .5f, y + .5f, z + .5f);
            col.size = new Vector3(1f, 1f, 1f);
            col.material.dynamicFriction = 0.5f;
            col.material.staticFriction = 0.5f;
            col.material.bounciness = 0.5f;
            colliders[x, y, z] = col;
        }
    }

    bool CheckVoxel(Vector3 pos)
    {
        int x = Mathf.FloorToInt(pos.x);
        int y = Mathf.FloorToInt(pos.y);
        int z = Mathf.FloorToInt(pos.z);

        // Outside the grid, the world is asked at pos plus this chunk's position, without
        // rotation.
        if (!IsVoxelInChunk(x, y, z))
        {
            return world.CheckForVoxel(pos + position); // check neighbouring chunk
        }

        return world.blockTypes[voxelMap[x, y, z]].isSolid;

    }

    public byte GetVoxelFromGlobalVec(Vector3 pos) // get the voxel index from position
    {
        int x = Mathf.FloorToInt(pos.x);
        int y = Mathf.FloorToInt(pos.y);
        int z = Mathf.FloorToInt(pos.z);

        x -= Mathf.FloorToInt(physicsObject.transform.position.x);
        z -= Mathf.FloorToInt(physicsObject.transform.position.z);
        return voxelMap[x, y, z];
    }

    void UpdateMeshData(Vector3 pos)
    {
        for (int i = 0; i < 6; i++)
        {
            // A face is drawn only where the neighbour in that direction is not solid, so faces
            // between two solid voxels are skipped.
            if (!CheckVoxel(pos + VoxelData.faceChecks[i]))
            {

                byte block = voxelMap[(int)pos.x, (int)pos.y, (int)pos.z];
                vertices.Add(pos + VoxelData.voxelVerts[VoxelData.voxelTris[i, 0]]);
                vertices.Add(pos + VoxelData.voxelVerts[VoxelData.voxelTris[i, 1]]);
                vertices.Add(pos + VoxelData.voxelVerts[VoxelData.voxelTris[i, 2]]);
                vertices.Add(pos + VoxelData.voxelVerts[VoxelData.voxelTris[i, 3]]);
                AddTexture(world.blockTypes[block].GetTextureID(i));

                // Two triangles, (0,1,2) and (2,1,3), over the four new vertices offset by
                // vertexIndex, which then moves past them.
                triangles.Add(vertexIndex);
                triangles.Add(vertexIndex + 1);
                triangles.Add(vertexIndex + 2);
                triangles.Add(vertexIndex + 2);
                triangles.Add(vertexIndex + 1);
                triangles.Add(vertexIndex + 3);
                vertexIndex += 4;
            }
        }
    }

    void CreateMesh()
    {

            // convert current chunk data into mesh to render on the game world

            Mesh mesh = new Mesh
            {
                vertices = vertices.ToArray(),
                triangles = triangles.ToArray(),
                uv = uvs.ToArray()
            };

            mesh.RecalculateNormals();
            meshFilter.mesh = mesh;
       
    }

    void AddTexture(int textureID)
    {

        // With integer division x is the atlas row and y the column, e.g. 4 tiles per row and ID 6
        // give row 1, column 2.
        float x = (textureID / VoxelData.textureAtlasSizeBlocks);
        float y = textureID - (x * VoxelData.textureAtlasSizeBlocks);

        y *= VoxelData.normalizedBlockTextureSize;
        x *= VoxelData.normalizedBlockTextureSize;

        // Rows count down from the top of the texture: row 0 spans v from 1 minus one tile size up
        // to 1.
        x = 1 - x - VoxelData.normalizedBlockTextureSize;

        // u comes from the column and v from the row, in the corner order in which the four face
        // vertices were added.
        uvs.Add(new Vector2(y, x));
        uvs.Add(new Vector2(y, x + VoxelData.normalizedBlockTextureSize));
        uvs.Add(new Vector2(y + VoxelData.normalizedBlockTextureSize, x));
        uvs.Add(new Vector2(y + VoxelData.normalizedBlockTextureSize, x + VoxelData.normalizedBlockTextureSize));

    }


}
