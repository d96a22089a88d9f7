/*
 * Spins a child sphere to look like rolling. On each physics step it turns about a horizontal axis
 * at right angles to the direction of the player car, by an angle that grows with the body's
 * speed.
 */
using UnityEngine;

public class EnemyRoll : MonoBehaviour
{
    [SerializeField] private float RollSpeed = 1f;

    [SerializeField] private GameObject ChildSphere;

    private GameObject Car;
    private Rigidbody RB;
    private MeshRenderer MR;

    private void Start()
    {
        Car = EnemySpawnManager.Instance.Player;
        RB = gameObject.GetComponent<Rigidbody>();

        MR = ChildSphere.GetComponent<MeshRenderer>();
        // Each enemy gets its own random ripple offset between 0 and 2.
        MR.materials[0].SetFloat("_RippleOffset", Random.Range(0f, 2f));
    }


    private void FixedUpdate()
    {
        Vector3 Dir = Vector3.Cross((Car.transform.position - gameObject.transform.position).normalized, Vector3.up);
        ChildSphere.transform.Rotate(Dir, -RollSpeed * RB.velocity.magnitude * Time.fixedDeltaTime, Space.World);
    }
}
