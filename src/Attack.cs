/*
 * Applies the player's pending melee damage on contact. A collider tagged Enemy that has a
 * ZombieController in a parent takes damage, gets pushed along the camera's forward direction and
 * gets a particle burst that follows it. A non-enemy surface that the current item can't break
 * ends the blow with a sound. Resetting currDamage to zero in both cases means one damage value
 * lands only once.
 */
using UnityEngine;

public class Attack : MonoBehaviour
{
    public PlayerController player;
    public GameObject particlePrefab;

    void OnCollisionStay(Collision collision)
    {
        if (player.currDamage > 0) {
            if (collision.collider.CompareTag("Enemy")) {
                ZombieController ai = collision.collider.GetComponentInParent<ZombieController>();
                if (ai != null) {
                    SoundManager.PlaySound(World.GetWorld().audioClips[1], collision.GetContact(0).point);
                    // The push is applied only when TakeDamage returns true and the collider has a
                    // Rigidbody; a blow that leaves health at or below zero pushes with 80 instead
                    // of 60.
                    if (ai.TakeDamage(player.currDamage)) {
                        if (collision.collider.GetComponent<Rigidbody>() != null) {
                            if (ai.health <= 0)
                                collision.collider.GetComponent<Rigidbody>().AddForceAtPosition(player.cam.transform.forward * 80, collision.GetContact(0).point, ForceMode.VelocityChange);
                            else
                                collision.collider.GetComponent<Rigidbody>().AddForceAtPosition(player.cam.transform.forward * 60, collision.GetContact(0).point, ForceMode.VelocityChange);
                        }
                            
                    }
                    player.currDamage = 0;

                    GameObject particles = Object.Instantiate(particlePrefab, collision.GetContact(0).point, Quaternion.identity);
                    FollowRigidbody follow = particles.AddComponent<FollowRigidbody>();
                    follow.follow = collision.collider.transform;
                    // Stores the spawn offset from the struck collider so FollowRigidbody can keep
                    // the particles at that same spot as the collider moves.
                    follow.offsetPos = particles.transform.position - collision.collider.transform.position;
                    Destroy(particles, 5);
                }
            }
            else if (!player.canBreak[player.currItem]) {
                SoundManager.PlaySound(World.GetWorld().audioClips[2], collision.GetContact(0).point);
                player.currDamage = 0;
            }

        }

    }
}
