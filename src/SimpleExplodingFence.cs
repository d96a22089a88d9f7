using UnityEngine;

/// <summary>
/// Replaces itself with ExplodingPrefab when any collider enters the trigger.
/// </summary>
public class SimpleExplodingFence : MonoBehaviour
{
    public GameObject ExplodingPrefab;
    private bool exploded = false;
    private void OnTriggerEnter(Collider other)
    {
        // Destroy is deferred, so other colliders entering in the same step still arrive here.
        if (exploded)
            return;
        exploded = true;

        Instantiate(ExplodingPrefab, transform.position, transform.rotation);

        Destroy(gameObject);
    }
}
