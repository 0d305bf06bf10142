/*
 * Drives a physics body toward a target, which is the scene's PlayerController when none is set.
 * FixedUpdate damps horizontal velocity, lifts the body near the ground, pushes it forward and
 * torques it upright and facing the target. LateUpdate re-plants the two foot targets on the
 * ground and shifts them with the body's horizontal motion. Leg segments start kinematic with
 * their joints handed to CharacterJointDisabler, and the SetLeg methods switch each leg between
 * that state and a live ragdoll.
 */
using UnityEngine;

public class BasicIKController : MonoBehaviour
{
    private Rigidbody rb;
    public Transform targetPos;
    int targetNum = 2;
    protected Transform[] targets;

    public GameObject[] leftLegSegments;
    public GameObject[] rightLegSegments;

    public bool leftLegRagdoll;
    public bool rightLegRagdoll;
    public Rigidbody headRb;
    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();

        if (targetPos == null) {
            targetPos = FindObjectOfType<PlayerController>().transform;
        }

        // The array holds two entries, filled from child transforms named Target in hierarchy
        // order, so the hierarchy needs exactly two such children; fewer leave null slots that
        // LateUpdate then reads.
        targets = new Transform[targetNum];
        int i = 0;
        foreach (var item in GetComponentsInChildren<Transform>())
        {
            if(item.name == "Target") {
                targets[i] = item;
                i++;
            }
        }

        foreach (var item in leftLegSegments)
        {
            item.GetComponent<Rigidbody>().isKinematic = true;
            item.AddComponent<CharacterJointDisabler>().CopyValuesAndDestroyJoint();
        }
        foreach (var item in rightLegSegments)
        {
            item.GetComponent<Rigidbody>().isKinematic = true;
            item.AddComponent<CharacterJointDisabler>().CopyValuesAndDestroyJoint();
        }
    }

    public void SetLeftLegRagdoll(bool b) {
        // Returns early when the state is unchanged, so each segment's joint is stored or rebuilt
        // only on a real switch.
        if (leftLegRagdoll == b) return;

        if (!b) {
            foreach (var item in leftLegSegments)
            {
                item.GetComponent<Rigidbody>().isKinematic = true;
                item.AddComponent<CharacterJointDisabler>().CopyValuesAndDestroyJoint();
            }
        }
        else {
            foreach (var item in leftLegSegments)
            {
                item.GetComponent<Rigidbody>().isKinematic = false;
                item.GetComponent<CharacterJointDisabler>().CreateJointAndDestroyThis();
            }
        }

        leftLegRagdoll = b;
    }
    public void SetRightLegRagdoll(bool b) {
        if(rightLegRagdoll == b) return;

        if (!b) {
            foreach (var item in rightLegSegments)
            {
                item.GetComponent<Rigidbody>().isKinematic = true;
                item.AddComponent<CharacterJointDisabler>().CopyValuesAndDestroyJoint();
            }
        }
        else {
            foreach (var item in rightLegSegments)
            {
                item.GetComponent<Rigidbody>().isKinematic = false;
                item.GetComponent<CharacterJointDisabler>().CreateJointAndDestroyThis();
            }
        }

        rightLegRagdoll = b;
    }

    void FixedUpdate() {
        Vector3 vel = rb.velocity;
        // Lerp with t = fixedDeltaTime * 10 removes that fraction of horizontal speed each step;
        // with a 0.02 s step t is 0.2, so 80% of the x and z speed remains.
        vel.x = Mathf.Lerp(vel.x, 0, Time.fixedDeltaTime * 10);
        vel.z = Mathf.Lerp(vel.z, 0, Time.fixedDeltaTime * 10);
        rb.velocity = vel;

        if (Grounded()) {
            rb.AddForce(Vector3.up * 200, ForceMode.Acceleration);
        }

        // HoldPosition probes 1 unit down while Grounded probes 0.5, so within 1 unit vertical
        // speed is damped by a force of -5 times itself and the head is lifted; within 0.5 the
        // upward 200 also applies.
        if (HoldPosition()) {
            rb.AddForce(Vector3.up * -rb.velocity.y * 5, ForceMode.Acceleration);
            headRb.AddForce(Vector3.up * 100, ForceMode.Acceleration);
        }

        rb.AddForce(transform.forward * 30, ForceMode.Acceleration);


        //face forwards
        float targetAngle = Mathf.Atan2(targetPos.position.x - transform.position.x,
                                    targetPos.position.z - transform.position.z) * Mathf.Rad2Deg;
        // Atan2(dx, dz) is the target's yaw measured from +Z; adding 180 gives the reverse
        // heading, e.g. a target straight along +Z (angle 0) yields a yaw of 180.
        Quaternion targetForward = Quaternion.Euler(new Vector3(0, 180 + targetAngle, 0));

        
        Quaternion objectUp = Quaternion.FromToRotation(transform.up, Vector3.up);
        // The y part of this cross product grows with the sine of the yaw error and serves as
        // turning torque, while objectUp's x and z quaternion parts serve as the tilt correction;
        // both are scaled by 12000.
        Vector3 objectForward = Vector3.Cross(targetForward * Vector3.forward, rb.transform.forward);
        
        rb.AddTorque(new Vector3(objectUp.x, objectForward.y, objectUp.z) * 12 * 1000);
    }

    bool Grounded() {
        return Physics.CheckCapsule(transform.position, transform.position - 0.5f * Vector3.up, 0.08f, LayerMask.GetMask("Ground"));
    }

    bool HoldPosition() {
        return Physics.CheckCapsule(transform.position, transform.position - 1 * Vector3.up, 0.08f, LayerMask.GetMask("Ground"));
    }

    void LateUpdate() {
        Vector3 zeroYVel = rb.velocity;
        zeroYVel.y = 0;

        for (int i = 0; i < targets.Length; i++)
        {
            RaycastHit hit = new RaycastHit();
            // Casts a 0.05 sphere from 1 unit above each foot target down up to 2 units and snaps
            // the target 0.01 above any Ground hit, then moves it by 0.2 times the horizontal
            // velocity.
            if (Physics.SphereCast(new Ray(targets[i].position + Vector3.up * 1, -Vector3.up), 0.05f, out hit, 2,LayerMask.GetMask("Ground"))) {
                targets[i].position = hit.point + Vector3.up * 0.01f;
            }
            targets[i].position = targets[i].position + zeroYVel * 0.2f;
        }
    }
}
