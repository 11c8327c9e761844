// The start of the program: sets the data paths, registers the scenes and prefabs, builds the
// login scene, and carries out typed commands (click, enter, exit, type, pick, slide, js, show,
// wait, quit).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

public static class Host
{
    /// <summary>
    /// The first argument is the project root and defaults to the current directory. The second is
    /// the player's data folder, taken relative to the root and defaulting to data/player, so
    /// running with "C:\proj" alone gives C:\proj\data/player. Path.Combine returns an absolute
    /// second argument unchanged.
    /// </summary>
    static int Main(string[] args)
    {
        string root = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
        Start(root, Path.Combine(root, args.Length > 1 ? args[1] : "data/player"));
        Console.WriteLine("commands: click|enter|exit NAME, type NAME TEXT, pick NAME N, slide NAME V, js FUNCTION ARG, show, wait S, quit");
        // Each input line goes through Do, and whatever Do returns is written to the console: an
        // empty string for a plain command, otherwise an error message or the Show listing.
        EngineHost.Run(Console.In, line => Console.Write(Do(line)));
        return 0;
    }

    /// <summary>Points the engine at the project's folders and the player's data folder, then builds scene 0.</summary>
    public static void Start(string root, string data)
    {
        EngineHost.SetPaths(data, Path.Combine(root, "StreamingAssets"), Path.Combine(root, "Resources"));
        // From here on, relative file paths used by the scripts resolve inside the player's data
        // folder.
        Directory.SetCurrentDirectory(data);
        // Register has to come before LoadScene(0), because scene 0 is the Login builder that
        // Register hands to EngineHost.
        Scenes.Register();
        EngineHost.LoadScene(0);
    }

