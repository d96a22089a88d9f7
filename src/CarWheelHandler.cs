/*
 * Animates the wheel meshes from the CarController's state each frame. Front wheels ease toward a
 * steering angle, and all four wheels spin while throttle input is non-zero.
 */
using UnityEngine;

public class CarWheelHandler : MonoBehaviour
{
    public int SpinSpeed = 5;
    private CarController carController;

    [SerializeField]
    private GameObject 
        leftFrontWheel,
        rightFrontWheel,
        leftRearWheel,
        rightRearWheel;

    private void Awake()
    {
        carController = GetComponent<CarController>();
    }

    void Start()
    {
        
    }

    void Update()
    {
        UpdateSpinBackWheel();
        UpdateTurnFrontWheel();
    }

    public void UpdateTurnFrontWheel()
    {
        // Only the sign of steering counts: left aims for -30 degrees about local z, right for +30
        // and none for 0. Any partial input therefore turns the wheels fully.
        if (carController.GetSteeringInput() < 0)
        {
            // With deltaTime*5 as the lerp factor, the wheels close a share of the gap each frame,
            // about 8 percent at 60 fps.
            leftFrontWheel.transform.localRotation = Quaternion.Lerp(leftFrontWheel.transform.localRotation, Quaternion.Euler(0,0,-30), Time.deltaTime * 5);
            rightFrontWheel.transform.localRotation = Quaternion.Lerp(rightFrontWheel.transform.localRotation, Quaternion.Euler(0, 0, -30), Time.deltaTime * 5);

        }
        else if (carController.GetSteeringInput() > 0)
        {
            leftFrontWheel.transform.localRotation = Quaternion.Lerp(leftFrontWheel.transform.localRotation, Quaternion.Euler(0, 0, 30), Time.deltaTime * 5);
            rightFrontWheel.transform.localRotation = Quaternion.Lerp(rightFrontWheel.transform.localRotation, Quaternion.Euler(0, 0, 30), Time.deltaTime * 5);
        }
        else
        {
            leftFrontWheel.transform.localRotation = Quaternion.Lerp(leftFrontWheel.transform.localRotation, Quaternion.Euler(0, 0, 0), Time.deltaTime * 5);
            rightFrontWheel.transform.localRotation = Quaternion.Lerp(rightFrontWheel.transform.localRotation, Quaternion.Euler(0, 0, 0), Time.deltaTime * 5);
        }
    }

    public void UpdateSpinBackWheel()
    {
        if (carController.GetIsMoving())
        {
            // Turns by SpinSpeed degrees each frame, not scaled by time or speed. The front wheels
            // spin here as well as the rear ones.
            leftFrontWheel.transform.Rotate(Vector3.right * SpinSpeed);
            rightFrontWheel.transform.Rotate(Vector3.right * SpinSpeed);
            leftRearWheel.transform.Rotate(Vector3.right * SpinSpeed);
            rightRearWheel.transform.Rotate(Vector3.right * SpinSpeed);
        }
    }

}
