/*
 * Reads commands from standard input and drives the game as a player would. Start loads scene 0
 * and runs one frame. Run then handles each line: it loads scenes, waits, sends touches, presses
 * buttons, reports pause, resume and quit, or prints the scene. Each touch phase is put into the
 * static Input.touches for exactly one frame and cleared afterwards. Show prints the board from
 * GameManager and the visible state of each named object. Input ends either at end of file, which
 * calls Engine.Quit, or at "app quit", which calls Engine.Quit itself and stops the loop.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part, as Unity's player would do it: starts in scene 0, runs frames and turns typed
/// lines into touches and button presses; the end of input closes the app.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // A scene has to exist before any command runs, because Tap needs Camera.main and Click
        // needs Engine.FindComponent.
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
            if (!Run(line))
                return;
        Engine.Quit();
    }

    /// <summary>The app's start: scene 0 and its first frame.</summary>
    public static void Start()
    {
        // The prefabs and the scene builder are registered before the first scene load.
        Scenes.Register();
        SceneManager.LoadScene(0);
        Engine.Frame();
    }

    /// <summary>Runs one command; false once the app has quit.</summary>
    public static bool Run(string line)
    {
        // Repeated spaces give no empty words, and a blank line gives an empty array, whose
        // FirstOrDefault is null, so the line does nothing.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            // A missing argument throws IndexOutOfRangeException (for example "tap 1" reads
            // words[2]), and a bad number throws FormatException; both are caught below and the
            // line is skipped.
            switch (words.FirstOrDefault())
            {
                case null: break;
                case "scene": SceneManager.LoadScene(int.Parse(words[1])); break;
                // The invariant culture makes "0.5" parse with a dot in every locale.
                case "wait": Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                case "swipe": Swipe(words[1]); break;
                case "tap": Tap(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)); break;
                case "click": Click(words[1]); break;
                case "show": Console.Write(Show()); break;
                // "app" followed by any other word falls through to the default case and is
                // skipped as unknown; "app" alone throws here when words[1] is read, and that
                // exception is caught too.
                case "app" when words[1] == "pause" || words[1] == "resume": Engine.ApplicationPause(words[1] == "pause"); break;
                case "app" when words[1] == "quit": Engine.Quit(); return false;
                default: throw new ArgumentException("unknown command");
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
        {
            // Any other exception type escapes Run and ends Main.
            Console.Error.WriteLine("Skipped \"" + line + "\": " + e.Message);
        }
        return true;
    }

    static void Swipe(string direction)
    {
        // Swipes start at the centre of the 1080 x 1920 screen and move 200 pixels; "swipe left"
        // ends at (340, 960).
        var start = new Vector2(540, 960);
        var end = start + (direction == "left" ? new Vector2(-200, 0) : direction == "right" ? new Vector2(200, 0)
            : direction == "down" ? new Vector2(0, -200) : throw new ArgumentException("swipe left, right or down"));
        // Each phase gets its own frame, so scripts see Began, then Moved, then Ended.
        Touch(start, TouchPhase.Began);
        Touch(end, TouchPhase.Moved);
        Touch(end, TouchPhase.Ended);
    }

    static void Tap(float x, float y)
    {
        // A tap takes world coordinates. With the camera at (0, 1.5) and size 6 there are 160
        // pixels per unit, so world (1, 1.5) becomes screen (700, 960).
        Vector2 screen = Camera.main.WorldToScreenPoint(new Vector3(x, y));
        Touch(screen, TouchPhase.Began);
        Touch(screen, TouchPhase.Ended);
    }

    static void Touch(Vector2 position, TouchPhase phase)
    {
        Input.touches = new[] { new Touch { position = position, phase = phase } };
        Engine.Frame();
        // The array is emptied so that later frames see no touch.
        Input.touches = new Touch[0];
    }

    /// <summary>A button press: that public method of the scene's component, or a static one.</summary>
    static void Click(string target)
    {
        // LastIndexOf splits at the last dot, so the method name is the final part. Without a dot,
        // dot is -1: the type name is empty and the whole target is the method name.
        int dot = target.LastIndexOf('.');
        var type = typeof(GameManager).Assembly.GetType(target.Substring(0, Math.Max(dot, 0)))
            ?? throw new ArgumentException("no script " + target);
        // Only parameterless public methods can be found, static or instance.
        var method = type.GetMethod(target.Substring(dot + 1), BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, Type.EmptyTypes)
            ?? throw new ArgumentException("no public method " + target);
        object component = method.IsStatic ? null : Engine.FindComponent(type) ?? throw new ArgumentException("no " + type + " in this scene");
        try
        {
            // An exception thrown inside the method arrives wrapped in TargetInvocationException;
            // only the inner exception is logged, and the session goes on.
            method.Invoke(component, null);
        }
        catch (TargetInvocationException e)
        {
            Debug.Log(e.InnerException);
        }
    }

    /// <summary>The board, the falling blocks and the visible state of each named scene object.</summary>
    public static string Show()
    {
        var text = new StringBuilder("scene " + Engine.CurrentScene + "\n");
        // The board is read only in scene 1 while a GameManager instance exists.
        var board = Engine.CurrentScene == 1 && GameManager.Instance ? GameManager.Instance.Board : null;
        if (board != null)
        {
            // Rows print from the top (BoardHeight) down to 0, and columns from 0 to BoardWidth
            // inclusive. Each cell is five characters wide, so a 4 prints as "    4" and an empty
            // cell as "    .".
            for (int y = board.BoardHeight; y >= 0; y--)
                text.AppendLine(y.ToString().PadLeft(2) + " |" + string.Concat(Enumerable.Range(0, board.BoardWidth + 1)
                    .Select(x => board.GetBlock(x, y) ? ((int)board.GetBlock(x, y).BlockValue).ToString().PadLeft(5) : "    .")));
            // Every block not in a cell and not exploding: falling, paused or merging.
            text.AppendLine("falling: " + string.Join(", ", Engine.Objects.Select(g => g.GetComponent<BlockScript>())
                .Where(b => b != null && b.gameObject.layer != 9 && !board.ContainsBlock(b)).Select(b => (int)b.BlockValue + " at " + b.transform.position)));
        }
        // Blocks, fragments and box checks are skipped here, since the board lines already show
        // blocks.
        foreach (var g in Engine.Objects.Where(g => !g.name.StartsWith("Block") && g.name != "Fragment" && g.name != "BoxCheck"))
        {
            var state = g.GetComponents<Component>().Select(Describe).Where(s => s != null).ToList();
            // An object also counts as hidden when it or any ancestor has a zero x or y scale, as
            // the shop panel has at the start.
            if (!g.activeInHierarchy || Hidden(g.transform))
                state.Add("hidden");
            // Objects that are visible and have no described component print nothing.
            if (state.Count > 0)
                text.AppendLine(g.name + ": " + string.Join(", ", state));
        }
        return text.ToString();
    }

    static bool Hidden(Transform t) { return t != null && (t.localScale.x == 0 || t.localScale.y == 0 || Hidden(t.parent)); }

    /// <summary>
    /// Components of types not listed give null and are filtered out by Show.
    /// </summary>
    static string Describe(Component c)
    {
        switch (c)
        {
            case Camera camera: return "background " + camera.backgroundColor;
            case Text t: return "text \"" + t.text + "\" " + t.color;
            case Image image: return image.sprite ? "sprite " + image.sprite.name : "colour " + image.color;
            case SpriteRenderer sprite: return (sprite.sprite ? "sprite " + sprite.sprite.name : "colour " + sprite.color) + " at " + sprite.transform.position + " width " + sprite.transform.localScale.x;
            case Button button: return button.enabled ? "button enabled" : "button disabled";
            case Animator animator: return "animator trigger " + (animator.lastTrigger ?? "-") + " state " + (animator.state ?? "-");
            case AudioSource audio: return audio.mute ? "audio muted" : "audio playing";
            case UIParticleSystem particles: return "particles played " + particles.Plays;
            default: return null;
        }
    }
}
