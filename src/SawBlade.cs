/*
 * Sets the world rotation each frame to a fixed -90 degree tilt plus a yaw that grows by
 * rotationSpeed degrees per second.
 */
using UnityEngine;

public class SawBlade : MonoBehaviour
{
    public float rotationSpeed = 100;

    private float r;

    void Update()
    {
        r += Time.deltaTime * rotationSpeed;
        transform.rotation = Quaternion.Euler(-90, r, 0);
    }
}
