/*
 * Publishes, as a value from 0 to 1, how far each frame lies past the last physics step.
 */
using UnityEngine;

public class InterpolationController : MonoBehaviour
{
    public static float InterpolationFactor;
    float lastFixedTime;

    void FixedUpdate()
    {
        lastFixedTime = Time.time;
    }

    void Update()
    {
        InterpolationFactor = Mathf.Clamp01((Time.time - lastFixedTime) / Time.fixedDeltaTime);
    }
}
