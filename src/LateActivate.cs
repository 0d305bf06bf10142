/*
 * Sits on a physics chunk's body: once its flag is raised, the next Update turns the rigidbody
 * dynamic and applies the stored impulse, and hard hits on Ground play a sound.
 */
using UnityEngine;

public class LateActivate : MonoBehaviour
{
    public PhysicsChunk chunk;
    public bool active = false;
    public Vector3 force;
    public Vector3 pos;
    void Update()
    {
        if (active)
        {
            GetComponent<Rigidbody>().isKinematic = false;
            GetComponent<Rigidbody>().AddForceAtPosition(force, pos, ForceMode.VelocityChange);
            // Cleared so the impulse is applied once per activation.
            active = false;
        }
        
    }
    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            if(collision.relativeVelocity.magnitude > 2f)
            {
                SoundManager.PlaySound(World.GetWorld().audioClips[2], collision.GetContact(0).point);
            }
        }
    }
}
