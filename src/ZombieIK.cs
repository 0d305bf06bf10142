using UnityEngine;

public class ZombieIK : BasicIKThing
{
    // The limb broke: the leg is left to the ragdoll joints.
    void OnDisable()
    {
        if (leftLeg)
            mainRb.GetComponent<BasicIKController>().SetLeftLegRagdoll(false);
        else
            mainRb.GetComponent<BasicIKController>().SetRightLegRagdoll(false);
    }
}
