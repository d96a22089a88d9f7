/*
 * When an object enters the trigger, kills any Enemy on it and raises OnKillColliderDidAKill, then
 * separately tells any Obstacle on it that it was hit; one object can trigger both.
 */
using UnityEngine;
using UnityEngine.Events;

public class KillCollider : MonoBehaviour
{
    public UnityEvent OnKillColliderDidAKill;


    private void OnTriggerEnter(Collider other)
    {
        Enemy enemy = other.gameObject.GetComponent<Enemy>();
        if (enemy)
        {
            enemy.Kill();
            OnKillColliderDidAKill?.Invoke();
        }

        Obstacle obs = other.GetComponent<Obstacle>();
        if (obs)
        {
            obs.ObstacleGotHit();
        }
    }
}
