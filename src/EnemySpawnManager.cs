/*
 * Keeps a population of enemies around the player using an object pool. Once the game-start event
 * fires, a coroutine waits SpawnDelay seconds, despawns enemies beyond DespawnDistanceFromPlayer,
 * then tries a batch of spawns ahead of the player. Despawned enemies are deactivated and moved to
 * EnemyPool, and later spawns reuse them before instantiating new prefabs. EnemiesInPlay is also
 * read by enemy steering to find neighbours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawnManager : MonoBehaviour
{
    public static EnemySpawnManager Instance;

    [Header("Scene References")]
    public GameObject Player;

    [Header("Prefabs")]
    public List<EnemyPrefabHolder> EnemyPrefabs;

    [Header("Spawn Variables")]
    public float MaxSpawnDistanceFromPlayer = 100.0f;
    public float MinSpawnDistanceFromPlayer = 50.0f;
    public float SpawnAngleOffsetRange = 45.0f;
    public float DespawnDistanceFromPlayer = 500.0f;
    public float MaxEnemies = 100.0f;
    public LayerMask SpawnObstacles;
    public float MinSpawnDistanceFromObstacle = 5.0f;

    public float EnemySpawnHeightOffset = 2.0f;

    public float LargeEnemySpawnRate = 0.05f;

    [Tooltip("How many seconds between attempts to spawn and despawn enemies")]
    public float SpawnDelay;
    public float EnemySpawnAmountDropThreshold = 75.0f;
    public float HigherEnemySpawnAmount = 5.0f;
    public float LowerEnemySpawnAmount = 2.0f;

    [NonSerialized]
    public List<GameObject> EnemyPool;
    [NonSerialized]
    public List<GameObject> EnemiesInPlay;

    Coroutine SpawnCoro;

    public void Awake()
    {
        // Set in Awake so that enemies and the environment can reach the manager and the Player
        // from their own Start or Update.
        Instance = this;

        EnemyPool = new List<GameObject>();
        EnemiesInPlay = new List<GameObject>();

        GameManager.OnGameHasStarted += StartSpawning;
    }

    void OnDestroy()
    {
        // Unsubscribing stops the static event from calling into a destroyed manager.
        GameManager.OnGameHasStarted -= StartSpawning;
    }

    void StartSpawning()
    {
        SpawnCoro = StartCoroutine(SpawnCheckerCoroutine());
    }

    void CheckSpawnEnemies()
    {
        // The cap is checked once per batch, so a batch can pass it: at 99 enemies, 2 more
        // attempts can take the count to 101.
        if(EnemiesInPlay.Count >= MaxEnemies)
        {
            return;
        }

        // With the defaults, 60 enemies in play give 5 attempts and 80 give 2.
        float NumberOfEnemiesToSpawn = EnemiesInPlay.Count < EnemySpawnAmountDropThreshold
            ? HigherEnemySpawnAmount
            : LowerEnemySpawnAmount;

        for (int i = 0; i < NumberOfEnemiesToSpawn; i++)
        {
            SpawnEnemy();
        }
    }

    void SpawnEnemy()
    {
        Vector3 SpawnPoint = GetRandomSpawnPoint();

        // A point with any SpawnObstacles collider within MinSpawnDistanceFromObstacle spawns
        // nothing and is not retried, so a batch can yield fewer enemies than attempts.
        if (CanEnemySpawnHere(SpawnPoint))
        {
            // A roll above LargeEnemySpawnRate gives a normal enemy, so at 0.05 about one spawn in
            // twenty is large.
            if (UnityEngine.Random.Range(0.0f, 1.0f) > LargeEnemySpawnRate)
            {
                SpawnEnemy(EnemyType.NormalEnemy, SpawnPoint);
            }
            else
            {
                SpawnEnemy(EnemyType.LargeEnemy, SpawnPoint);
            }

        }
                    
    }

    Vector3 GetRandomSpawnPoint()
    {
        float SpawnDistance = UnityEngine.Random.Range(MinSpawnDistanceFromPlayer, MaxSpawnDistanceFromPlayer);
        float OffsetAngle = UnityEngine.Random.Range(-SpawnAngleOffsetRange, SpawnAngleOffsetRange);

        Vector3 SpawnPoint = Player.transform.forward * SpawnDistance + Player.transform.position;
        // Turned about the player, so the point stays SpawnDistance away within the offset angle.
        SpawnPoint = Utilities.Rotated(SpawnPoint, 0.0f, OffsetAngle, 0.0f, Player.transform.position);
        return SpawnPoint;
    }

    bool CanEnemySpawnHere(Vector3 _pos)
    {
        return Physics.OverlapSphere(_pos, MinSpawnDistanceFromObstacle, SpawnObstacles).Length == 0;
    }

    void CheckDespawnEnemies()
    {
        // Despawns are collected first because DespawnEnemy removes from EnemiesInPlay, which
        // cannot change while it is being enumerated.
        List<GameObject> EnemiesToDespawn = new List<GameObject>();

        foreach(GameObject enemy  in EnemiesInPlay)
        {
            if(Vector3.Distance(enemy.transform.position, Player.transform.position) >= DespawnDistanceFromPlayer)
            {
                EnemiesToDespawn.Add(enemy);
            }
        }

        foreach (GameObject enemy in EnemiesToDespawn)
        {
            DespawnEnemy(enemy);
        }
    }

    void SpawnEnemy(EnemyType _type, Vector3 _pos)
    {
        GameObject Enemy = null;

        // The type is used only to pick a prefab when the pool is empty. Otherwise the first
        // pooled object is reused.
        if (EnemyPool.Count <= 0)
        {
            Enemy = Instantiate(GetEnemyPrefab(_type), new Vector3(_pos.x, _pos.y + EnemySpawnHeightOffset, _pos.z), Quaternion.identity);
        }
        else
        {
            Enemy = EnemyPool[0];
            Enemy.transform.position = new Vector3(_pos.x, _pos.y + EnemySpawnHeightOffset, _pos.z);
            Enemy.SetActive(true);
            EnemyPool.Remove(Enemy);
        }

        EnemiesInPlay.Add(Enemy);
    }

    public void DespawnEnemy(GameObject _enemy)
    {
        _enemy.SetActive(false);
        EnemiesInPlay.Remove(_enemy);
        EnemyPool.Add(_enemy);
    }

    GameObject GetEnemyPrefab(EnemyType _type)
    {
        GameObject Prefab = EnemyPrefabs.Find(x => x.Type == _type).Prefab;
        if (Prefab == null)
        {
            Debug.LogError("EnemySpawnManager: No Prefab found for type " + _type.ToString());
        }

        return Prefab;
    }

    IEnumerator SpawnCheckerCoroutine()
    {
        while (true)
        {
            // The first check runs only after one full SpawnDelay.
            yield return new WaitForSeconds(SpawnDelay);

            CheckDespawnEnemies();
            CheckSpawnEnemies();
        }
    }

}


[Serializable]
public class EnemyPrefabHolder
{
    public EnemyType Type;

    public GameObject Prefab;
}
