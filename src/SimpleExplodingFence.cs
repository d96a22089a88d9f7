using UnityEngine;

/// <summary>
/// Replaces itself with ExplodingPrefab when any collider enters the trigger.
/// </summary>
public class SimpleExplodingFence : MonoBehaviour
{
    public GameObject ExplodingPrefab;
    private void OnTriggerEnter(Collider other)
    {

        Instantiate(ExplodingPrefab, transform.position, transform.rotation);

        Destroy(gameObject);
    }
}
