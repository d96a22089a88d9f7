/*
 * Keeps the run's score, combo and kill counters and the flags for started, paused and game-over
 * states, and passes changes to listeners through static events. Each UpdateComboCount call adds
 * one to the combo and restarts a one-second timer. When Update sees that timer run out, it adds
 * the combo times scoreMultiplier to ScoreCount and broadcasts both values. StartPressed and
 * QuitPressed read the flags together to choose between intro, scene reload, pause and quit.
 * ObstacleDestroyed spawns weapon boxes and forces one after a run of obstacles with no item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public static event System.Action OnKillCountUpdate;
    public static event System.Action<int> OnComboCountUpdate;
    public static event System.Action<int> OnScoreCountUpdate;

    public static event System.Action OnWeaponKill;
    public static event System.Action<int> OnBoost;
    public static event System.Action<int> OnGainBoostCharge;
    public static event System.Action<float> OnSpeedChange;
    public static event System.Action OnGameHasStarted;
    public static event System.Action<bool> OnGameIsPaused;

    /// <summary>
    /// Assigned in Awake with no check for an existing instance, so the last GameManager to wake is
    /// the one every other script reaches.
    /// </summary>
    public static GameManager Instance;

    public int EnemyKillCount;
    public int ComboCount;
    public int scoreMultiplier =100;
    public int ScoreCount;

    public int maxObstacleDryStreak = 25;
    public int obstacleDryStreak=0;

    /// <summary>
    /// Seconds left before the current combo is banked. Every branch that touches it puts it back
    /// to 1, so it only reaches zero after a full second with no new hit.
    /// </summary>
    float comboTimer = 1f;
    bool comboTimerIsOn = false;


    public GameObject WeaponBoxPrefab;
    public IntroController introController;
    public bool SkipIntro;
    public int BoxSpawnKillThreshold = 25;
    public float BoxSpawnDelay = 0.1f;

    public List<WeaponType> PossibleWeaponUpgrades;

    void Awake()
    {
        Instance = this;
    }
    public bool _gameStarted;
    public bool _gamePaused;
    public bool _gameOver;

    [Header("Canvases")]
    public Canvas MainCanvas;
    public Canvas IntroCanvas;
    public Canvas GameOverCanvas;
    public Canvas PauseCanvas;
    
    public void Start()
    {
        if (SkipIntro)
        {
            introController.SkipIntro();
            IntroComplete();
        }
        else 
        {
            introController.PrimeIntro();
        }
    }

    private void Update()
    {
        if (comboTimerIsOn)
        {
            comboTimer -= Time.deltaTime;
        }
        if (comboTimer <= 0)
        {
            // Example: a combo of 4 with multiplier 100 adds 400 to the score, then the combo
            // returns to 0 and both new values are broadcast.
            AddScoreCount(ComboCount * scoreMultiplier);
            ComboCount = 0;
            comboTimerIsOn = false;
            comboTimer = 1;
            ComboUpdateEvent(ComboCount);
            ScoreUpdateEvent(ScoreCount);
        }
    }

    public void IntroComplete()
    {
         OnGameHasStarted?.Invoke();
        // The event fires before the flag is set, so a listener that reads _gameStarted inside
        // OnGameHasStarted still sees false.
        _gameStarted = true;
    }

    public void AddScoreCount(int _score)
    {
        ScoreCount += _score;
    }

    public void UpdateComboCount()
    {
        ComboCount += 1;
        comboTimer = 1f; //reset timer
        comboTimerIsOn =true;
        ComboUpdateEvent(ComboCount);
    }

    public void SpeedChangeEvent(float _speed)
    {
        OnSpeedChange?.Invoke(_speed);
    }

    public void ScoreUpdateEvent(int _score)
    {
        OnScoreCountUpdate?.Invoke(_score);
    }

    public void ComboUpdateEvent(int _combo)
    {
        OnComboCountUpdate?.Invoke(_combo);
    }
    public void WeaponKillEvent()
    {
        OnWeaponKill?.Invoke();
    }

    public void BoostEvent(int _charges)
    {
        OnBoost?.Invoke(_charges);
    }

    public void GainBoostEvent(int _charges)
    {
        OnGainBoostCharge?.Invoke(_charges);
    }

    public void PlayerOneRanOutOfFuel()
    {
        SetCanvas(E_GameState.GameOver);
        _gameOver = true;
        // Fuel drain keeps calling this every frame once fuel is at zero, because _gameStarted
        // stays true; each call repeats the same assignments.
        PlayerManager.Instance.Player.pi.InputActivated = false;
    }

    public void UpdateAllStats()
    {
        // Each weapon kill adds one flat scoreMultiplier to the score now, and the same hit adds
        // again when the combo banks. Example: three quick kills give 300 at once, then 300 more
        // after the timer runs out.
        UpdateComboCount();
        AddScoreCount(scoreMultiplier);
        ScoreUpdateEvent(ScoreCount);
    }

    public void EnemyKilled(Enemy _killed)
    {
        // _killed is not read; listeners get no value and read EnemyKillCount from Instance.
        EnemyKillCount++;
        OnKillCountUpdate?.Invoke();
    }

    public void ObstacleDestroyed(Obstacle _obstacle)
    {
        PlayerManager.Instance.Player.IncreaseBoostMeter();

        // Example with maxObstacleDryStreak 25: after 24 obstacles with no item the streak is 24,
        // so the 25th destroyed obstacle spawns a box whatever its flag says.
        if ( _obstacle.hasItem || obstacleDryStreak >= maxObstacleDryStreak-1)
        {
            // Clearing the flag keeps the same obstacle from yielding a second box if it is
            // reported again.
            _obstacle.hasItem = false;

            SpawnRandomBox(_obstacle.transform.position);

            obstacleDryStreak = 0;
        }
        else
        {
            obstacleDryStreak++;
        }

            
    }
    private void SpawnRandomBox(Vector3 _killLocation)
    {
        // The int overload of Random.Range excludes its upper bound, so every index can be picked;
        // an empty list makes the indexer throw.
        WeaponType carrots = PossibleWeaponUpgrades[Random.Range(0, PossibleWeaponUpgrades.Count)];

        GameObject newBox = Instantiate(WeaponBoxPrefab, _killLocation, Quaternion.identity);

        newBox.GetComponent<WeaponBox>().weaponType = carrots;
    }

    private IEnumerator DelaySpawnRandomBox(Vector3 _killLocation)
    {
        yield return new WaitForSeconds(BoxSpawnDelay);
        SpawnRandomBox(_killLocation);
    }

    public void StartPressed()
    {
        // The started check comes first, so before the intro ends Start always begins the intro,
        // and it only reloads scene 0 after game over.
        if (!_gameStarted)
        {
            introController.StartPlayIntro();
            return;
        }
        else if (_gameOver)
        {
            SceneManager.LoadScene(0);
            return;
        }
        else
        {
            TogglePause();
        }
    }

    public void QuitPressed()
    {
        // From the title, game-over or pause states Quit exits the application. During play it
        // only pauses, so quitting mid-run takes two presses.
        if (!_gameStarted || _gameOver || _gamePaused)
        {
            Application.Quit();
            return;
        }
        else
        {

            TogglePause();
        }
    }

    void TogglePause()
    {
        _gamePaused = !_gamePaused;

        if (_gamePaused)
        {
            // A zero timeScale makes Time.deltaTime zero, which freezes the combo timer and the
            // fuel drain while the game is paused.
            Time.timeScale = 0f;
            SetCanvas(E_GameState.Paused);
        }
        else
        {
            Time.timeScale = 1f;
            SetCanvas(E_GameState.Playing);
        }
    }
    public void SetCanvas(E_GameState _state)
    {
        // All canvases are turned off first so that at most one is active. A state with no case
        // below, such as NoUI, leaves them all hidden.
        IntroCanvas.gameObject.SetActive(false);
        MainCanvas.gameObject.SetActive(false);
        GameOverCanvas.gameObject.SetActive(false);
        PauseCanvas.gameObject.SetActive(false);

        switch (_state)
        {
            default:
                break;
            case E_GameState.Intro:
                IntroCanvas.gameObject.SetActive(true);
                break;
            case E_GameState.Paused:
                PauseCanvas.gameObject.SetActive(true);
                break;
            case E_GameState.Playing:
                MainCanvas.gameObject.SetActive(true);
                break;
            case E_GameState.GameOver:
                GameOverCanvas.gameObject.SetActive(true);
                break;
        }
    }
}
