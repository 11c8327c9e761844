using UnityEngine;

public class RoateLogo : MonoBehaviour {
    int x;

    // Update is called once per frame
    void Update()
    {
        // Only the axis direction matters. x stays negative, so each frame turns 3 degrees about
        // -Z.
        x -= 10;
        transform.Rotate (new Vector3(0,0,x), 3);

    }
}
