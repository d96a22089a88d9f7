// Plays the engine's part for the scripts: starts the engine on the scene, turns typed commands
// into the input device's callbacks to PlayerInput, runs frames at 60 a second and prints one
// line of what the screen shows after each command.
using System;
using System.Globalization;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Main reads an optional --seed and --skip-intro, calls Start, prints the first screen, then
/// passes each input line to Command until the game quits or input ends. HasQuit is the shared stop
/// flag. The static constructor hooks it to Application.quitting once, Start clears it, and both
/// Main's loop and Wait's frame loop check it. Command sends a press to the car's PlayerInput and
/// advances one frame, and Wait advances many. Screen and Look only read state, taking the shown
/// values from the UI elements GameScene kept when it built the scene.
/// </summary>
public static class Program
{
    /// <summary>
    /// One frame is 1/60 s, about 0.0167 s, so "wait 1" runs 60 frames and "wait 0.5" runs 30.
    /// </summary>
    const float FrameTime = 1f / 60f;
    const string Commands = "commands: start, quit, move X Y (each -1..1), drift, release, boost, wait S, look";

    public static bool HasQuit { get; private set; }

    static Program()
    {
        // The handler is registered once, in the static constructor, so running Start again never
        // adds a second one.
        Application.quitting += () => HasQuit = true;
    }

    public static void Main(string[] args)
    {
        // seed stays 0 and is ignored unless --seed is present.
        int seedAt = Array.IndexOf(args, "--seed"), seed = 0;
        // ElementAtOrDefault gives null when --seed is the last argument, so TryParse fails there
        // too, just as for "--seed abc", and the program exits with code 1.
        if (seedAt >= 0 && !int.TryParse(args.ElementAtOrDefault(seedAt + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out seed))
        {
            Console.WriteLine("arguments: [--seed N] [--skip-intro]");
            Environment.Exit(1);
        }
        // Without --seed, null is passed and Random's state is left as it is.
        Start(seedAt >= 0 ? seed : (int?)null, args.Contains("--skip-intro"));
        Console.WriteLine(Screen());
        string line;
        while (!HasQuit && (line = Console.ReadLine()) != null)
            Console.WriteLine(Command(line));
    }

    /// <summary>
    /// Loads the scene afresh and runs its first frame.
    /// </summary>
    public static void Start(int? seed, bool skipIntro)
    {
        // Seeded before the scene is built, so every random draw during the build and afterwards
        // follows the seed.
        if (seed.HasValue)
            UnityEngine.Random.InitState(seed.Value);
        // Build copies this value into GameManager's SkipIntro field, so it must be set before the
        // scene is built.
        GameScene.SkipIntro = skipIntro;
        // A previous run may have quit, and a stale true would end Main's loop and Wait at once.
        HasQuit = false;
        Engine.RegisterScene(0, GameScene.Build);
        Engine.Start(0);
        // One frame runs the owed fixed steps, Start and the first Update, so the first Screen
        // sees initialised UI.
        Engine.Frame(FrameTime);
    }

    public static void Wait(float seconds)
    {
        // The count is rounded from seconds / FrameTime: "wait 0.001" gives 0 frames and a
        // negative time gives none. It stops early once the game quits.
        for (int i = 0; i < Math.Round(seconds / FrameTime) && !HasQuit; i++)
            Engine.Frame(FrameTime);
    }

    /// <summary>
    /// Runs one typed command and returns what the screen then shows. An input command reaches
    /// PlayerInput as the device's callback and is followed by one frame.
    /// </summary>
    public static string Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        PlayerInput input = PlayerManager.Instance.Player.pi;
        // One Performed context is shared by all the button-like commands.
        var press = new InputAction.CallbackContext(InputActionPhase.Performed);
        switch (words.FirstOrDefault())
        {
            case "start":
                input.OnStart(press);
                break;
            case "quit":
                input.OnQuit(press);
                break;
            // A move with a missing or unparsable number fails the guard and falls to default,
            // which prints the command list. Values are clamped, so "move 2 -0.5" sends (1, -0.5).
            case "move" when words.Length == 3 && Number(words[1], out float x) && Number(words[2], out float y):
                var stick = new Vector2(Mathf.Clamp(x, -1f, 1f), Mathf.Clamp(y, -1f, 1f));
                // A stick of exactly (0, 0) is sent as Canceled, like a stick let go, rather than
                // as a Performed zero.
                bool letGo = stick.x == 0 && stick.y == 0;
                input.OnMove(new InputAction.CallbackContext(letGo ? InputActionPhase.Canceled : InputActionPhase.Performed, stick));
                break;
            case "drift":
                input.OnBrake(press);
                break;
            case "release":
                // Ends the brake that "drift" started, by the Canceled phase.
                input.OnBrake(new InputAction.CallbackContext(InputActionPhase.Canceled));
                break;
            case "boost":
                input.OnBoost(press);
                break;
            // wait has run its own frames, so it returns without the extra frame the input
            // commands get.
            case "wait" when words.Length == 2 && Number(words[1], out float seconds):
                Wait(seconds);
                return Screen();
            case "look":
                // look advances no time; it only adds the nearby list above the screen line.
                return Look() + "\n" + Screen();
            default:
                return Commands;
        }
        // An input callback may have raised Application.quitting; in that case no further frame is
        // run.
        if (HasQuit)
            return "[quit]";
        Engine.Frame(FrameTime);
        return Screen();
    }

