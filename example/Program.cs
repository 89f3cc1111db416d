/*
 * Drives a scene from standard input. It registers the scenes built in code and loads the one
 * named by the first argument, or MainMenu. It then steps one frame and reads commands a line at a
 * time until input ends or the application quits. Run dispatches each command by its first word:
 * it presses simulated keys or the mouse, acts on a named UI control, or prints what the screen
 * shows. Commands that act on the game advance it through Frames. The quit and loaded flags are
 * the state shared with the engine's event handlers.
 */
using System;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: loads a scene, runs the frames and feeds the game keys and clicks read
/// from typed commands, one a line.
/// </summary>
public static class Program
{
    /// <summary>
    /// Set by the Application.quitting handler; it ends the command loop and cuts any frame run
    /// short.
    /// </summary>
    private static bool quit;
    /// <summary>
    /// Set by the sceneLoaded handler and cleared before each step, so after a step it tells
    /// whether that step loaded a scene.
    /// </summary>
    private static bool loaded;

    public static void Main(string[] args)
    {
        PlayerPrefs.UseFile("game.prefs");
        // Registration must come before LoadScene below, since the load finds each scene's builder
        // by its name.
        Scenes.Register();
        Application.quitting += () => quit = true;
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            Console.WriteLine($"Scene loaded: {scene.name}");
            loaded = true;
        };

        SceneManager.LoadScene(args.Length > 0 ? args[0] : "MainMenu");
        // Steps the first frame before any command is read; if the load lands in it, Frames steps
        // one more.
        Frames(1);

        string line;

        // Stops when ReadLine gives null at end of input, or once a command's frames have raised
        // quitting.
        while (!quit && (line = Console.ReadLine()) != null)
        {
            // Blank lines are skipped without being echoed.
            if (line.Trim().Length == 0)
                continue;

            Console.WriteLine("> " + line.Trim());
            // RemoveEmptyEntries folds runs of spaces, so 'hold  wd 0.5' still gives three words.
            // Because the line is trimmed and not blank, words[0] always exists.
            Run(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        if (quit)
            Console.WriteLine("Quit.");
    }

    /// <summary>
    /// The when guards check the word count, so 'hold w' with no time falls to the default branch
    /// and prints the usage.
    /// </summary>
    private static void Run(string[] words)
    {
        switch (words[0])
        {
            case "hold" when words.Length == 3:
                Hold(words[1], Seconds(words[2]));
                break;
            // press holds for one frame and then steps one more frame with the key up, so the game
            // sees both the press and the release. hold ends with the keys released but runs no
            // frame afterwards.
            case "press" when words.Length == 2:
                Hold(words[1], 1);
                Frames(1);
                break;
            // click has no word-count guard, so any words after it are ignored.
            case "click":
                Hold("mouse", 1);
                Frames(1);
                break;
            case "wait" when words.Length == 2:
                Frames(Seconds(words[1]));
                break;
            case "button" when words.Length == 2:
                Control<Button>(words[1], button => button.onClick.Invoke());
                break;
            case "slider" when words.Length == 3:
                Control<Slider>(words[1], slider => slider.value = Number(words[2]));
                break;
            case "dropdown" when words.Length == 3:
                // The cast truncates toward zero: '2.7' picks option 2, and a non-number picks 0.
                Control<TMP_Dropdown>(words[1], dropdown => dropdown.value = (int)Number(words[2]));
                break;
            case "look":
                Look();
                break;
            default:
                Console.WriteLine("Unknown command. Try: hold KEYS SECONDS, press KEY, click, wait SECONDS, " +
                                  "button NAME, slider NAME VALUE, dropdown NAME VALUE, look");
                break;
        }
    }

    /// <summary>
    /// Uses the invariant culture so '0.5' parses the same under any system locale; text that fails
    /// to parse gives 0.
    /// </summary>
    private static float Number(string text)
    {
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0f;
    }

    /// <summary>
    /// Divides by the engine's frame time and rounds to get a frame count. Math.Max keeps it at 1
    /// or more, so '0', a negative or an unparsable time still runs one frame.
    /// </summary>
    private static int Seconds(string text)
    {
        return Math.Max(1, (int)Math.Round(Number(text) / Engine.FrameTime));
    }

    /// <summary>
    /// Runs the frames; a scene that loads at the end of the last one gets its first frame too, so
    /// it is on screen when the next command comes.
    /// </summary>
    private static void Frames(int count)
    {
        // loaded is cleared before every step, so only a load during the last step survives the
        // loop; a quit stops the run at once.
        for (int i = 0; i < count && !quit; i++)
        {
            loaded = false;
            Engine.Step();
        }

        // The extra frame goes back through Frames, so a scene loaded during that extra frame gets
        // its own frame too.
        if (loaded && !quit)
            Frames(1);
    }

    /// <summary>
    /// Holds the keys (letters of wasde, or mouse) for that many frames, then lets go.
    /// </summary>
    private static void Hold(string keys, int frames)
    {
        ButtonControl[] held = Keys(keys);

        if (held == null)
        {
            Console.WriteLine($"Unknown key '{keys}': use letters of wasde, or mouse.");
            return;
        }

        // Every key is pressed before any frame runs, so the letters in 'wd' are held together for
        // the whole run.
        foreach (ButtonControl key in held)
            key.SetPressed(true);

        Frames(frames);

        // The release takes effect on whichever frame runs next.
        foreach (ButtonControl key in held)
            key.SetPressed(false);
    }

    /// <summary>
    /// A single letter outside w, a, s, d and e makes the whole result null, so 'wx' presses
    /// nothing. 'mouse' is matched only as the whole word and cannot be mixed with letters.
    /// </summary>
    private static ButtonControl[] Keys(string keys)
    {
        if (keys == "mouse")
            return new[] { Mouse.current.leftButton };

        ButtonControl[] result = new ButtonControl[keys.Length];

        for (int i = 0; i < keys.Length; i++)
        {
            result[i] = keys[i] switch
            {
                'w' => Keyboard.current.wKey,
                'a' => Keyboard.current.aKey,
                's' => Keyboard.current.sKey,
                'd' => Keyboard.current.dKey,
                'e' => Keyboard.current.eKey,
                _ => null
            };

            if (result[i] == null)
                return null;
        }

        return result;
    }

    /// <summary>
    /// Uses the active control on the object of that name, then lets a frame run.
    /// </summary>
    private static void Control<T>(string name, Action<T> use) where T : Behaviour
    {
        // The search is unsorted, so when several active controls share a name, which one is used
        // is not fixed. Matching is exact and case-sensitive, and disabled matches are passed
        // over.
        foreach (T control in UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None))
        {
            if (control.name == name && control.isActiveAndEnabled)
            {
                use(control);
                Frames(1);
                return;
            }
        }

        // The type name is lowercased, so the message reads for example 'No active slider named
        // Music.'
        Console.WriteLine($"No active {typeof(T).Name.ToLowerInvariant()} named {name}.");
    }

