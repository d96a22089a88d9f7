/*
 * Each fact restarts the scene with Play and then drives it through typed commands or through
 * private members that Call and Set reach by reflection. Results are read back from live
 * components (All), public fields, and console text captured by Heard. Facts that pass skipIntro
 * false still have the intro running, which lets InputOff show that driving input is ignored
 * there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules, branches and error paths the jobs rest on.
/// </summary>
public class RuleTests : SceneTest
{
    [Fact]
    public void TilePicksObstaclesByWeight()
    {
        Play(skipIntro: false);
        Tile tile = All<Tile>()[0];
        ObstacleData light = ScriptableObject.CreateInstance<ObstacleData>(), heavy = ScriptableObject.CreateInstance<ObstacleData>();
        var entries = new List<ObstacleTableEntry> { new ObstacleTableEntry(light, 1f), new ObstacleTableEntry(heavy, 3f) };
        // The weights sum to 4 and heavy holds 3 of them, so about 3000 of the 4000 draws should
        // return heavy. The cast to object makes the comparison by reference.
        int heavyPicks = Enumerable.Range(0, 4000).Count(_ => Call(tile, "SelectRandomObstacle", entries, 4f) == (object)heavy);

        // The 0.72 to 0.78 band allows for sampling spread around the expected 0.75.
        Assert.InRange(heavyPicks / 4000f, 0.72f, 0.78f);
        // A total of 1000, far above the weights' sum of 4, must still resolve to heavy, the last
        // entry.
        Assert.Same(heavy, Call(tile, "SelectRandomObstacle", entries, 1000f));
        Assert.Null(Call(tile, "SelectRandomObstacle", new List<ObstacleTableEntry>(), 4f));
    }

    [Fact]
    public void TilesRollTheirObstacleCountHandOutItemsFirstAndKeepRocksOffTheAxes()
    {
        Play(skipIntro: false);
        // At x 500 and z 0 the car sits on an axis, so the loaded tiles there must hold no rock.
        Car.transform.position = new Vector3(500, 0.6f, 0);
        Do("wait 0.1");
        Assert.DoesNotContain(All<Obstacle>(), o => o.name == "Rock(Clone)");

        Car.transform.position = new Vector3(500, 0.6f, 500);
        Do("wait 0.1");
        Tile[] far = All<Tile>();
        Assert.All(far, t => Assert.InRange(t.Obstacles.Count, 3, 5));
        Assert.Contains(far, t => t.Obstacles.Count == 5);
        Assert.Contains(far, t => t.Obstacles.Any(o => o.name == "Rock(Clone)"));
        // Only a tile's first obstacle may carry an item, so every later obstacle must have
        // hasItem false.
        Assert.All(far, t => Assert.DoesNotContain(t.Obstacles.Skip(1), o => o.hasItem));
        Assert.InRange(far.Count(t => t.Obstacles[0].hasItem), 5, 20);
    }

    [Fact]
    public void WorldCoordinatesFloorAndTheLoadedSquareIsOdd()
    {
        Play(skipIntro: false);
        EnvironmentManager world = All<EnvironmentManager>()[0];
        // Both coordinates floor with 50-unit cells: -0.5 gives -1, and -50.5/50 = -1.01 gives -2.
        Assert.Equal(new Coordinate(-1, -2), world.PositionToWorldCoord(new Vector3(-0.5f, 0, -50.5f)));
        // 49.9/50 floors to 0, while exactly 50 lands on the next cell, 1.
        Assert.Equal(new Coordinate(0, 1), world.PositionToWorldCoord(new Vector3(49.9f, 0, 50f)));

        // With GroundGridCount 4, the square spans 2 cells on each side of the centre. That gives
        // 5 by 5 = 25 coordinates, with corners (8,-5) and (12,-1) around (10,-3).
        Set(world, "GroundGridCount", 4);
        HashSet<Coordinate> square = world.CalculateLoadedCoords(new Coordinate(10, -3));
        Assert.Equal(25, square.Count);
        Assert.Contains(new Coordinate(8, -5), square);
        Assert.Contains(new Coordinate(12, -1), square);
    }

    [Fact]
    public void BoostMeterFillsChargesUpToTheMaximum()
    {
        Play();
        // Forty meter increases must leave exactly 2 charges with the meter emptied, and the
        // charge icons must show the same count.
        for (int i = 0; i < 40; i++)
            Car.IncreaseBoostMeter();
        Assert.Equal(2, Car.boostCharges);
        Assert.Equal(0f, Car.boostMeter);
        Assert.Equal(2, GameScene.Charges.Count(c => c.enabled));

        // Once charges are at the maximum, further increases neither add a charge nor let the
        // meter stay filled.
        Car.boostCharges = Car.boostChargesMax;
        for (int i = 0; i < 40; i++)
            Car.IncreaseBoostMeter();
        Assert.Equal(Car.boostChargesMax, Car.boostCharges);
        Assert.Equal(0f, Car.boostMeter);
    }

    [Fact]
    public void ReverseIsCappedAtHalfSpeedAndOnlyBrakingFromForwardScreeches()
    {
        Play();
        // Three seconds of reverse input should settle the forward speed near minus half the top
        // speed, with no screech.
        Do("move 0 -1", "wait 3");
        float forwardSpeed = Vector3.Dot(Car.transform.forward, Car.GetComponent<Rigidbody>().velocity);
        Assert.InRange(forwardSpeed, -Car.maxSpeed * 0.5f - 1f, -Car.maxSpeed * 0.5f + 0.5f);
        Assert.False(Car.IsTireScreeching(out _, out _));

        // Braking from forward motion must screech and report braking, with the lateral value
        // inside -1 to 1.
        Do("move 0 1", "wait 3", "move 0 -1");
        Assert.True(Car.IsTireScreeching(out float lateral, out bool braking) && braking);
        Assert.InRange(lateral, -1f, 1f);
    }

    [Fact]
    public void DestroyedObstaclesDropABoxWhenTheyHoldAnItemOrEndADryStreak()
    {
        Play();
        Obstacle Crate(bool hasItem) => Obstacle(EObstacleMobility.Destructable, new Vector3(30, 0, 30), hasItem);

        Game.ObstacleDestroyed(Crate(false));
        Assert.Equal(1, Game.obstacleDryStreak);
        Assert.Empty(All<WeaponBox>());

        Obstacle withItem = Crate(true);
        Game.ObstacleDestroyed(withItem);
        Assert.False(withItem.hasItem);
        Assert.Equal(0, Game.obstacleDryStreak);
        Assert.Single(All<WeaponBox>());

        // With the streak two short of the maximum, the first destroy only counts, and the second
        // reaches the maximum. That second destroy drops a box and resets the streak.
        Game.obstacleDryStreak = Game.maxObstacleDryStreak - 2;
        Game.ObstacleDestroyed(Crate(false));
        Assert.Single(All<WeaponBox>());
        Game.ObstacleDestroyed(Crate(false));
        Assert.Equal(2, All<WeaponBox>().Length);
        Assert.Equal(0, Game.obstacleDryStreak);
        Assert.Equal(2f, Car.boostMeter);
    }

    [Fact]
    public void UpgradesNeedAPrefabAndAFreeSuitablePoint()
    {
        Play();
        var upgrades = Car.GetComponent<CarUpgradeController>();
        // With every Saw prefab removed, picking up a Saw box must log the error, consume the box
        // and attach nothing.
        upgrades.WeaponPrefabs.RemoveAll(h => h.weaponType == WeaponType.Saw);
        Call(Game, "SpawnRandomBox", CarAt + new Vector3(0, -0.6f, 15));
        WeaponBox box = All<WeaponBox>().Single();
        box.weaponType = WeaponType.Saw;
        // The car waits out 1.1 seconds, then drives forward into the box placed 15 units ahead.
        string heard = Heard("wait 1.1", "move 0 1", "wait 1");
        Assert.Contains("[error] CarUpgradeController: No prefab found in Weapon Prefabs list for weapon type: Saw", heard);
        // Unity's overloaded equality makes a destroyed box compare equal to null.
        Assert.True(box == null);
        Assert.Empty(All<Weapon>());

        // The first attach takes the only suitable point, so the second must warn and leave a
        // single weapon.
        upgrades.AttachWeapon(WeaponType.WreckingBall);
        Assert.Contains("[warning] CarUpgradeController: No eligible attachpoints found to add WreckingBall",
            Heard(() => upgrades.AttachWeapon(WeaponType.WreckingBall)));
        Assert.Single(All<Weapon>());
    }

    [Fact]
    public void SpawnTicksSpawnMoreUnderTheThresholdNoneAtTheMaximumOrNearObstacles()
    {
        Play(skipIntro: false);
        Do("wait 0.1");
        // Moving the car to z 1000 puts it far from the obstacles, so a tick spawns its normal
        // batch of 5.
        Car.transform.position = new Vector3(0, 0.6f, 1000);
        Call(Spawner, "CheckSpawnEnemies");
        Assert.Equal(5, Spawner.EnemiesInPlay.Count);

        // With the threshold at 5, a tick adds 2 more, giving 7.
        Spawner.EnemySpawnAmountDropThreshold = 5;
        Call(Spawner, "CheckSpawnEnemies");
        Assert.Equal(7, Spawner.EnemiesInPlay.Count);

        // With MaxEnemies equal to the count in play, a tick adds none.
        Spawner.MaxEnemies = 7;
        Call(Spawner, "CheckSpawnEnemies");
        Assert.Equal(7, Spawner.EnemiesInPlay.Count);

        Spawner.MaxEnemies = 100;
        Car.transform.position = new Vector3(0, 0.6f, -20);
        // A 1000-unit minimum distance from obstacles leaves no valid spawn spot.
        Spawner.MinSpawnDistanceFromObstacle = 1000;
        Call(Spawner, "CheckSpawnEnemies");
        Assert.Equal(7, Spawner.EnemiesInPlay.Count);
    }

    [Fact]
    public void GroupBehavioursSteerByTheNeighboursInRange()
    {
        float Speed(GameObject enemy) => enemy.GetComponent<Rigidbody>().velocity.magnitude;
        float Apart(GameObject a, GameObject b) => Vector3.Distance(a.transform.position, b.transform.position);

        // An enemy with a group behaviour and no neighbours in range must stay still.
        foreach (string lonely in new[] { "FLOCK", "SEPARATION", "ALIGNMENT", "COHESION" })
        {
            Play(skipIntro: false);
            GameObject alone = Enemy(new Vector3(30, 2.6f, 30), lonely);
            Do("wait 0.3");
            Assert.True(Speed(alone) < 0.01f, lonely);
        }

        Play(skipIntro: false);
        GameObject flocker = Enemy(new Vector3(5, 2.6f, 20), "FLOCK");
        GameObject leader = Enemy(new Vector3(5, 2.6f, 21.5f), "SEEK");
        Enemy(new Vector3(6.5f, 2.6f, 20), "SEEK");
        GameObject a = Enemy(new Vector3(30, 2.6f, 30), "SEPARATION"), b = Enemy(new Vector3(32, 2.6f, 30), "SEPARATION");
        GameObject c = Enemy(new Vector3(-30, 2.6f, 30), "COHESION"), d = Enemy(new Vector3(-27.5f, 2.6f, 30), "COHESION");
        Do("wait 0.5");
        Vector3 heading = leader.GetComponent<Rigidbody>().velocity.normalized;
        // The flocker must pick up speed along the heading of the seeker beside it.
        Assert.True(Vector3.Dot(flocker.GetComponent<Rigidbody>().velocity, heading) > 1.5f);
        Assert.True(Apart(a, b) > 3f);
        Assert.True(Apart(c, d) < 2f);
    }

    [Fact]
    public void InputOffIgnoresDrivingButNotStartAndQuit()
    {
        Play(skipIntro: false);
        // With the intro running, driving, drifting and boosting must change nothing: position,
        // charges and camera field of view stay as they were.
        Do("move 0 1", "drift", "boost", "wait 1");
        Assert.Equal(new Vector3(0, 0.6f, -20), CarAt);
        Assert.Equal(1, Car.boostCharges);
        Assert.True(Car.VirtualCamera.m_Lens.FieldOfView < 41);
        Assert.Contains("[sound] Ignition", Heard("start"));
        Do("quit");
        Assert.True(Program.HasQuit);
    }
}
