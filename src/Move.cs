using UnityEngine;

public class Move : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Moves 10 units per second along the object's own forward axis, independent of frame
        // rate.
        transform.position += 10 * transform.forward * Time.deltaTime;
    }
}
