using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the scenes that the host builds, as a player would: keys, clicks, buttons and waiting.
/// </summary>
public static class Play
{
    private static bool registered;

    /// <summary>
    /// A first start: empty saved settings, normal time, then the scene.
    /// </summary>
    public static void Start(string scene, int seed = 1)
    {
        PlayerPrefs.UseFile(Path.Combine(Path.GetTempPath(), $"game-test-{Guid.NewGuid():N}.prefs"));
        Time.timeScale = 1f;
        Load(scene, seed);
    }

    /// <summary>
    /// Loads the scene, keeping the saved settings, and runs its first frame; a seed is set once the
    /// old scene is gone, so a seed always gives the same run.
    /// </summary>
    public static void Load(string scene, int? seed = null)
    {
        if (!registered)
        {
            Scenes.Register();
            registered = true;
        }

        SceneManager.LoadScene(scene);
        Engine.Step();

        if (seed.HasValue)
            UnityEngine.Random.InitState(seed.Value);

        Engine.Step();
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.Step();
    }

    public static void Seconds(float seconds)
    {
        Frames((int)Math.Round(seconds / Engine.FrameTime));
    }

    /// <summary>
    /// Holds keys, letters of wasde, for that long, then lets go.
    /// </summary>
    public static void Hold(string keys, float seconds)
    {
        foreach (char key in keys)
            Key(key).SetPressed(true);

        Seconds(seconds);

        foreach (char key in keys)
            Key(key).SetPressed(false);
    }

    public static void Press(char key)
    {
        Key(key).SetPressed(true);
        Frames(1);
        Key(key).SetPressed(false);
        Frames(1);
    }

    public static void Click()
    {
        Mouse.current.leftButton.SetPressed(true);
        Frames(1);
        Mouse.current.leftButton.SetPressed(false);
        Frames(1);
    }

    /// <summary>
    /// Clicks the active button of that name and lets a frame run.
    /// </summary>
    public static void Button(string name)
    {
        foreach (Button button in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
        {
            if (button.name == name && button.isActiveAndEnabled)
            {
                button.onClick.Invoke();
                Frames(1);
                return;
            }
        }

        throw new InvalidOperationException("No active button named " + name);
    }

    public static bool HasButton(string name)
    {
        foreach (Button button in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
        {
            if (button.name == name && button.isActiveAndEnabled)
                return true;
        }

        return false;
    }

    public static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindFirstObjectByType<T>();
    }

    public static T[] FindAll<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    }

    public static GameObject Player => GameObject.FindGameObjectWithTag("Player");

    /// <summary>
    /// What the console shows while the action runs.
    /// </summary>
    public static string Output(Action action)
    {
        TextWriter before = Console.Out;
        StringWriter capture = new StringWriter();
        Console.SetOut(capture);

        try
        {
            action();
        }
        finally
        {
            Console.SetOut(before);
        }

        return capture.ToString();
    }

    private static ButtonControl Key(char key)
    {
        return key switch
        {
            'w' => Keyboard.current.wKey,
            'a' => Keyboard.current.aKey,
            's' => Keyboard.current.sKey,
            'd' => Keyboard.current.dKey,
            'e' => Keyboard.current.eKey,
            _ => throw new ArgumentException("No key " + key)
        };
    }
}
