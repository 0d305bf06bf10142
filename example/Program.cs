// The start: registers the scenes, loads scene 0 and runs the frame loop on commands read from
// standard input, printing a status line after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Frames left for each key held by the "key" command; Frame lowers every count, and only
    /// positive ones count as pressed.
    /// </summary>
    static Dictionary<KeyCode, int> holds = new Dictionary<KeyCode, int>();

    public static void Main()
    {
        Start();
        Console.WriteLine(Status());
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Run(line));
        }
    }

    /// <summary>
    /// Scenes are registered before scene 0 is loaded, and the quit flag and held keys are reset so
    /// a fresh run starts clean; one frame runs before the first status line.
    /// </summary>
    public static void Start()
    {
        Scenes.Register();
        Application.quitRequested = false;
        holds.Clear();
        SceneManager.LoadScene(0);
        Frame();
    }

    public static void Frame()
    {
        // Example: after "key Space 2", Space is held in the next two frames and released in the
        // third.
        Input.held = new HashSet<KeyCode>(holds.Where(h => h.Value > 0).Select(h => h.Key));
        Engine.RunFrame();
        foreach (KeyCode k in holds.Keys.ToList())
        {
            holds[k]--;
        }
    }

    /// <summary>
    /// Runs one command (frames N, key NAME [N], mouse DX DY, send OBJECT METHOD [VALUE]) and
    /// returns the status line.
    /// </summary>
    public static string Run(string line)
    {
        // An empty or unknown command changes nothing and only returns the status; "frames" with
        // zero or a negative count runs no frame.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (w.FirstOrDefault())
        {
            case "frames":
                for (int i = int.Parse(w[1]); i > 0; i--)
                {
                    Frame();
                }
                break;
            case "key":
                // This only sets the count; the frames run with a later "frames" command.
                holds[Enum.Parse<KeyCode>(w[1])] = w.Length > 2 ? int.Parse(w[2]) : 1;
                break;
            case "mouse":
                // Both numbers are parsed with the invariant culture, so the decimal point is
                // always a dot.
                Input.mouseDelta = new Vector2(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture));
                break;
            case "send":
                // Every word after the method name is joined back into one value, so a text value
                // may contain spaces.
                Send(GameObject.Find(w[1]), w[2], w.Length > 3 ? string.Join(" ", w.Skip(3)) : null);
                break;
        }
        return Status();
    }

    // What a button, slider, toggle, dropdown or text field of the scene does: calls a method or
    // sets a value on the object's scripts.
    static void Send(GameObject go, string member, string text)
    {
        // Text is tried as a float, then as a bool, else kept as a string; for example "2.5"
        // becomes 2.5f and "true" becomes true before it is converted to the parameter or property
        // type.
        object value = text;
        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
        {
            value = f;
        }
        else if (bool.TryParse(text, out bool b))
        {
            value = b;
        }
        // Every component with a public method or property of that name gets the call, and on one
        // component a method wins over a property.
        foreach (Component c in go.GetComponents<Component>())
        {
            MethodInfo m = c.GetType().GetMethod(member);
            PropertyInfo p = c.GetType().GetProperty(member);
            if (m != null)
            {
                ParameterInfo[] ps = m.GetParameters();
                // A method without parameters is called as is; otherwise only its first parameter
                // gets the value.
                m.Invoke(c, ps.Length == 0 ? null : new[] { Convert.ChangeType(value, ps[0].ParameterType, CultureInfo.InvariantCulture) });
            }
            else if (p != null)
            {
                p.SetValue(c, Convert.ChangeType(value, p.PropertyType, CultureInfo.InvariantCulture));
            }
        }
    }

    public static string Status()
    {
        int scene = SceneManager.GetActiveScene().buildIndex;
        PlayerController pc = UnityEngine.Object.FindObjectOfType<PlayerController>();
        // Only scene 2 with a player gives the long line; other scenes report just their build
        // index.
        if (scene != 2 || pc == null)
        {
            return "scene " + scene;
        }
        // The slot is shown from 1, as on the number keys, and each heart shows the name of its
        // sprite.
        return string.Format(CultureInfo.InvariantCulture, "scene 2 pos {0} health {1} slot {2} items {3} hearts {4} chunks {5} zombies {6} loose {7}{8}",
            pc.transform.position, pc.health, pc.currItem + 1, string.Join(",", pc.itemCount),
            string.Join(",", pc.heartCounter.hearts.Select(h => h.sprite?.name)), pc.world.chunks.Count, MobSpawner.mobCount,
            UnityEngine.Object.FindObjectsOfType<LateActivate>().Length, pc.gameOverScreen.activeSelf ? " game over" : "");
    }
}
