// The start: does the Unity player's part. It loads the boot scene, runs frames at a fixed step until
// Application.Quit, and reads typed lines in place of taps:
//   Handler [argument]        call a public handler of an active behaviour on screen (Object.Handler, Handler@2 pick one);
//                             a slider model's handler first moves its slider to the value, as a drag would
//   joystick DIR [seconds]    hold the joystick toward U, UR, R, DR, D, DL, L or UL (default 0.5 s)
//   press BUTTON [seconds]    hold an action button, named by its object (default 0.1 s)
//   answer BUTTON             answer the rating prompt shown: Rate Us, No, Thanks or Later
//   wait SECONDS              let the game run
//   look                      print the texts, buttons and handlers active on screen
// End of input quits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Dungeon;
using QuareVia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    private const float FRAME_SECONDS = 1f / 30f;
    private const float SETTLE_SECONDS = 30f;

    public static int Main(string[] args)
    {
        // A fixed step makes every loop below count game time exactly, 30 frames to a second.
        Engine.deltaTime = FRAME_SECONDS;
        Engine.LoadScene(args.Length > 0 ? args[0] : "Boot");
        // Runs at least half a second and then until no scene transition is under way, so the
        // first command finds the boot screen ready.
        Settle(0.5f);
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped, so an input script can hold
            // comments.
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            // Echoing each command keeps the output readable as a log: what follows belongs to
            // this line.
            Console.WriteLine("> " + line);
            Run(line);
        }
        Engine.Shutdown();
        return 0;
    }

    private static void Run(string line)
    {
        // Only the first space splits the command; the rest, trimmed, is one argument. With no
        // space the argument is null, which selects a handler with no parameter.
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string argument = space < 0 ? null : line.Substring(space + 1).Trim();
        switch (command)
        {
            case "look":
                Look();
                return;
            case "wait":
                Frames(Seconds(argument, 1f));
                return;
            case "joystick":
                Joystick(argument);
                return;
            case "press":
                Press(argument);
                return;
            case "answer":
                // Answer returns false when the button named is not on the prompt; both cases
                // print the same message.
                if (MNRateUsPopup.shown == null || !MNRateUsPopup.shown.Answer(argument))
                    Console.WriteLine("no rating prompt button on screen: " + argument);
                return;
        }
        // Any other word is a handler name. A handler named like a command above is reached only
        // as Object.Handler or Handler@N.
        Call(command, argument);
    }

    // Run frames for some seconds of game time, then until no scene transition is under way.
    private static void Frames(float seconds)
    {
        // Accumulating a float step may run one frame more than seconds / FRAME_SECONDS. Settle
        // then adds at least three frames.
        for (float t = 0f; t < seconds && !Engine.quitRequested; t += FRAME_SECONDS)
            Engine.Frame();
        Settle(0f);
    }

    private static void Settle(float minimum)
    {
        float t = 0f;
        // Runs at least three frames and at least the minimum, keeps going while a transition
        // runs, and gives up after SETTLE_SECONDS (900 frames), so a stuck transition cannot hang
        // the loop.
        while (!Engine.quitRequested && t < SETTLE_SECONDS && (t < minimum || InterfaceStack.inTransition || t < 3 * FRAME_SECONDS))
        {
            Engine.Frame();
            t += FRAME_SECONDS;
        }
    }

    private static float Seconds(string text, float otherwise)
    {
        float value;
        // The invariant culture reads "0.5" the same on every system locale. A missing or
        // unreadable value falls back to the default.
        return text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : otherwise;
    }

    /// <summary>
    /// Yields in live object and component order. That order decides Handler@N, the first joystick,
    /// and which of several same-named buttons is pressed.
    /// </summary>
    private static IEnumerable<MonoBehaviour> OnScreen()
    {
        foreach (GameObject go in Engine.liveObjects)
            foreach (Component c in go.components)
                if (c is MonoBehaviour && ((MonoBehaviour)c).isActiveAndEnabled)
                    yield return (MonoBehaviour)c;
    }

    // While a popup is open, only the behaviours inside the one shown answer, and the tab bar of a tab shown.
    private static IEnumerable<MonoBehaviour> Answering()
    {
        // The top of the private overlay stack is the popup shown. This depends on the field name
        // m_overlayStack: if it is renamed, GetField returns null and this throws.
        Component popup = null, bar = null;
        if (InterfaceStack.overlayCount > 0)
            popup = (Component)((Stack<OverlayInterface>)typeof(InterfaceStack).GetField("m_overlayStack", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(InterfaceStack.instance)).Peek();
        // A tab's bar sits outside the tab's own hierarchy, so its behaviours are let through
        // explicitly.
        if (popup is TabModel)
            bar = (Component)typeof(TabModel).GetProperty("tabBar", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popup);
        foreach (MonoBehaviour mb in OnScreen())
        {
            Transform t = mb.transform;
            // Climbs to the popup or the bar; a behaviour outside both ends with t null and is
            // left out. With no popup the loop never runs, so everything answers.
            while (popup != null && t != null && t != popup.transform && (bar == null || t != bar.transform))
                t = t.parent;
            if (t != null)
                yield return mb;
        }
    }

    // The button a tap on a button's handler goes through: the behaviour's own input field named as the handler
    // (OnDropButton, ButtonEquip: m_dropButton, m_equipButton), else its only one.
    private static InputBase ButtonOf(MonoBehaviour mb, string handler)
    {
        // Only handlers with Button in their name are checked against a button; all others are
        // called without an interactable check.
        if (!handler.Contains("Button"))
            return null;
        List<FieldInfo> fields = new List<FieldInfo>();
        // Walks up base types while they belong to the game assembly, so private fields of game
        // base classes count and Unity's types are left out.
        for (Type type = mb.GetType(); IsGameType(type); type = type.BaseType)
            fields.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => typeof(InputBase).IsAssignableFrom(f.FieldType)));
        // Strips a leading m_ or On and every Button, ignoring case, then lowercases. For example,
        // OnDropButton and m_dropButton both give "drop".
        Func<string, string> words = n => Regex.Replace(n, "^(m_|On)|Button", string.Empty, RegexOptions.IgnoreCase).ToLowerInvariant();
        // With no name match, a single button field is taken as the one; with several, nothing is
        // checked.
        FieldInfo field = fields.FirstOrDefault(f => words(f.Name) == words(handler)) ?? (fields.Count == 1 ? fields[0] : null);
        return field == null ? null : field.GetValue(mb) as InputBase;
    }

    private static bool IsGameType(Type type)
    {
        return type.Assembly == typeof(InterfaceStack).Assembly;
    }

    private static IEnumerable<MethodInfo> Handlers(MonoBehaviour mb)
    {
        // Game-declared, public and void, with at most one parameter; property accessors and
        // inherited Unity methods are excluded.
        return mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .Where(m => IsGameType(m.DeclaringType) && !m.IsSpecialName && m.ReturnType == typeof(void) && m.GetParameters().Length <= 1);
    }

    private static void Call(string name, string argument)
    {
        string objectName = null;
        int pick = 1;
        // An @ at position 0 is not a pick. Picks count from 1 in OnScreen order.
        int at = name.IndexOf('@');
        if (at > 0)
        {
            if (!int.TryParse(name.Substring(at + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out pick) || pick < 1)
            {
                Console.WriteLine("not a number: " + name.Substring(at + 1));
                return;
            }
            name = name.Substring(0, at);
        }
        // The last dot splits, so an object name may hold dots but the handler name may not. The
        // object part matches either a game object name or a type name.
        int dot = name.LastIndexOf('.');
        if (dot > 0)
        {
            objectName = name.Substring(0, dot);
            name = name.Substring(dot + 1);
        }
        // Retries every frame for up to SETTLE_SECONDS while the handler is not yet on screen or a
        // transition runs.
        for (float t = 0f; t <= SETTLE_SECONDS && !Engine.quitRequested; t += FRAME_SECONDS)
        {
            List<KeyValuePair<MonoBehaviour, MethodInfo>> found = new List<KeyValuePair<MonoBehaviour, MethodInfo>>();
            foreach (MonoBehaviour mb in Answering())
                if (objectName == null || mb.gameObject.name == objectName || mb.GetType().Name == objectName)
                    foreach (MethodInfo m in Handlers(mb))
                        if (m.Name == name && (m.GetParameters().Length == 1) == (argument != null))
                            found.Add(new KeyValuePair<MonoBehaviour, MethodInfo>(mb, m));
            if (found.Count >= pick && !InterfaceStack.inTransition)
            {
                KeyValuePair<MonoBehaviour, MethodInfo> target = found[pick - 1];
                InputBase button = ButtonOf(target.Key, name);
                // A disabled button swallows the tap, so the handler is not called.
                if (button != null && !button.interactable)
                {
                    Console.WriteLine("button disabled: " + name);
                    return;
                }
                Type type = argument == null ? null : target.Value.GetParameters()[0].ParameterType;
                object[] pass;
                try
                {
                    // Enum.Parse throws ArgumentException for an unknown name, and Convert throws
                    // the other two on bad or out-of-range text.
                    pass = argument == null ? new object[0] : new object[] { Parse(argument, type) };
                }
                catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception is OverflowException)
                {
                    Console.WriteLine("not a " + type.Name + ": " + argument);
                    return;
                }
                // The unboxing cast below needs a slider model's handler to take a float.
                Slider slider = target.Key is SliderModel && argument != null ? target.Key.GetComponentInChildren<Slider>(true) : null;
                if (slider != null)
                {
                    slider.value = (float)pass[0]; // the drag moves the slider, which hands on its value
                    // The slider clamps the value to its range and rounds it when set to whole
                    // numbers, so the handler gets what the slider holds.
                    pass[0] = slider.value;
                }
                try
                {
                    target.Value.Invoke(target.Key, pass);
                }
                catch (TargetInvocationException exception)
                {
                    // A throwing handler is logged, and the script goes on to settle and read the
                    // next line.
                    UnityEngine.Debug.LogException(exception.InnerException);
                }
                Settle(0.2f);
                return;
            }
            Engine.Frame();
        }
        Console.WriteLine("no handler on screen: " + name);
    }

    private static object Parse(string text, Type type)
    {
        if (type == typeof(string))
            return text;
        // Enum names match case-insensitively.
        if (type.IsEnum)
            return Enum.Parse(type, text, true);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Degrees counterclockwise from right, with y pointing up.
    /// </summary>
    private static readonly Dictionary<string, float> s_angles = new Dictionary<string, float>
    {
        { "R", 0f }, { "UR", 45f }, { "U", 90f }, { "UL", 135f }, { "L", 180f }, { "DL", -135f }, { "D", -90f }, { "DR", -45f }
    };

    private static void Joystick(string argument)
    {
        string[] parts = (argument ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float angle;
        InputJoystick joystick = OnScreen().OfType<InputJoystick>().FirstOrDefault();
        if (joystick == null || parts.Length == 0 || !s_angles.TryGetValue(parts[0].ToUpperInvariant(), out angle))
        {
            Console.WriteLine("no joystick on screen, or direction not one of U UR R DR D DL L UL");
            return;
        }
        float radians = angle * Mathf.Deg2Rad;
        RectTransform rect = joystick.transform as RectTransform;
        // Without a RectTransform, 100 is assumed. For example, width 200 at scale 0.5 puts the
        // touch 100 units from the joystick's position.
        float reach = (rect != null ? rect.rect.width : 100f) * joystick.transform.lossyScale.x;
        PointerEventData pointer = new PointerEventData();
        // For UR with reach 100, the offset is about (70.7, 70.7).
        pointer.position = (Vector2)joystick.transform.position + new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians)) * reach;
        // Enter, down, hold, up and exit, in the order of a real touch.
        joystick.EnterEvent(pointer);
        joystick.DownEvent(pointer);
        Hold(Seconds(parts.Length > 1 ? parts[1] : null, 0.5f));
        joystick.UpEvent(pointer);
        joystick.ExitEvent(pointer);
        Settle(0.5f);
    }

    private static void Press(string argument)
    {
        string[] parts = (argument ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Matches the game object name exactly and takes the first found.
        ActionButtonModel button = parts.Length == 0 ? null : OnScreen().OfType<ActionButtonModel>().FirstOrDefault(b => b.gameObject.name == parts[0]);
        if (button == null)
        {
            Console.WriteLine("no action button on screen: " + (parts.Length > 0 ? parts[0] : string.Empty));
            return;
        }
        PointerEventData pointer = new PointerEventData();
        button.ButtonEnter(pointer);
        button.ButtonDown(pointer);
        Hold(Seconds(parts.Length > 1 ? parts[1] : null, 0.1f));
        button.ButtonUp(pointer);
        button.ButtonExit(pointer);
        Settle(0.5f);
    }

    private static void Hold(float seconds)
    {
        // Unlike Frames, this does not settle; the caller settles after the release.
        for (float t = 0f; t < seconds && !Engine.quitRequested; t += FRAME_SECONDS)
            Engine.Frame();
    }

    private static void Look()
    {
        Console.WriteLine("scene " + Engine.activeSceneName);
        // Computed once, since each Answering pass reflects into the overlay stack.
        List<MonoBehaviour> answering = Answering().ToList();
        foreach (MonoBehaviour mb in OnScreen())
        {
            string path = Path(mb.transform);
            // Texts and buttons are listed even behind a popup; handlers only for behaviours that
            // would answer. Empty texts are skipped, and newlines become " / " to keep one line
            // per entry.
            if (mb is Text && ((Text)mb).text.Length > 0)
                Console.WriteLine("  text   " + path + ": " + ((Text)mb).text.Replace("\n", " / "));
            else if (mb is InputBase)
                Console.WriteLine("  button " + path + (((InputBase)mb).interactable ? string.Empty : " (disabled)"));
            else if (IsGameType(mb.GetType()) && answering.Contains(mb))
            {
                string handlers = string.Join(", ", Handlers(mb).Where(m => IsHandlerName(m.Name)).Select(m => m.Name + (m.GetParameters().Length == 1 ? " <" + m.GetParameters()[0].ParameterType.Name + ">" : string.Empty)));
                if (handlers.Length > 0)
                    Console.WriteLine("  on     " + path + " [" + mb.GetType().Name + "]: " + handlers);
            }
        }
    }

    /// <summary>
    /// This filter only shortens the listing; Call accepts any handler.
    /// </summary>
    private static bool IsHandlerName(string name)
    {
        foreach (string prefix in new[] { "Button", "On", "Link", "Share", "GoTo" })
            if (name.StartsWith(prefix, StringComparison.Ordinal))
                return true;
        return false;
    }

    private static string Path(Transform t)
    {
        // ReferenceEquals tests the reference itself rather than Unity's overloaded equality.
        return ReferenceEquals(t.parent, null) ? t.gameObject.name : Path(t.parent) + "/" + t.gameObject.name;
    }
}
