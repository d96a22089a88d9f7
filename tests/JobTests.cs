/*
 * Plays the game scene through the SceneTest helpers and checks one feature per test. Play loads a
 * fresh scene, optionally on the intro; Do and Heard feed it commands such as "move x y", "wait
 * seconds", "drift", "release", "boost", "start" and "quit", and Heard also returns the printed
 * "[sound]", "[camera]", "[log]" and "[warning]" lines, so each can be tied to the step that
 * caused it. Checks then read the screen line, HUD texts, the car, the spawner and the managers.
 * Objects taken before a later Play or a destroying event compare equal to null afterwards, which
 * several tests use to prove destruction.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One short test a job, through the scene as the example builds and drives it.
/// </summary>
public class JobTests : SceneTest
{
    [Fact]
    public void IntroDrivesThroughTheFenceAndHandsOverToPlay()
    {
        // The start house is read while the intro runs, so that its removal at hand-over shows as
        // the reference comparing equal to null.
        Assert.StartsWith("[Intro] camera IntroCamera", Play(skipIntro: false));
        GameObject house = Game.introController.StartHouseArea;
        // Start on the intro lights the engine and hides the UI, yet control stays off while the
        // car drives itself.
        Assert.Contains("[sound] Ignition", Heard("start"));
        Assert.StartsWith("[NoUI] camera IntroCamera", Program.Screen());
        Assert.False(Car.pi.InputActivated);

        // After 5.5 s the car has broken through the fence: the fence pieces are gone, it is past
        // z = -8 and the main camera has taken over, with the UI still hidden.
        string heard = Heard("wait 5.5");
        Assert.Contains("[sound] WoodBreak", heard);
        Assert.Empty(All<SimpleExplodingFence>());
        Assert.True(CarAt.z > -8);
        Assert.StartsWith("[NoUI] camera MainCamera", Program.Screen());

        // Another 2.5 s finish the hand-over: theme music, the main UI and player input, and the
        // start house is destroyed.
        heard = Heard("wait 2.5");
        Assert.Contains("[sound] Theme", heard);
        Assert.StartsWith("[Main] camera MainCamera", Program.Screen());
        Assert.True(Car.pi.InputActivated);
        Assert.True(house == null);
        // Enemies only start arriving after the hand-over; two seconds are enough for the first.
        Do("wait 2");
        Assert.NotEmpty(Spawner.EnemiesInPlay);

        // Skipping the intro lands straight in the main state with input on.
        Assert.StartsWith("[Main] camera MainCamera", Play(skipIntro: true));
        Assert.True(Car.pi.InputActivated);
    }

    [Fact]
    public void ThrottleSpeedsUpToTheCapAndSteeringTurnsOnlyWhenMoving()
    {
        Play();
        // Steering at a standstill leaves the heading exactly forward, as the car turns only while
        // moving.
        Do("move 1 0", "wait 1");
        Assert.Equal(Vector3.forward, Car.transform.forward);

        // Three seconds of full throttle bring the car near its cap of about 20; the HUD shows
        // speed × 3 truncated and fills the bar by speed × 3 / 200, so 20.1 gives "60" and about
        // 0.30.
        Do("move 0 1", "wait 3");
        float speed = Car.GetVelocityMagnitude();
        Assert.InRange(speed, 19f, 21f);
        Assert.Equal(((int)(speed * 3)).ToString(), GameScene.SpeedText.text);
        Assert.Equal(speed * 3 / 200, GameScene.SpeedBar.fillAmount, 2);

        // Steering right at speed turns the car by more than 30 degrees in half a second, so
        // forward.x passes 0.5.
        Do("move 1 1", "wait 0.5");
        Assert.True(Car.transform.forward.x > 0.5f);

        // Without throttle it coasts to under half that speed within two seconds.
        Do("move 0 0", "wait 2");
        Assert.True(Car.GetVelocityMagnitude() < speed / 2);
    }

    [Fact]
    public void DriftingWhileSlidingScreechesAndWidensTheCamera()
    {
        Play();
        // Speed is built first so that the drift with full steering makes the car slide; the
        // screech is then a sliding one, and braking is reported false.
        Do("move 0 1", "wait 2", "drift", "move 1 1", "wait 0.6");
        // Get reads a member by its name, here the first wheel handler's left trail.
        var trail = Get<TrailRenderer>(All<WheelTrailHandler>()[0], "leftTrailRenderer");
        var screech = All<CarSFXHandler>()[0].tireScreechSource;
        Assert.True(Car.IsTireScreeching(out _, out bool braking) && !braking);
        Assert.True(trail.emitting);
        Assert.True(screech.volume > 0.8f);
        // The field of view opens past 45 while drifting and must ease back below 42 once the
        // drift is released.
        Assert.True(Car.VirtualCamera.m_Lens.FieldOfView > 45);

        // Releasing and driving straight for a second stops the marks and fades the screech under
        // 0.1.
        Do("release", "move 0 1", "wait 1");
        Assert.False(trail.emitting);
        Assert.True(screech.volume < 0.1f);
        Assert.True(Car.VirtualCamera.m_Lens.FieldOfView < 42);
    }

    [Fact]
    public void BoostSpendsAChargeToPushTheCar()
    {
        Play();
        // The effect is taken from a first load and the scene is loaded again, so the check below
        // shows the boost never starts an effect of the replaced scene.
        ParticleSystem unloaded = Get<ParticleSystem>(All<WheelTrailHandler>()[0], "boostVFX");
        Play();
        Do("move 0 1", "wait 2");
        // One boost plays the whoosh, shakes the camera from the Rumble source, pushes the car
        // past 35 and empties every charge icon.
        string heard = Heard("boost");
        Assert.Contains("[sound] Woosh", heard);
        Assert.Contains("[camera] impulse from Rumble", heard);
        Assert.True(Car.GetVelocityMagnitude() > 35);
        Assert.False(unloaded.isPlaying);
        Assert.Equal(0, GameScene.Charges.Count(c => c.enabled));
        // The boost raises chromatic aberration above 2.5, and it decays to 0.1 or less within a
        // second.
        var aberration = Get<UnityEngine.Rendering.Universal.ChromaticAberration>(Car.postProcessingControl, "myChromaticAberration");
        Assert.True(aberration.intensity.value > 2.5f);
        Do("wait 1");
        Assert.True(aberration.intensity.value <= 0.1f);

        // With no charge left, a second boost plays nothing and the count stays at zero, not
        // negative.
        Assert.DoesNotContain("Woosh", Heard("boost"));
        Assert.Equal(0, Car.boostCharges);
    }

    [Fact]
    public void EnemiesSpawnAheadFarOnesGoBackToThePoolForReuse()
    {
        Play();
        // Moving the car 1000 ahead of the start gives the spawner room to place enemies around
        // it; just over two seconds later there are five.
        Car.transform.position = new Vector3(0, 0.6f, 1000);
        Do("wait 2.05");
        Assert.Equal(5, Spawner.EnemiesInPlay.Count);
        foreach (GameObject enemy in Spawner.EnemiesInPlay)
        {
            // Distance and angle are checked on the ground plane against the spawner's own limits,
            // with 0.01 of slack for rounding.
            Vector3 offset = enemy.transform.position - CarAt;
            offset.y = 0;
            Assert.InRange(offset.magnitude, Spawner.MinSpawnDistanceFromPlayer - 0.01f, Spawner.MaxSpawnDistanceFromPlayer + 0.01f);
            Assert.True(Vector3.Angle(Vector3.forward, offset) <= Spawner.SpawnAngleOffsetRange + 0.01f);
        }

        // Another 1000 ahead leaves this enemy far behind; it comes back as the same object,
        // active and within 110 of the car, while in play plus pooled stays five, so it was
        // recycled through the pool and no new enemy was made.
        GameObject far = Spawner.EnemiesInPlay[0];
        Car.transform.position = new Vector3(0, 0.6f, 2000);
        Do("wait 2");
        Assert.Contains(far, Spawner.EnemiesInPlay);
        Assert.True(far.activeSelf && Vector3.Distance(far.transform.position, CarAt) < 110);
        Assert.Equal(5, Spawner.EnemiesInPlay.Count + Spawner.EnemyPool.Count);
    }

    [Fact]
    public void SeekingEnemiesCloseInAndTurnOffObstacles()
    {
        // Staying on the intro keeps the car parked, so both seekers chase a fixed point.
        Play(skipIntro: false);
        GameObject seeker = Enemy(new Vector3(20, 2.6f, -20), "SEEK");
        GameObject blocked = Enemy(new Vector3(0, 2.6f, 20), "SEEK");
        // The blocked seeker starts on x = 0, with a static obstacle at z = 5 on the same line.
        Obstacle(EObstacleMobility.Static, new Vector3(0, 0, 5));
        float before = Vector3.Distance(seeker.transform.position, CarAt);
        float widest = 0;
        // The largest sideways offset over thirty 0.1 s steps shows whether it swerved: anything
        // over 1 means it left the x = 0 line.
        for (int i = 0; i < 30; i++)
        {
            Do("wait 0.1");
            widest = System.Math.Max(widest, Mathf.Abs(blocked.transform.position.x));
        }
        // The free seeker must have gained more than 10 on the car in those 3 s.
        Assert.True(Vector3.Distance(seeker.transform.position, CarAt) < before - 10);
        Assert.True(widest > 1f);

        // One back from the pool steers off from where it now stands, not where it last was.
        Play(skipIntro: false);
        GameObject reused = Enemy(new Vector3(0, 2.6f, 100), "SEEK");
        Do("wait 2");
        Spawner.DespawnEnemy(reused);
        Obstacle(EObstacleMobility.Static, new Vector3(-20, 0, 10));
        // Same proves that the pool handed back the despawned enemy for the new spot.
        Assert.Same(reused, Enemy(new Vector3(-20, 2.6f, 20), "SEEK"));
        Do("wait 1");
        Assert.True(reused.transform.position.z > 13);
    }

    [Fact]
    public void RammingKillsEnemiesAndRewardsOnlyScreechingHits()
    {
        Play();
        Do("move 0 1", "wait 2");
        // Dropped 4 ahead of a car at full speed, the enemy is hit within 0.05 s.
        GameObject enemy = Enemy(CarAt + new Vector3(0, 2, 4));
        string heard = Heard("wait 0.05");
        Assert.Contains("[sound] Pop", heard);
        Assert.Contains("[sound] Slap", heard);
        Assert.Contains("[camera] impulse from Bump", heard);
        Assert.Equal("1", GameScene.KillText.text);
        Assert.Single(All<BloodVFX>());
        Assert.False(enemy.activeSelf);
        Assert.Contains(enemy, Spawner.EnemyPool);
        // The kill leaves the car below 5, and a hit without a screech adds no combo.
        Assert.True(Car.GetVelocityMagnitude() < 5);
        Assert.Equal("x0", GameScene.ComboText.text);
        // For about a second after a kill the wheels lay blood marks, then tyre marks again.
        var trail = Get<TrailRenderer>(All<WheelTrailHandler>()[0], "leftTrailRenderer");
        Assert.Equal("BloodMarks", trail.material.name);
        Do("wait 1.1");
        Assert.Equal("TyreMarks", trail.material.name);

        // Pulling back at speed makes the tyres screech while braking, so this kill counts: combo
        // x1, 100 points, half the boost meter and some fuel back.
        Do("wait 2", "move 0 -1");
        float fuel = PlayerManager.Instance.PlayerOneFuel;
        Enemy(CarAt + new Vector3(0, 2, 4));
        Do("wait 0.05");
        Assert.Equal("x1", GameScene.ComboText.text);
        Assert.Equal("100", GameScene.ScoreText.text);
        Assert.Equal(0.5f, Car.boostMeter);
        Assert.True(PlayerManager.Instance.PlayerOneFuel > fuel);

        // In a fresh scene a slow hit, after 0.2 s of throttle, must not throw the car backwards
        // along its heading.
        Play();
        Do("move 0 1", "wait 0.2");
        Enemy(CarAt + new Vector3(0, 2, 4));
        Do("wait 0.05");
        Assert.True(Vector3.Dot(Car.transform.forward, Car.GetComponent<Rigidbody>().velocity) >= 0);
    }

    [Fact]
    public void WeaponBoxesArmTheCarAndWeaponsWearDownWithKills()
    {
        Play();
        // Call runs the game's SpawnRandomBox by name, putting a box 15 ahead at ground level, 0.6
        // under the car's centre.
        Call(Game, "SpawnRandomBox", CarAt + new Vector3(0, -0.6f, 15));
        WeaponBox box = All<WeaponBox>().Single();
        Do("wait 1.1", "move 0 1", "wait 1");
        // Picking the box up destroys it, yet its weaponType can still be read from the C# object.
        Assert.True(box == null);
        // Exactly one attach point is armed, at a location that weapon type allows.
        AttachPoint armed = Car.GetComponent<CarUpgradeController>().AttachPoints.Single(p => p.HasAttachment());
        Assert.Contains(armed.Location, box.weaponType.GetPossibleAttachLocations());
        Assert.Equal(box.weaponType, armed.CurrentAttachment.weaponType);

        Play();
        Car.GetComponent<CarUpgradeController>().AttachWeapon(WeaponType.WreckingBall);
        Weapon ball = All<Weapon>().Single();
        Do("wait 0.1");
        // The wrecking ball trails the car, so an enemy 5.5 behind meets it; one kill leaves the
        // ball at 29.
        Enemy(CarAt + new Vector3(0, 2, -5.5f));
        Do("wait 0.05");
        Assert.Equal(29, ball.Durability);
        Assert.Equal("1", GameScene.KillText.text);
        Assert.Equal("100", GameScene.ScoreText.text);
        Assert.Equal(0.5f, Car.boostMeter);
        // Fuel must stay above 100 − 0.15 × 0.3 = 99.955, 0.15 being the seconds waited since this
        // load.
        Assert.True(PlayerManager.Instance.PlayerOneFuel > 100 - 0.15f * 0.3f);

        // At durability 1 the next kill wears the weapon out: it is destroyed and no attach point
        // holds anything.
        ball.Durability = 1;
        Enemy(CarAt + new Vector3(0, 2, -5.5f));
        Do("wait 0.05");
        Assert.True(ball == null);
        Assert.DoesNotContain(Car.GetComponent<CarUpgradeController>().AttachPoints, p => p.HasAttachment());
    }

    [Fact]
    public void HitsWithinASecondBuildAComboThatIsBankedASecondLater()
    {
        Play();
        Car.GetComponent<CarUpgradeController>().AttachWeapon(WeaponType.WreckingBall);
        Do("wait 0.1");
        // Two kills 0.5 s apart build the combo to x2 at 100 points each; 1.1 s after the last one
        // it is banked, adding 200 here, so 200 becomes 400 and the combo reads x0.
        Enemy(CarAt + new Vector3(0, 2, -5.5f));
        Do("wait 0.5");
        Enemy(CarAt + new Vector3(0, 2, -5.5f));
        Do("wait 0.5");
        Assert.Equal("x2", GameScene.ComboText.text);
        Assert.Equal("200", GameScene.ScoreText.text);
        Do("wait 0.6");
        Assert.Equal("x0", GameScene.ComboText.text);
        Assert.Equal("400", GameScene.ScoreText.text);
    }

    [Fact]
    public void FuelDrainsUntilTheGameIsOver()
    {
        Play();
        Do("wait 2");
        Assert.Equal("99", GameScene.FuelText.text);
        // Score and kills are set directly so the game-over line can be checked; with 0.1 fuel
        // left the game ends within a second.
        Game.ScoreCount = 300;
        Game.EnemyKillCount = 4;
        PlayerManager.Instance.PlayerOneFuel = 0.1f;
        Assert.Equal("[GameOver] score 300 | kills 4", Do("wait 1"));
        // After game over input is off, so throttle leaves the velocity exactly zero.
        Assert.False(Car.pi.InputActivated);
        Do("move 0 1", "wait 1");
        Assert.Equal(Vector3.zero, Car.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void StartAndQuitPauseResumeRestartAndQuit()
    {
        Play();
        Do("move 0 1", "wait 1");
        // Start pauses: the time scale drops to 0 and the car stays put through a second of
        // waiting; start again resumes, and half a second then moves the car more than 5.
        Assert.StartsWith("[Pause]", Do("start"));
        Vector3 paused = CarAt;
        Do("wait 1");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(paused, CarAt);
        Assert.StartsWith("[Main]", Do("start"));
        Do("wait 0.5");
        Assert.True(CarAt.z > paused.z + 5);

        // Quit during play opens the pause screen first; a second quit leaves the game.
        Assert.StartsWith("[Pause]", Do("quit"));
        Do("quit");
        Assert.True(Program.HasQuit);

        Play(skipIntro: false);
        // On the intro one quit is enough.
        Do("quit");
        Assert.True(Program.HasQuit);

        Play();
        GameManager before = Game;
        // Emptying the fuel ends the game and start then reloads it: the old GameManager is
        // destroyed, the main screen returns and fuel is refilled above 99.
        PlayerManager.Instance.PlayerOneFuel = 0;
        Do("wait 0.1", "start", "wait 0.1");
        Assert.True(before == null);
        Assert.StartsWith("[Main]", Program.Screen());
        Assert.True(PlayerManager.Instance.PlayerOneFuel > 99);
        // Quit from game over leaves the game at once.
        PlayerManager.Instance.PlayerOneFuel = 0;
        Do("wait 0.1", "quit");
        Assert.True(Program.HasQuit);
    }

    [Fact]
    public void TilesStreamAroundTheCarWithTheirObstaclesAndEnemies()
    {
        Play(skipIntro: false);
        Tile[] tiles = All<Tile>();
        // Twenty-five tiles at distinct positions, all within 100 of the point (0, -50) on each
        // axis.
        Assert.Equal(25, tiles.Length);
        Assert.Equal(25, tiles.Select(t => (t.transform.position.x, t.transform.position.z)).Distinct().Count());
        // The car starts in the row of tiles centred on z = -50.
        Assert.True(tiles.All(t => Mathf.Abs(t.transform.position.x) <= 100 && Mathf.Abs(t.transform.position.z + 50) <= 100));
        // A back-row tile with an obstacle is chosen; one enemy stands on its centre and another
        // is offset 20 in x and -20 in z toward its edge.
        Tile back = tiles.First(t => t.transform.position.z == -150 && t.Obstacles.Count > 0);
        Obstacle onBack = back.Obstacles[0];
        GameObject enemy = Enemy(back.transform.position + new Vector3(0, 2.6f, 0));
        GameObject nearEdge = Enemy(back.transform.position + new Vector3(20, 2.6f, -20));

        // Moving the car to z = 30 shifts the grid forward: a row at z = 100 appears and the z =
        // -150 row goes with its obstacles, while its enemies return to the pool rather than being
        // destroyed.
        Car.transform.position = new Vector3(0, 0.6f, 30);
        Do("wait 0.1");
        tiles = All<Tile>();
        Assert.Equal(25, tiles.Length);
        Assert.Contains(tiles, t => t.transform.position.z == 100);
        Assert.DoesNotContain(tiles, t => t.transform.position.z == -150);
        Assert.True(back == null && onBack == null);
        Assert.False(enemy.activeSelf);
        Assert.Contains(enemy, Spawner.EnemyPool);
        Assert.Contains(nearEdge, Spawner.EnemyPool);
    }

    [Fact]
    public void CratesBreakAndRocksStand()
    {
        Play();
        Do("wait 0.1");
        // No throttle is given: the crate is placed 3.5 ahead, close enough to meet the car, and
        // breaking it adds half a boost and drops its item as a weapon box.
        Obstacle crate = Obstacle(EObstacleMobility.Destructable, CarAt + new Vector3(0, -0.6f, 3.5f), hasItem: true);
        string heard = Heard("wait 0.1");
        Assert.Contains("[sound] WoodBreak", heard);
        Assert.True(crate == null);
        Assert.Equal(0.5f, Car.boostMeter);
        Assert.Single(All<WeaponBox>());
        // The pieces fly more than 5 apart in half a second and are all gone, with the broken
        // obstacle, 6 s later.
        Rigidbody[] pieces = All<BrokenObstacle>().Single().pieces.ToArray();
        Do("wait 0.5");
        Assert.True(Vector3.Distance(pieces[0].position, pieces[3].position) > 5);
        Do("wait 6");
        Assert.Empty(All<BrokenObstacle>());
        Assert.True(pieces.All(p => p == null));

        // A static rock at the same spot logs and sounds a crash and stays.
        Obstacle rock = Obstacle(EObstacleMobility.Static, CarAt + new Vector3(0, -0.6f, 3.5f));
        heard = Heard("wait 0.1");
        Assert.Contains("[log] Crash", heard);
        Assert.Contains("[sound] Crash", heard);
        Assert.True(rock != null);
    }

    [Fact]
    public void BloodParticlesLeaveDecalsOnBodiesUpToTheLimit()
    {
        Play();
        Enemy(CarAt + new Vector3(0, 2, 4));
        Do("wait 0.1");
        ParticleSystem blood = All<BloodVFX>().Single().part;
        // Fifteen hit points against a limit of ten decals: hits on an obstacle leave none, hits
        // on the car leave ten, and further hits on the car add no more.
        Vector3[] points = Enumerable.Range(0, 15).Select(i => new Vector3(i, 0, 0)).ToArray();
        blood.Collide(Obstacle(EObstacleMobility.Static, new Vector3(0, 0, 40)).gameObject, points);
        Assert.DoesNotContain(All<MeshRenderer>(), r => r.name == "BloodDecal(Clone)");
        blood.Collide(Car.gameObject, points);
        Assert.Equal(10, All<MeshRenderer>().Count(r => r.name == "BloodDecal(Clone)"));
        blood.Collide(Car.gameObject, points);
        Assert.Equal(10, All<MeshRenderer>().Count(r => r.name == "BloodDecal(Clone)"));
    }

    [Fact]
    public void SoundsPlayByNameAndRandomisersPickAClip()
    {
        Play();
        // Sounds are looked up by name on the audio manager.
        Sound theme = AudioManager.Instance.sounds.Single(s => s.name == "Theme");
        Assert.Contains("[sound] Woosh", Heard(() => AudioManager.Instance.Play("Woosh")));
        AudioManager.Instance.Play("Theme");
        Assert.True(theme.source.isPlaying);
        AudioManager.Instance.StopPlaying("Theme");
        Assert.False(theme.source.isPlaying);
        // Playing sets the source pitch to a random value within half either way of the sound's
        // pitch, so it differs from that pitch.
        Assert.NotEqual(theme.pitch, theme.source.pitch);
        Assert.InRange(theme.source.pitch, theme.pitch * 0.5f, theme.pitch * 1.5f);
        // An unknown name logs a warning instead of throwing.
        Assert.Contains("[warning] Sound: Nope not found!", Heard(() => AudioManager.Instance.StopPlaying("Nope")));
        // Line endings are normalised so the match also works with \r\n; RandomisePop plays one of
        // Pop1 to Pop3.
        Assert.Matches(@"\[sound\] Pop[123]\n", Heard(AudioManager.Instance.RandomisePop).Replace("\r", ""));
    }
}
