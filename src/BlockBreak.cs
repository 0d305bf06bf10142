/*
 * While the player's hitTime is positive, the first contact with a non-enemy collider breaks the
 * voxel half a unit behind the contact surface, with a sound and particles. Inside a physics chunk
 * the chunk destroys it; otherwise the world cell is set to 0 unless its type is 4. Zeroing
 * hitTime makes one hit break one voxel.
 */
using UnityEngine;

public class BlockBreak : MonoBehaviour
{
    public PlayerController player;

    void OnCollisionStay(Collision collision)
    {
        if(player.hitTime > 0 && !collision.collider.CompareTag("Enemy")) {
            ContactPoint contactPoint = collision.GetContact(0);
            // Stepping half a unit against the contact normal lands inside the block that was
            // struck rather than in the empty cell in front of it.
            Vector3 pos = contactPoint.point - contactPoint.normal*0.5f;
            player.hitTime = 0;

            SoundManager.PlaySound(World.GetWorld().audioClips[0], contactPoint.point);
            if (collision.collider.gameObject.CompareTag("physics chunk"))
            {
                collision.collider.gameObject.GetComponent<LateActivate>().chunk.DestroyVoxel(pos, GetComponent<Rigidbody>().velocity.normalized*0.2f, contactPoint.point);
                Destroy(Instantiate(player.blockHitParticle, contactPoint.point, Quaternion.identity), 3);
                return;
            }

            if(player.world.GetVoxel(pos, false) != 4) {
                player.world.GetChunkFromVec(pos).EditVoxel(pos, 0, GetComponent<Rigidbody>().velocity.normalized*0.2f, contactPoint.point);
                Destroy(Instantiate(player.blockHitParticle, contactPoint.point, Quaternion.identity), 3);
            }
            
        }
        
    }
}
