using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public GameObject rotateObj;
    public Vector3 mySpeed;

    // Update is called once per frame
    void Update()
    {
        // Rotates mySpeed degrees per frame, so speed follows frame rate.
        rotateObj.transform.Rotate(mySpeed);
    }
}
