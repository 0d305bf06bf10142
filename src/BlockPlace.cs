/*
 * Handles a block that is thrown or dropped. Without canPickUp, its first contact with a collider
 * lacking a Rigidbody raycasts onto Ground, writes blockType into the voxel beside the hit, then
 * destroys itself. With canPickUp, after 0.5 s it latches on once within 3 units of a point one
 * unit above the player and floats there. Touching the Player then grants an item chosen from
 * blockType.
 */
using UnityEngine;

public class BlockPlace : MonoBehaviour
{
    public byte blockType = 1;

    public bool canPickUp;
    PlayerController player;
    bool pickedUp;
    float pickUpTimer = 0.5f;

    void OnCollisionEnter(Collision collision)
    {
        //special case for picking trees and other static items
        if(pickedUp) {
            if (collision.collider.CompareTag("Player")) {
                // Maps blockType to item: 5 gives 3, 3 gives 4, 9 gives 6, and any other type
                // gives 2.
                int item = 2;
                if (blockType == 5) {
                    item = 3;
                }
                else if (blockType == 3) {
                    item = 4;
                }
                else if (blockType == 9) {
                    item = 6;
                }
                
                collision.collider.GetComponent<PlayerController>().AddItem(item);

                Destroy(gameObject);
            }
            return;
        }

        //don't want a static body to hit something else then die
        if (collision.collider.GetComponent<Rigidbody>() != null || canPickUp)
            return; 

        RaycastHit hit = new RaycastHit();
        // Starts 0.1 along the contact normal and casts 1 unit back against it, so the hit lands
        // on the struck surface; adding half the hit normal then points into the neighbouring
        // empty voxel.
        if(Physics.Raycast(transform.position + collision.GetContact(0).normal*0.1f, -collision.GetContact(0).normal, out hit, 1, LayerMask.GetMask("Ground"))) {
            Vector3 pos = hit.point + hit.normal*0.5f;
            if (World.GetWorld().IsVoxelInWorld(pos)) {
                World.GetWorld().GetChunkFromVec(pos).EditVoxel(pos, blockType);
            }
            Destroy(gameObject);
            SoundManager.PlaySound(World.GetWorld().audioClips[0], hit.point);
        }
        
    }

    // Start is called before the first frame update
    void Start()
    {
        player = World.GetWorld().player.GetComponent<PlayerController>();
    }

    // Update is called once per frame
    void Update()
    {
        if(pickUpTimer > 0) {
            pickUpTimer -= Time.deltaTime;
        }
        if (canPickUp && pickUpTimer <= 0) {
            if (!pickedUp) {
                if(Vector3.Distance(transform.position, player.transform.position + Vector3.up) < 3) {
                    // Latching freezes position and disables gravity so only the Lerp below moves
                    // the object, and the ItemDrop layer takes effect from then on.
                    pickedUp = true;
                    GetComponent<Rigidbody>().useGravity = false;
                    GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePosition;
                    gameObject.layer = LayerMask.NameToLayer("ItemDrop");
                }
            } else {
                transform.position = Vector3.Lerp(transform.position, player.transform.position + Vector3.up, Time.deltaTime * 6);
            }
        }
        
    }
}