    /// <summary>
    /// What the screen shows, in words.
    /// </summary>
    private static void Look()
    {
        // Camera.main finds the camera tagged MainCamera. With none, the camera details are left
        // out and every sprite counts as in view.
        Camera camera = Camera.main;
        StringBuilder text = new StringBuilder();
        text.Append($"Scene {SceneManager.GetActiveScene().name}, time scale {Time.timeScale:0.##}");

        if (camera != null)
        {
            text.Append($", camera at {(Vector2)camera.transform.position} size {camera.orthographicSize:0.##} " +
                        $"colour {camera.backgroundColor}");
        }

        MusicManager music = UnityEngine.Object.FindFirstObjectByType<MusicManager>();
        AudioSource source = music == null ? null : music.GetComponent<AudioSource>();

        if (source != null && source.isPlaying)
            text.Append($", music '{source.clip.name}' at volume {source.volume:0.##}");

        Console.WriteLine(text);

        foreach (SpriteRenderer sprite in UnityEngine.Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None))
        {
            Vector2 position = sprite.transform.position;

            // Only enabled renderers that have a sprite are listed, and only those in the camera's
            // view when there is a camera.
            if (sprite.enabled && sprite.sprite != null && (camera == null || InView(camera, position)))
                Console.WriteLine($"  sprite '{sprite.sprite.name}' {Path(sprite.transform)} at {position}");
        }

        foreach (TMP_Text label in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
        {
            // Empty labels are skipped, and line breaks print as ' / ' so each label stays on one
            // line.
            if (label.text.Length > 0)
                Console.WriteLine($"  text {label.name}: {label.text.Replace("\n", " / ")}");
        }

        foreach (Slider slider in UnityEngine.Object.FindObjectsByType<Slider>(FindObjectsSortMode.None))
            Console.WriteLine($"  slider {slider.name}: {slider.value:0.##} of {slider.maxValue:0.##}");

        foreach (TMP_Dropdown dropdown in UnityEngine.Object.FindObjectsByType<TMP_Dropdown>(FindObjectsSortMode.None))
            Console.WriteLine($"  dropdown {dropdown.name}: {dropdown.value}");

        StringBuilder buttons = new StringBuilder("  buttons:");

        foreach (Button button in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
            buttons.Append(' ').Append(button.name);

        Console.WriteLine(buttons);

        ScreenFader fader = UnityEngine.Object.FindFirstObjectByType<ScreenFader>();

        // Reads the CanvasGroup on the fader's own object, which the Game scene adds next to the
        // ScreenFader.
        if (fader != null)
            Console.WriteLine($"  fader alpha {fader.GetComponent<CanvasGroup>().alpha:0.##}");
    }

    /// <summary>
    /// Treats the view as a 16:9 box around the camera. With orthographicSize 4, the half height is
    /// 4 and the half width is 4 × 16 / 9 ≈ 7.11. An offset of (7, 3) is therefore in view and
    /// (7.5, 0) is not; the edges count as inside.
    /// </summary>
    private static bool InView(Camera camera, Vector2 position)
    {
        Vector2 offset = position - (Vector2)camera.transform.position;
        float halfHeight = camera.orthographicSize;
        return Math.Abs(offset.y) <= halfHeight && Math.Abs(offset.x) <= halfHeight * 16f / 9f;
    }

    /// <summary>
    /// Prints only the root and the object itself, leaving out any parents in between: Body under
    /// Player/Facing prints as 'Player/Body'.
    /// </summary>
    private static string Path(Transform transform)
    {
        return transform.parent == null ? transform.name : transform.root.name + "/" + transform.name;
    }
}