    public static string Do(string line)
    {
        // The line is split into at most three parts, so the last part keeps its spaces. "type
        // account hello world" gives verb "type", name "account" and rest "hello world". An empty
        // line gives verb "".
        string[] words = line.Trim().Split(new[] { ' ' }, 3);
        string verb = words[0], name = words.Length > 1 ? words[1] : string.Empty, rest = words.Length > 2 ? words[2] : string.Empty;
        // These verbs do not name an object. For wait the second word is a number of seconds, and
        // for js it is a function name, so no lookup is made for them.
        GameObject go = verb == "show" || verb == "wait" || verb == "quit" || verb == "js" || verb == string.Empty ? null : Find(name);
        // A show or quit followed by an extra word also ends here, because go is null for those
        // verbs.
        if (go == null && name != string.Empty && verb != "wait" && verb != "js") return "no active object " + name + "\n";
        switch (verb)
        {
            // The event data is built with no EventSystem, and Send delivers it to the nearest
            // object in the parent chain that has a handler.
            case "click": Send<IPointerClickHandler>(go, h => h.OnPointerClick(new PointerEventData(null))); break;
            case "enter": Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(new PointerEventData(null))); break;
            case "exit": Send<IPointerExitHandler>(go, h => h.OnPointerExit(new PointerEventData(null))); break;
            case "type": go.GetComponent<InputField>().text = rest; break;
            case "pick": go.GetComponent<Dropdown>().value = int.Parse(rest); break;
            // The invariant culture means "0.5" always parses with a dot, whatever the system
            // locale. pick uses int.Parse as an index into the dropdown's options.
            case "slide": go.GetComponent<Slider>().value = float.Parse(rest, CultureInfo.InvariantCulture); break;
            case "js":
                // Only the hall scene builds an object named BrowserGUI, so this command needs
                // scene 1 to be loaded.
                Browser browser = Find("BrowserGUI").GetComponent<Browser>();
                // rest is passed as a single argument, so "js f a b" gives the page one argument,
                // "a b".
                if (!browser.CallFunctionFromPage(name, rest)) return "the page has no function " + name + "\n";
                break;
            case "wait": EngineHost.Wait(float.Parse(name, CultureInfo.InvariantCulture)); break;
            case "show": return Show();
            case "quit": Application.Quit(); break;
            case "": break;
            default: return "unknown command " + verb + "\n";
        }
        // Every command that reaches this point advances the engine once, including an empty line.
        // show and the error returns skip the step, so show reports the current state without
        // changing it.
        EngineHost.Step();
        return string.Empty;
    }

    /// <summary>An active object by name (NAME#N for the Nth of that name), else the course tile of that name.</summary>
    public static GameObject Find(string name)
    {
        // n stays 0 unless the text after the last '#' parses as a number, because TryParse writes
        // 0 on failure. "Button#2" asks for the third active Button. "a#b" and "#3" are searched
        // as typed, since a '#' at index 0 is ignored.
        int n = 0, hash = name.LastIndexOf('#');
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) name = name.Substring(0, hash);
        GameObject[] active = EngineHost.Objects.Where(g => g.activeInHierarchy).ToArray();
        GameObject[] named = active.Where(g => g.name == name).ToArray();
        // If there are not n+1 matches, the course tile is looked up by softname using the name
        // with its suffix already removed, and n is ignored. "Maths#1" with no object named Maths
        // finds the tile whose softname is "Maths".
        if (n < named.Length) return named[n];
        return active.FirstOrDefault(g => g.GetComponent<Softicon>() != null && g.GetComponent<Softicon>().softname == name);
    }

    static void Send<T>(GameObject go, Action<T> action) where T : class
    {
        // The walk stops at the first object, going up from go through its parents, that has any T
        // component, and every T on that object gets the action. If no ancestor has one, nothing
        // happens and no message is returned.
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T[] handlers = t.gameObject.GetComponents<T>();
            if (handlers.Length == 0) continue;
            foreach (T h in handlers)
            {
                // A throwing handler is logged and the remaining handlers still run, so the
                // command itself does not fail.
                try { action(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return;
        }
    }

    /// <summary>The screen: each active object with its text, picture, value and state.</summary>
    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        foreach (GameObject go in EngineHost.Objects.Where(g => g.activeInHierarchy))
        {
            int depth = 0;
            // depth is the number of ancestors, and the name is indented two spaces per level.
            for (Transform t = go.transform.parent; t != null; t = t.parent) depth++;
            sb.Append(new string(' ', depth * 2)).Append(go.name);
            if (go == selected) sb.Append(" *selected*");
            Softicon icon = go.GetComponent<Softicon>();
            if (icon != null) sb.Append(" <" + icon.softname + ">");
            Text text = go.GetComponent<Text>();
            if (text != null && text.text != string.Empty) sb.Append(" \"" + text.text.Replace("\n", "\\n") + "\"");
            Image image = go.GetComponent<Image>();
            if (image != null && image.sprite != null)
                sb.Append(" [" + (image.sprite.name != string.Empty ? image.sprite.name : "picture " + image.sprite.texture.width + "x" + image.sprite.texture.height) + "]");
            Dropdown drop = go.GetComponent<Dropdown>();
            if (drop != null) sb.Append(" {" + string.Join("|", drop.options.Select(o => o.text)) + "} value " + drop.value);
            Slider slider = go.GetComponent<Slider>();
            if (slider != null) sb.Append(" = " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
            Selectable sel = go.GetComponent<Selectable>();
            // This reflects the component's enabled flag, as set to false on the hall's last and
            // next buttons.
            if (sel != null && !sel.enabled) sb.Append(" (disabled)");
            Browser browser = go.GetComponent<Browser>();
            if (browser != null && browser.Url != string.Empty) sb.Append(" page: " + browser.Url + (browser.IsLoaded ? "" : " (loading)"));
            // Objects at the origin print no position. loadlogo1, for example, prints " at (0.0,
            // -100.0, 0.0)".
            if (go.transform.position.magnitude > 0) sb.Append(" at " + go.transform.position);
            sb.Append('\n');
        }
        return sb.ToString();
    }
}
