// The start: a console host that does Unity's part for the app's scripts. It loads StartScene on
// the engine stand-in, steps frames in real time, prints what a user sees and takes commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Components numbered on the screen printed last, in the order Describe found them. A
    /// command's N indexes this list, so the numbers always match what the user last saw, and they
    /// change only when a new screen is printed.
    /// </summary>
    static readonly List<Component> controls = new List<Component>();
    static readonly Stopwatch clock = new Stopwatch();
    /// <summary>
    /// Clock seconds at the previous StepToNow. The clock starts only after StartScene is loaded,
    /// so the first step carries just the time since clock.Start.
    /// </summary>
    static double last;

    // One frame carrying the real time since the last one.
    static void StepToNow()
    {
        double now = clock.Elapsed.TotalSeconds;
        EngineRuntime.Step((float)(now - last));
        last = now;
    }

    static int Main(string[] args)
    {
        string data = Path.Combine(Environment.CurrentDirectory, "appdata");
        for (int i = 0; i < args.Length; i++)
        {
            // next is the argument after the option, or null when the option is last. Options that
            // take a value skip over it with i++.
            string next = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--data": data = Path.GetFullPath(next); i++; break;
                case "--map":
                    string[] pair = next.Split('=', 2);
                    Application.HostMap[pair[0]] = pair[1]; i++; break;
                case "--offline": Application.internetReachability = NetworkReachability.NotReachable; break;
                case "--carrier": Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork; break;
                case "--platform": Application.platform = Enum.Parse<RuntimePlatform>(next); i++; break;
                case "--device": SystemInfo.deviceUniqueIdentifier = next; i++; break;
                // Any argument not listed here prints the usage and exits with 2 before the data
                // folder is created.
                default:
                    Console.WriteLine("usage: host [--data DIR] [--map NAME=127.0.0.1:PORT] [--offline] [--carrier] [--platform NAME] [--device ID]");
                    return 2;
            }
        }
        Directory.CreateDirectory(data);
        // Android keeps the app's files beside its persistent data folder, the others in it.
        Application.dataPath = data;
        // This is set after the loop, so --platform takes effect wherever it appears among the
        // arguments. For example, "--data /tmp/x --platform Android" gives persistentDataPath
        // /tmp/x/files.
        Application.persistentDataPath = Application.platform == RuntimePlatform.Android ? Path.Combine(data, "files") : data;

        // Without a --map for the lecture server, the server stand-in runs here on a free port.
        LectureServer.Server server = null;
        const string serverHost = "www.lecture-mall.example";
        // An explicit --map for this host points the app somewhere else and starts no local
        // server; server then stays null and nothing is stopped at exit.
        if (!Application.HostMap.ContainsKey(serverHost))
        {
            server = new LectureServer.Server();
            Application.HostMap[serverHost] = "127.0.0.1:" + server.Start();
        }
        Console.WriteLine("data: {0}; {1} -> {2}", data, serverHost, Application.HostMap[serverHost]);

        // Console lines are read on a background thread and queued, so the frame loop never waits
        // on input. IsBackground lets the process exit while ReadLine is still blocked.
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            // At end of input a quit command is queued, so a piped script of commands ends the
            // run.
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        SceneManager.LoadScene("StartScene");
        clock.Start();
        double lastLook = 0;
        string shown = null;
        // Each pass runs one real-time step and then takes at most one command. After a command
        // the screen is always printed. Without one, the screen is checked every 0.5 s and printed
        // only if it changed.
        while (!EngineRuntime.QuitRequested)
        {
            StepToNow();
            // This reuses the time StepToNow just recorded instead of reading the clock again.
            double now = last;
            if (commands.TryTake(out string command))
            {
                // Run returns false only for quit.
                if (!Run(command.Trim())) break;
                // An extra zero-length step runs between the command and the screen, so the
                // printed screen comes from a frame that ran after the command.
                EngineRuntime.Step(0f);
                // Passing null forces a print, because the screen text is never null. This also
                // rebuilds the numbering.
                shown = Show(null);
                lastLook = now;
            }
            else if (now - lastLook > 0.5)
            {
                shown = Show(shown);
                lastLook = now;
            }
            // About 30 ms between passes, so frames run at about 30 per second or fewer, each one
            // carrying its measured time.
            Thread.Sleep(30);
        }
        if (server != null) server.Stop();
        Console.WriteLine("bye");
        return 0;
    }

    static bool Run(string command)
    {
        // At most three words: the command, a number, and the rest with its inner spaces kept. For
        // example, "type 2 hello world" puts "hello world" into field 2.
        string[] words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        int n = -1;
        // target is set only when the second word is a valid index into controls; otherwise it is
        // null. A numbered case whose type pattern fails, such as "click 3" on an input field,
        // reaches the unknown-command message.
        Component target = words.Length > 1 && int.TryParse(words[1], out n) && n >= 0 && n < controls.Count ? controls[n] : null;
        switch (words[0])
        {
            case "quit": return false;
            case "screen": return true;
            case "click" when target is Button button:
                if (!button.interactable) Console.WriteLine("button {0} is not interactable", n);
                else try { button.onClick.Invoke(); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
                return true;
            case "type" when target is InputField field:
                // "type N" with no text empties the field.
                field.text = words.Length > 2 ? words[2] : "";
                return true;
            case "scroll" when target is ScrollRect list:
                // In Unity's ScrollRect a vertical position of 0 is the bottom, so scroll jumps to
                // the end of the list.
                list.verticalNormalizedPosition = 0f;
                return true;
            case "back":
                // Escape is held for exactly one 0.03 s step and then released, so scripts that
                // read Input during that frame see it held.
                Input.HeldKeys.Add(KeyCode.Escape);
                EngineRuntime.Step(0.03f);
                Input.HeldKeys.Remove(KeyCode.Escape);
                return true;
            case "pause": EngineRuntime.ApplicationPause(true); return true;
            case "resume": EngineRuntime.ApplicationPause(false); return true;
            // Only "1" or "0" is accepted. It is sent as a string to DeviceStatusCallback on the
            // object named Player, and nothing is sent when Find returns null.
            case "device" when words.Length > 1 && (words[1] == "1" || words[1] == "0"):
                GameObject player = GameObject.Find("Player");
                if (player != null) player.SendMessage("DeviceStatusCallback", words[1]);
                return true;
            case "wait" when words.Length > 1 && float.TryParse(words[1], out float seconds):
                // wait keeps stepping frames in real time for the given number of seconds (for
                // example "wait 2.5") without reading commands, and stops early if a quit is
                // requested.
                double until = clock.Elapsed.TotalSeconds + seconds;
                while (clock.Elapsed.TotalSeconds < until && !EngineRuntime.QuitRequested)
                {
                    Thread.Sleep(30);
                    StepToNow();
                }
                return true;
        }
        Console.WriteLine("unknown command or number: {0} (commands: click N, type N text, scroll N, back, pause, resume, device 1|0, wait S, screen, quit)", command);
        return true;
    }

    // Prints the active objects a user sees, numbering what can be used; only when it changed.
    static string Show(string before)
    {
        var found = new List<Component>();
        var text = new StringBuilder();
        foreach (GameObject root in EngineRuntime.RootObjects)
            Describe(root.transform, 0, found, text);
        string screen = text.ToString();
        // The whole text is compared, so a change anywhere, even in one label, reprints the screen
        // and renumbers the controls.
        if (screen != before)
        {
            controls.Clear();
            controls.AddRange(found);
            Console.WriteLine("---- screen ----");
            Console.Write(screen);
        }
        return screen;
    }

    static void Describe(Transform t, int depth, List<Component> found, StringBuilder text)
    {
        GameObject go = t.gameObject;
        // An inactive object and its whole subtree are skipped, so the output shows only what is
        // active.
        if (!go.activeInHierarchy) return;
        var parts = new List<string>();
        Button button = go.GetComponent<Button>();
        InputField field = go.GetComponent<InputField>();
        ScrollRect list = go.GetComponent<ScrollRect>();
        Slider slider = go.GetComponent<Slider>();
        Text label = go.GetComponent<Text>();
        Image image = go.GetComponent<Image>();
        // Only buttons, input fields and lists get numbers, given depth-first with parents before
        // children. One object can get more than one, for example [4] for its button and [5] for
        // its input field. Sliders are shown but cannot be used by commands.
        if (button != null) { parts.Add(string.Format("[{0}] button{1}", found.Count, button.interactable ? "" : " (off)")); found.Add(button); }
        if (field != null) { parts.Add(string.Format("[{0}] input \"{1}\"", found.Count, field.text)); found.Add(field); }
        if (list != null) { parts.Add(string.Format("[{0}] list", found.Count)); found.Add(list); }
        if (slider != null) parts.Add(string.Format("slider {0:0.##} of {1:0.##}..{2:0.##}", slider.value, slider.minValue, slider.maxValue));
        // The Text on an input field's own object is skipped, because the field's text is already
        // shown in its input entry.
        if (label != null && !string.IsNullOrEmpty(label.text) && field == null)
        {
            string shownText = label.text.Replace("\n", "\\n");
            // Newlines are escaped to keep one line per object. Text longer than 120 characters is
            // cut to 120 and followed by "...".
            parts.Add("\"" + (shownText.Length > 120 ? shownText.Substring(0, 120) + "..." : shownText) + "\"");
        }
        if (image != null && image.sprite != null) parts.Add("image " + image.sprite.name);
        // An object with nothing to show prints no line, but its children are still visited at
        // depth + 1, so the two-space indentation follows the hierarchy.
        if (parts.Count > 0)
            text.Append(' ', depth * 2).Append(go.name).Append(": ").AppendLine(string.Join(" ", parts));
        for (int i = 0; i < t.childCount; i++)
            Describe(t.GetChild(i), depth + 1, found, text);
    }
}
