/*
 * Detaches a limb group, at most once per group. Break turns off the ZombieIK and gives this
 * object, other and an optional third non-kinematic Rigidbodies on layer 0. It also unparents
 * other and third. While health is still above zero and a ZombieController sits above, limb1,
 * limb2 and an optional limb3 are chained with CharacterJoints to that body's Rigidbody. The limbs
 * then hang from the body rather than falling free.
 */
using UnityEngine;

public class BreakableLimb : MonoBehaviour
{
    public int health = 10;
    public ZombieIK ik;
    public GameObject other;

    public GameObject third;
    public GameObject limb1;
    public GameObject limb2;
    public GameObject limb3;

    bool broken;

    public void Break() {
        if (broken) return;
        broken = true;

        // Marking the partner limbs broken first makes a later Break on them return at once, so
        // the shared pieces are processed once.
        if (other.GetComponent<BreakableLimb>() != null) {
            other.GetComponent<BreakableLimb>().broken = true;
        }
        if (third != null && third.GetComponent<BreakableLimb>() != null) {
            third.GetComponent<BreakableLimb>().broken = true;
        }

        if (ik != null)
            ik.enabled = false;

        // An existing Rigidbody is reused by making it non-kinematic; otherwise one is added with
        // mass 2 and drag 0.8. The same rule repeats below for other and third.
        if(GetComponent<Rigidbody>() == null) {
            var rb = gameObject.AddComponent<Rigidbody>();
            rb.mass = 2;
            rb.drag = 0.8f;
            rb.angularDrag = 0.8f;

        }
        else {
            GetComponent<Rigidbody>().isKinematic = false;
        }
            
        gameObject.layer = 0;

        if(other.GetComponent<Rigidbody>() == null) {
            var rb = other.AddComponent<Rigidbody>();
            rb.mass = 2;
            rb.drag = 0.8f;
            rb.angularDrag = 0.8f;
        }
        else {
            other.GetComponent<Rigidbody>().isKinematic = false;
        }
            
        other.layer = 0;

        other.transform.parent = null;

        if (third != null) {
            if (third.GetComponent<Rigidbody>() == null) {
                var rb = third.AddComponent<Rigidbody>();
                rb.mass = 2;
                rb.drag = 0.8f;
                rb.angularDrag = 0.8f;
            }
            else {
                third.GetComponent<Rigidbody>().isKinematic = false;
            }
                
            third.layer = 0;

            third.transform.parent = null;
        }

        //combine all the legs together and attach them to the back ligament joint
        if (health > 0) {
            var ai = GetComponentInParent<ZombieController>();

            if(ai != null && limb1 != null && limb2 != null) { 

                // One 20-degree, non-bouncing limit serves both swing axes of every joint; the
                // chain links limb3 to limb2, limb2 to limb1, and limb1 to the body.
                SoftJointLimit limit = new SoftJointLimit();
                limit.limit = 20f;
                limit.bounciness = 0;

                var limb2Joint = limb2.AddComponent<CharacterJoint>();
                limb2Joint.connectedBody = limb1.GetComponent<Rigidbody>();
                limb2Joint.swing1Limit = limit;
                limb2Joint.swing2Limit = limit;

                var limb1Joint = limb1.AddComponent<CharacterJoint>();
                limb1Joint.connectedBody = ai.GetComponent<Rigidbody>();
                limb1Joint.swing1Limit = limit;
                limb1Joint.swing2Limit = limit;

                if (limb3 != null) {
                    var limb3Joint = limb3.AddComponent<CharacterJoint>();
                    limb3Joint.connectedBody = limb2.GetComponent<Rigidbody>();
                    limb3Joint.swing1Limit = limit;
                    limb3Joint.swing2Limit = limit;
                }
                
            }
        }
        

        enabled = false;
    }
}
