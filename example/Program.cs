/*
 * Drives the "Main" scene from standard input. Main reads one command per line and splits off the
 * first word. Run parses the rest into numbers and turns the command into host calls: clicks,
 * mouse moves, key presses, frame steps and timed runs. Game time moves only inside these calls. A
 * bad command raises an ArgumentException, which is printed as an error line, and reading then
 * continues; other exceptions are not caught here.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandIn;

/// <summary>
/// 宿主：加载场景 "Main"，从标准输入逐行读命令来玩；游戏只随命令前进
/// </summary>
public static class Program
{
    public static void Main()
    {
        // Invariant culture makes the vector, F0, F1 and F2 output below use a dot as the decimal
        // separator on every machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Console.OutputEncoding = Encoding.UTF8;
        Host.LoadScene("Main", Scene.Build);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped, so a command script can carry its
            // own comments.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                Run(command, rest);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine($"error: {e.Message}");
            }
        }
    }

    private static void Run(string command, string rest)
    {
        // Each word becomes a number or NaN: "click 120 340" gives [120, 340] and "click Phone"
        // gives [NaN]. Each command checks the count and the NaNs to tell coordinates from an
        // object name.
        float[] numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(word => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : float.NaN)
            .ToArray();
        switch (command)
        {
            case "click":
                Host.Click(Point(rest, numbers));
                break;
            case "move":
                Host.MoveMouse(Point(rest, numbers));
                Host.Frame();
                break;
            case "drag":
                // The press gets its own frame, then come ten moves each followed by a frame, then
                // the release in one more frame. For "drag 0 0 100 0" the held pointer passes x =
                // 10, 20, … 100.
                if (numbers.Length != 4 || numbers.Any(float.IsNaN)) throw new ArgumentException("drag X1 Y1 X2 Y2");
                Vector2 from = new Vector2(numbers[0], numbers[1]);
                Vector2 to = new Vector2(numbers[2], numbers[3]);
                Host.MoveMouse(from);
                Host.SetMouseButton(true);
                Host.Frame();
                for (int i = 1; i <= 10; i++)
                {
                    Host.MoveMouse(Vector2.Lerp(from, to, i / 10f));
                    Host.Frame();
                }
                Host.SetMouseButton(false);
                Host.Frame();
                break;
            case "key":
                Host.PressKey(Key(rest));
                Host.Frame();
                break;
            case "wait":
                if (numbers.Length != 1 || float.IsNaN(numbers[0])) throw new ArgumentException("wait SECONDS");
                Host.Run(numbers[0]);
                break;
            case "screen":
                PrintScreen();
                break;
            case "pose":
                Transform t = Find(rest).transform;
                Console.WriteLine($"pose {rest} pos={t.position} rot={t.rotation.eulerAngles}");
                break;
            default:
                throw new ArgumentException($"unknown command '{command}'");
        }
    }

    // "X Y" 是屏幕像素，否则是物体名
    private static Vector2 Point(string rest, float[] numbers)
    {
        // Exactly two numbers mean pixels. Anything else, such as "Phone" or a lone "12", is
        // looked up as an object name and turned into that object's screen point.
        if (numbers.Length == 2 && !numbers.Any(float.IsNaN)) return new Vector2(numbers[0], numbers[1]);
        return Host.ScreenPoint(Find(rest));
    }

    private static GameObject Find(string name) =>
        Host.Find(name) ?? throw new ArgumentException($"no object named '{name}'");

    private static KeyCode Key(string name)
    {
        // Digits map by offset from Alpha0, so "7" gives Alpha0 + 7, which is Alpha7.
        if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
        if (name.Equals("Backspace", StringComparison.OrdinalIgnoreCase)) return KeyCode.Backspace;
        throw new ArgumentException("key takes a digit or Backspace");
    }

    private static void PrintScreen()
    {
        foreach ((Graphic graphic, Rect rect) in Host.VisibleGraphics())
        {
            // Only legacy Text and TMP_Text carry text; other graphics print just their path and
            // rect. Newlines are escaped so each graphic stays on one output line.
            string text = graphic is Text legacy ? legacy.text : graphic is TMP_Text tmp ? tmp.text : null;
            string quoted = text == null ? "" : $" \"{text.Replace("\n", "\\n")}\"";
            Console.WriteLine($"ui {Path(graphic.transform)} {rect.xMin:F0} {rect.yMin:F0} {rect.xMax:F0} {rect.yMax:F0}{quoted}");
        }
        foreach (VideoPlayer player in Resources.FindObjectsOfTypeAll<VideoPlayer>())
        {
            Console.WriteLine($"video {player.name} {player.time:F1} {(player.isPlaying ? "playing" : "paused")}");
        }
        foreach (Volume volume in Resources.FindObjectsOfTypeAll<Volume>())
        {
            if (volume.profile != null && volume.profile.TryGet(out DepthOfField dof))
            {
                Console.WriteLine($"dof active={dof.active} focus={dof.focusDistance.value:F2} focal={dof.focalLength.value:F2}");
            }
        }
    }

    /// <summary>
    /// Builds the slash-separated path from the root down, e.g.
    /// PhoneCanvas/DesktopPhone/Desktop/SecurityApp.
    /// </summary>
    private static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
}