    static bool Number(string word, out float value) => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    public static string Screen()
    {
        GameManager game = GameManager.Instance;
        // The first active canvas in this order counts as showing. If none is active, showing is
        // null and the line says NoUI.
        Canvas showing = new[] { game.IntroCanvas, game.MainCanvas, game.PauseCanvas, game.GameOverCanvas }.FirstOrDefault(c => c.gameObject.activeSelf);
        if (showing == game.GameOverCanvas)
            return $"[GameOver] score {GameScene.OverScore.text} | kills {GameScene.OverKills.text}";
        // The highest Priority wins; both cameras are built at 10, so on a tie the order from
        // FindObjectsOfType decides.
        CinemachineVirtualCamera live = UnityEngine.Object.FindObjectsOfType<CinemachineVirtualCamera>().OrderByDescending(c => c.Priority).First();
        CarController car = PlayerManager.Instance.Player;
        // Only attach points that hold an attachment are listed, each as type@location durability.
        var weapons = car.GetComponent<CarUpgradeController>().AttachPoints.Where(a => a.HasAttachment())
            .Select(a => $"{a.CurrentAttachment.weaponType}@{a.Location} {a.CurrentAttachment.Durability}");
        // The boost figure is the number of enabled charge images, not a value read from the car.
        return $"[{(showing ? showing.name : "NoUI")}] camera {live.name} | speed {GameScene.SpeedText.text} (bar {GameScene.SpeedBar.fillAmount:F2})" +
            $" | score {GameScene.ScoreText.text} | combo {GameScene.ComboText.text} | kills {GameScene.KillText.text} | fuel {GameScene.FuelText.text}" +
            $" | boost {GameScene.Charges.Count(c => c.enabled)} | weapons [{string.Join(", ", weapons)}] | car {car.transform.position}";
    }

    /// <summary>
    /// What is near the car, nearest first, with offsets across (x) and ahead (z) in world units.
    /// </summary>
    static string Look()
    {
        Vector3 car = PlayerManager.Instance.Player.transform.position;
        // "(Clone)" is stripped so that instantiated copies show their template's name. A box is
        // named by its weapon type.
        var things = UnityEngine.Object.FindObjectsOfType<Obstacle>().Select(o => (o.name.Replace("(Clone)", "").ToLowerInvariant(), o.transform.position))
            .Concat(UnityEngine.Object.FindObjectsOfType<WeaponBox>().Select(b => ("box " + b.weaponType, b.transform.position)))
            .Concat(UnityEngine.Object.FindObjectsOfType<Enemy>().Select(e => (e.name.Replace("(Clone)", ""), e.transform.position)))
            .Select(t => (name: t.Item1, offset: t.Item2 - car)).Where(t => t.offset.magnitude < 120).OrderBy(t => t.offset.magnitude).Take(12)
            .Select(t => FormattableString.Invariant($"{t.name} at ({t.offset.x:+0.0;-0.0}, {t.offset.z:+0.0;-0.0})"));
        // When nothing is in range, the line reads "near: nothing".
        return "near: " + (things.Any() ? string.Join("; ", things) : "nothing");
    }
}
