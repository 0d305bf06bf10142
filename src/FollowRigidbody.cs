/*
 * Smooths this transform toward a followed transform plus offsets, blending in each LateUpdate
 * from the pose stored at the last FixedUpdate to the current one by InterpolationController's
 * factor.
 */
using UnityEngine;

public class FollowRigidbody : MonoBehaviour
{
    public Transform follow;
    public Vector3 offsetPos = Vector3.zero;
    public Quaternion offsetRot = Quaternion.identity;
    Vector3 lastPos;
    Quaternion lastRot;
    public bool onlyPos;
    void Start()
    {
        // Start needs follow set already; this seeds the pose until the first FixedUpdate.
        lastPos = follow.position + offsetPos;
        lastRot = follow.rotation * offsetRot;
    }
    void LateUpdate()
    {
        transform.position = Vector3.Lerp(lastPos, follow.position + offsetPos, InterpolationController.InterpolationFactor);
        if (!onlyPos)
        {
            transform.rotation = Quaternion.Lerp(lastRot, follow.rotation * offsetRot, InterpolationController.InterpolationFactor);
        }
        
    }
    void FixedUpdate()
    {
        lastPos = follow.position + offsetPos;
        lastRot = follow.rotation * offsetRot;
    }
}
