using UnityEngine;

public class ZombieIK : BasicIKThing
{
    // The limb broke: the leg is left to the ragdoll joints.
    void OnDisable()
    {
        if (leftLeg)
            mainRb.GetComponent<BasicIKController>().SetLeftLegRagdoll(true);
        else
            mainRb.GetComponent<BasicIKController>().SetRightLegRagdoll(true);
    }
}
