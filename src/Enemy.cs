/*
 * Kill plays pop and slap sounds, bumps the camera, reports the kill, spawns blood at the enemy's
 * position and passes the object to DespawnEnemy.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    public GameObject BloodVFXPrefab;

    public void Kill()
    {
        AudioManager.Instance.RandomisePop();
        AudioManager.Instance.RandomiseSlap();
        CameraManager.Instance.Bump();

        GameManager.Instance.EnemyKilled(this);

        Instantiate(BloodVFXPrefab, transform.position, Quaternion.identity);

        EnemySpawnManager.Instance.DespawnEnemy(gameObject);
    }
}
