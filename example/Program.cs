/*
 * Runs a console-driven loop over the engine host. Start registers scene 0's builder, loads it and
 * runs one frame. Main then reads standard input line by line and passes each line to Run until
 * input ends or the host stops running. Run turns the first word into engine input, a reflection
 * call, a field edit or a clipboard write, prints any failure, and then advances one frame.
 * Resolve maps a path text to an object for call, type and drag. Call picks an overload by
 * argument count and converts text arguments with Convert, which parses numbers in the invariant
 * culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine's part of loading scene 0 and runs the player loop, turning each
/// console line into the engine's input (see README for the commands).
/// </summary>
public static class Program
{
    public static void Main()
    {
        Start();
        string line;
        // The loop ends when the host stops running, for example after quit, or when ReadLine
        // returns null at the end of input.
        while (EngineHost.Running && (line = Console.In.ReadLine()) != null)
        {
            Run(line);
        }
    }

    public static void Start()
    {
        EngineHost.RegisterScene(0, Scene0.Build);
        EngineHost.LoadScene(0);
        EngineHost.Frame();
    }

    /// <summary>
    /// Carries out one command, then runs one frame.
    /// </summary>
    public static void Run(string line)
    {
        line = line.Trim();
        // Blank lines and lines starting with # return before the frame at the end, so they do not
        // advance time.
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return;
        }

        // With a count of 3, the third entry keeps the rest of the line, spaces included: "type X
        // hello world" gives words[2] = "hello world", and "drag X 100 -50" gives words[2] = "100
        // -50", which the drag case splits again.
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            // A command that needs a missing word throws IndexOutOfRangeException here, and the
            // handler below reports it as "Can't <command>: …".
            switch (words[0])
            {
                case "key":
                    EngineHost.PressKey(Enum.Parse<KeyCode>(words[1], true));
                    break;
                case "wait":
                    EngineHost.RunFor(Number(words[1]));
                    break;
                case "call":
                    // Substring(4) drops the word "call"; Tokens then yields the target path, the
                    // method name and the arguments in that order.
                    Call(Tokens(line.Substring(4)));
                    break;
                case "type":
                    TMP_InputField field = (TMP_InputField)Resolve(words[1]);
                    string text = words.Length > 2 ? words[2] : string.Empty;
                    field.text = text;
                    // onEndEdit is raised by hand with the same text, so listeners bound to the
                    // end of an edit also see the typed value.
                    field.onEndEdit.Invoke(text);
                    break;
                case "scroll":
                    EngineHost.ScrollWheel = Number(words[1]);
                    break;
                case "drag":
                    string[] point = words[2].Split(' ');
                    object target = Resolve(words[1]);
                    // The resolved target may be a GameObject or a Component; a component is
                    // replaced by its GameObject. Any other value fails the cast and is reported.
                    // "drag X 100 -50" drags to (100, -50).
                    EngineHost.Drag(target as GameObject ?? ((Component)target).gameObject, new Vector2(Number(point[0]), Number(point[1])));
                    break;
                case "clipboard":
                    // Substring(9) drops "clipboard"; a literal backslash-n becomes a newline, so
                    // a\nb is stored as two lines.
                    GUIUtility.systemCopyBuffer = line.Substring(9).TrimStart().Replace("\\n", "\n");
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    EngineHost.CloseWindow();
                    // The window stays while a script's fade-out runs, at most five seconds.
                    for (float t = 0; EngineHost.Running && t < 5; t += EngineHost.FrameTime)
                    {
                        EngineHost.Frame();
                    }
                    break;
                default:
                    Console.WriteLine("Unknown command: " + words[0]);
                    // An unknown command returns before the frame step, like a blank line.
                    return;
            }
        }
        catch (Exception e)
        {
            // Exceptions thrown inside a method run through reflection arrive wrapped in
            // TargetInvocationException, so the inner exception's message is printed instead.
            Console.WriteLine("Can't " + words[0] + ": " + (e is TargetInvocationException ? e.InnerException : e).Message);
        }

        // After quit the host may have stopped, and then no further frame is run.
        if (EngineHost.Running)
        {
            EngineHost.Frame();
        }
    }

    /// <summary>
    /// Prints, in the scene's order, each text element of an active object and each active
    /// image's texture size.
    /// </summary>
    static void Show()
    {
        // Only objects without a parent start a walk; Show(Transform) visits their children
        // itself.
        foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
        {
            Show(root);
        }
    }

    static void Show(Transform transform)
    {
        // Returning here skips the whole subtree, because children are only visited further down.
        if (!transform.gameObject.activeInHierarchy)
        {
            return;
        }

        // A TMP_Text's text takes precedence; an input field's text is used only when there is no
        // TMP_Text or its text is null.
        string text = transform.GetComponent<TMP_Text>()?.text ?? transform.GetComponent<TMP_InputField>()?.text;
        if (!string.IsNullOrEmpty(text))
        {
            Console.WriteLine(transform.name + ": " + text);
        }
        Texture texture = transform.GetComponent<RawImage>()?.texture;
        if (texture != null)
        {
            Console.WriteLine(transform.name + ": [" + texture.width + "x" + texture.height + "]");
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            Show(transform.GetChild(i));
        }
    }

    static void Call(List<string> tokens)
    {
        object target = Resolve(tokens[0]);
        string[] args = tokens.Skip(2).ToArray();
        // A static class (RectTools, MainMenu.KnownFolders…) is called without an instance.
        Type type = target as Type ?? target.GetType();
        // A candidate must take at least as many parameters as there are arguments, with no more
        // required ones than that. The shortest such overload wins: with one argument, Foo(a) is
        // chosen over Foo(a, b = 0).
        MethodInfo method = type.GetMethods()
            .Where(m => m.Name == tokens[1] && m.GetParameters().Length >= args.Length && m.GetParameters().Count(p => !p.IsOptional) <= args.Length)
            .OrderBy(m => m.GetParameters().Length).FirstOrDefault()
            ?? throw new MissingMethodException(type.Name + " has no method " + tokens[1] + " for " + args.Length + " argument(s)");

        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            // Parameters beyond the given arguments take their declared default values.
            values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
        }

        // A static method gets a null instance, which also covers a Type returned by Resolve for a
        // static class.
        object result = method.Invoke(method.IsStatic ? null : target, values);
        if (method.ReturnType != typeof(void))
        {
            // A Song result prints its songName. Other results are concatenated as they are, so a
            // null result prints nothing after the arrow.
            Console.WriteLine(tokens[1] + " → " + (result is Song song ? song.songName : result));
        }
    }

    static object Convert(string value, Type type)
    {
        if (type == typeof(float))
        {
            // Floats use Number, so "0.5" parses the same under every system culture.
            return Number(value);
        }
        if (type.IsEnum)
        {
            // Enum names match case-insensitively; any other type goes through ChangeType with the
            // invariant culture, for example "3" to int.
            return Enum.Parse(type, value, true);
        }
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    static float Number(string value)
    {
        return float.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Splits at spaces; "…" keeps a string with spaces together.
    /// </summary>
    static List<string> Tokens(string text)
    {
        // The first alternative captures quoted text without its quotes, and the second captures a
        // run of non-spaces. 'a "b c" d' gives [a, b c, d], and an empty pair of quotes gives an
        // empty token.
        return Regex.Matches(text, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
    }

    /// <summary>
    /// A component of the scene by its type name, then .member and [index] steps.
    /// </summary>
    public static object Resolve(string path)
    {
        // Group 1 is the leading type name and group 2 is the remainder of .member and [n] steps.
        Match root = Regex.Match(path, @"^(\w+)(.*)$");
        // The first type whose simple name matches, searched in the program's assembly and then in
        // the engine's.
        Type type = new[] { typeof(MainMenu).Assembly, typeof(GameObject).Assembly }.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == root.Groups[1].Value)
            ?? throw new ArgumentException("no type " + root.Groups[1].Value);
        // A static class is abstract and sealed in metadata, so no instance can exist and the Type
        // itself is returned for Call.
        if (type.IsAbstract && type.IsSealed)
        {
            return type;
        }
        // The true argument includes inactive objects, so hidden menus can still be reached; the
        // first match is used.
        object current = UnityEngine.Object.FindObjectsOfType(type, true).FirstOrDefault()
            ?? throw new ArgumentException("no " + type.Name + " in the scene");

        foreach (Match step in Regex.Matches(root.Groups[2].Value, @"\.(\w+)|\[(\d+)\]"))
        {
            if (step.Groups[2].Success)
            {
                // An index step works on anything implementing IList, such as arrays and List<T>.
                current = ((IList)current)[int.Parse(step.Groups[2].Value)];
                continue;
            }

            string name = step.Groups[1].Value;
            PropertyInfo property = current.GetType().GetProperty(name);
            FieldInfo field = current.GetType().GetField(name);
            // A public property or field is found directly, but GetField with NonPublic does not
            // return private fields declared on base classes, so each base type is searched in
            // turn.
            for (Type owner = current.GetType(); property == null && field == null && owner != null; owner = owner.BaseType)
            {
                field = owner.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            }
            current = property != null ? property.GetValue(current) : field != null ? field.GetValue(current)
                : throw new ArgumentException("no member " + name + " in " + current.GetType().Name);
        }
        return current;
    }
}
