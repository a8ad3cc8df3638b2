using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host: builds the scene, then plays the commands typed on standard input, one a line, running
/// frames of 1/60 s in step with real time while a command lets time pass. Everything the game
/// prints goes to standard output, after an echo of the command that caused it.
/// </summary>
static class Program
{
    const int Seed = 12345;
    /// <summary>
    /// A frame is 1/60 s of game time, played a little slower in real time: the game's wall-clock
    /// timers (the spectrum's 0.1 s refresh draws from Random) then fall on the same frames each
    /// time, with half a frame to spare either way (0.1 s is 5.5 frames), so a seed replays alike.
    /// </summary>
    const double RealFrameSeconds = 1.0 / 55;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double nextFrame;

    static void Main(string[] args)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        string save = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SAVE_DIR") ?? "save";
        Application.persistentDataPath = Path.GetFullPath(save);
        UnityEngine.Random.InitState(Seed);

        Scene.Build();
        EngineHost.StartScene();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(" ", 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (words.Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + string.Join(" ", words));
            if (words[0] == "quit")
            {
                break;
            }
            Run(words[0], words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
        }
    }

    static void Run(string command, string arg, string rest)
    {
        switch (command)
        {
            case "click":
                Click(arg);
                Frames(1);
                break;
            case "type":
                InputField input = Shown<InputField>(arg).FirstOrDefault();
                if (input == null)
                {
                    Console.WriteLine("No shown input field " + arg);
                    break;
                }
                input.text = rest;
                input.onEndEdit.Invoke(rest);
                Frames(1);
                break;
            case "press":
            case "release":
                Finger(command == "press");
                Frames(1);
                break;
            case "hold":
                Finger(true);
                Frames(Math.Max(1, FrameCount(arg)));
                Finger(false);
                Frames(1);
                break;
            case "wait":
                Frames(FrameCount(arg));
                break;
            case "back":
                Input.SetKey(KeyCode.Escape, true);
                Frames(1);
                Input.SetKey(KeyCode.Escape, false);
                Frames(1);
                break;
            case "background":
                EngineHost.ApplicationPause(true);
                PSDKMgr.HostBackground();
                Frames(1);
                break;
            case "foreground":
                EngineHost.ApplicationPause(false);
                PSDKMgr.HostForeground(arg == "restart");
                Frames(1);
                break;
            case "network":
                Application.internetReachability = arg == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                Frames(1);
                break;
            case "show":
                foreach (Transform canvas in Scene.canvases)
                {
                    Show(canvas);
                }
                Console.WriteLine("Score: " + Scene.stats.GetStatValueInRun("Score") + " Best: " + Scene.stats.GetStatMaxInRun("Score"));
                break;
            default:
                Console.WriteLine("Unknown command " + command);
                break;
        }
    }

    /// <summary>
    /// Taps the shown, interactable button (its onClick) or toggle (flips isOn) with that name.
    /// </summary>
    static void Click(string name)
    {
        Button button = Shown<Button>(name).FirstOrDefault(b => b.interactable);
        Toggle toggle = Shown<Toggle>(name).FirstOrDefault(t => t.interactable);
        if (button != null)
        {
            button.onClick.Invoke();
        }
        else if (toggle != null)
        {
            toggle.isOn = !toggle.isOn;
        }
        else
        {
            Console.WriteLine("No shown button " + name);
        }
    }

    /// <summary>
    /// Enabled components on objects active in the hierarchy, named name or parent/name.
    /// </summary>
    static System.Collections.Generic.IEnumerable<T> Shown<T>(string name) where T : Behaviour
    {
        return UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.enabled && c.gameObject.activeInHierarchy
            && (c.name == name || c.transform.parent != null && c.transform.parent.name + "/" + c.name == name));
    }

    /// <summary>
    /// Prints each shown UI object with a text, button, toggle or input field, as parent/name;
    /// a canvas group faded out to nothing is not on screen.
    /// </summary>
    static void Show(Transform t)
    {
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        if (!t.gameObject.activeSelf || group != null && group.alpha == 0)
        {
            return;
        }
        string name = (t.parent != null ? t.parent.name + "/" : "") + t.name;
        Text text = t.GetComponent<Text>();
        Button button = t.GetComponent<Button>();
        Toggle toggle = t.GetComponent<Toggle>();
        InputField input = t.GetComponent<InputField>();
        if (text != null && text.enabled) Console.WriteLine("  " + name + ": " + text.text);
        if (button != null && button.enabled && button.interactable) Console.WriteLine("  " + name + " [button]");
        if (toggle != null) Console.WriteLine("  " + name + " [toggle " + (toggle.isOn ? "on" : "off") + "]");
        if (input != null) Console.WriteLine("  " + name + " [input " + input.text + "]");
        foreach (Transform child in t)
        {
            Show(child);
        }
    }

    /// <summary>
    /// A finger down or up at the screen's centre.
    /// </summary>
    static void Finger(bool down)
    {
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Input.SetMouseButton(0, down);
    }

    static int FrameCount(string seconds)
    {
        return (int)Math.Round(double.Parse(seconds, CultureInfo.InvariantCulture) / EngineHost.FrameSeconds);
    }

    /// <summary>
    /// Runs frames at a steady real-time pace, each one at least RealFrameSeconds after the one
    /// before (a frame that comes late, as after a pause between commands, does not hurry the next).
    /// </summary>
    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            double wait = nextFrame - clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            nextFrame = clock.Elapsed.TotalSeconds + RealFrameSeconds;
            EngineHost.Frame();
        }
    }
}
