using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The scripts share static state (singletons, static events, Time), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's scene afresh and drives it through the example's commands.
/// </summary>
public abstract class SceneTest
{
    protected static CarController Car => PlayerManager.Instance.Player;
    protected static GameManager Game => GameManager.Instance;
    protected static EnemySpawnManager Spawner => EnemySpawnManager.Instance;
    protected static Vector3 CarAt => Car.transform.position;

    protected static string Play(bool skipIntro = true, int seed = 1)
    {
        Program.Start(seed, skipIntro);
        return Program.Screen();
    }

    protected static string Do(params string[] commands)
    {
        string shown = null;
        foreach (string command in commands)
            shown = Program.Command(command);
        return shown;
    }

    /// <summary>
    /// What the commands print: sounds, camera impulses, log lines and screens.
    /// </summary>
    protected static string Heard(params string[] commands) => Heard(() => Do(commands));

    protected static string Heard(Action action)
    {
        TextWriter console = Console.Out;
        var heard = new StringWriter();
        Console.SetOut(heard);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return heard.ToString();
    }

    protected static T Get<T>(object target, string field) => (T)GameScene.Field(target.GetType(), field).GetValue(target);

    protected static void Set(object target, string field, object value) => GameScene.Set(target, field, value);

    protected static object Call(object target, string method, params object[] arguments) =>
        target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .First(m => m.Name == method && m.GetParameters().Length == arguments.Length).Invoke(target, arguments);

    /// <summary>
    /// Spawns a normal enemy the spawner's way (from the pool or the prefab, lifted by its height
    /// offset), optionally with another steering behaviour.
    /// </summary>
    protected static GameObject Enemy(Vector3 at, string behaviour = null)
    {
        Call(Spawner, "SpawnEnemy", EnemyType.NormalEnemy, at - Vector3.up * Spawner.EnemySpawnHeightOffset);
        GameObject enemy = Spawner.EnemiesInPlay.Last();
        if (behaviour != null)
            Set(enemy.GetComponent<EnemyMovement>(), "Behaviour", behaviour);
        return enemy;
    }

    /// <summary>
    /// An obstacle from the tile data's table, set up the way Tile places one.
    /// </summary>
    protected static Obstacle Obstacle(EObstacleMobility mobility, Vector3 at, bool hasItem = false)
    {
        var tileData = Get<System.Collections.Generic.List<TileData>>(UnityEngine.Object.FindObjectsOfType<EnvironmentManager>()[0], "tileData")[0];
        ObstacleData data = tileData.ObstacleTable.Obstacles.Select(e => e.obstacle).First(d => d.mobility == mobility);
        Obstacle obstacle = UnityEngine.Object.Instantiate(data.obstaclePrefab).GetComponent<Obstacle>();
        obstacle.OnIntantiate(data, hasItem);
        obstacle.transform.position = at;
        return obstacle;
    }

    protected static T[] All<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>();
}
