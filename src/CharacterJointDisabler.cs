/*
 * Takes a CharacterJoint off an object while keeping its connected body and both swing limits,
 * then can later put an equal joint back and remove itself.
 */
using UnityEngine;

public class CharacterJointDisabler : MonoBehaviour
{
    Rigidbody connectedBody;
    SoftJointLimit swing1Limit;
    SoftJointLimit swing2Limit;

    /// <summary>
    /// Must run before CreateJointAndDestroyThis, or the new joint gets unset values.
    /// </summary>
    public void CopyValuesAndDestroyJoint()
    {
        CharacterJoint joint = GetComponent<CharacterJoint>();
        connectedBody = joint.connectedBody;
        swing1Limit = joint.swing1Limit;
        swing2Limit = joint.swing2Limit;
        Destroy(joint);
    }

    public void CreateJointAndDestroyThis()
    {
        CharacterJoint joint = gameObject.AddComponent<CharacterJoint>();
        joint.connectedBody = connectedBody;
        joint.swing1Limit = swing1Limit;
        joint.swing2Limit = swing2Limit;
        Destroy(this);
    }
}
