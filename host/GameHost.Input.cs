// The engine's input and a plain stand-in for its renderer: a player's taps and drags are sent as the engine's
// event system sends them (Input's pointer state, then the pointer events to the object under the pointer or the
// first parent that handles them), and the screen is shown as text.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class GameHost
{
    public const int FramesAfterInput = 30;
    const int DragFrames = 10;

    /// Reads commands from standard input, one a line, until its end (see Help); then the player leaves the game as
    /// on a phone: it goes to the background (OnApplicationPause(true), where it saves), and quits.
    public static void Play(System.IO.TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null && !EngineLoop.HasQuit)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] words = rest.Split(' ');
            int n;
            float x, y;
            if (command == "tap" && rest.Length > 0) Tap(rest);
            else if (command == "drag" && words.Length >= 3 && float.TryParse(words[words.Length - 2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x)
                && float.TryParse(words[words.Length - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y))
                Drag(string.Join(" ", words, 0, words.Length - 2), x, y);
            else if (command == "frames" && int.TryParse(rest, out n) && n >= 0) Run(n);
            else if (command == "screen") Console.WriteLine(Screen());
            else if (command == "type") KeyboardType(rest);
            else if (command == "done") KeyboardDone();
            else if (command == "back") Back();
            else Console.WriteLine(Help);
        }
        if (!EngineLoop.HasQuit) EngineLoop.Pause(true);
        Stop();
    }

    public const string Help = "commands:\n  tap <object>             press and release on an object (its name, or a path a/b/c)\n"
        + "  drag <object> <x> <y>    press on an object, move to the screen point x,y, release there\n"
        + "  frames <n>               run n frames\n  screen                   show the screen as text\n"
        + "  type <text>              the open keyboard's line holds text (type alone: empty)\n"
        + "  done                     the open keyboard's done key\n"
        + "  back                     press the phone's back key";

    /// The player's text in the open device keyboard's line, in place of what it held, then FramesAfterInput
    /// frames; false (and "no keyboard") when none is open.
    public static bool KeyboardType(string text)
    {
        var keyboard = TouchScreenKeyboard.Opened;
        if (keyboard == null) { Console.WriteLine("no keyboard"); return false; }
        keyboard.text = text;
        Run(FramesAfterInput);
        return true;
    }

    /// The open keyboard's done key: it closes as Done, then FramesAfterInput frames.
    public static bool KeyboardDone()
    {
        var keyboard = TouchScreenKeyboard.Opened;
        if (keyboard == null) { Console.WriteLine("no keyboard"); return false; }
        keyboard.active = false;
        Run(FramesAfterInput);
        return true;
    }

    /// A press and a release on the object, then FramesAfterInput frames; false (and "no such object") when
    /// no active, uncovered object has that name or path.
    public static bool Tap(string name)
    {
        if (DialogOpen) return TapDialog(name);
        var go = FindOnScreen(name);
        return go != null && Tap(go);
    }

    /// A tap on that object (one of several of the same name, told apart as a player tells them by their look);
    /// false when it is not active and uncovered.
    public static bool Tap(GameObject go)
    {
        var drawn = EngineLoop.DrawOrder();
        if (go == null || !drawn.Contains(go) || Covered(go, drawn))
        {
            Console.WriteLine("no such object: " + (go == null ? "null" : PathOf(go)));
            return false;
        }
        var data = Press(PressedAt(go), ScreenPoint(go));
        Run(1);
        Release(data, data.position);
        Run(FramesAfterInput);
        return true;
    }

    /// A press on the object, a move over some frames to the screen point x,y, a release there, then
    /// FramesAfterInput frames.
    public static bool Drag(string name, float x, float y)
    {
        var go = FindOnScreen(name);
        if (go == null) return false;
        var data = Press(PressedAt(go), ScreenPoint(go));
        Run(1);
        var from = data.position;
        var to = new Vector2(x, y);
        for (int i = 1; i <= DragFrames; i++)
        {
            var p = Vector2.Lerp(from, to, i / (float)DragFrames);
            data.delta = p - data.position;
            data.position = p;
            Input.SetPointer(p, true);
            Hover(data, Under(p));
            if (!data.dragging && data.pointerDrag != null && (p - data.pressPosition).magnitude >= EventSystem.current.pixelDragThreshold)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
            }
            if (data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            Run(1);
        }
        Release(data, to);
        Run(FramesAfterInput);
        return true;
    }

    /// What a press on the object reaches: the object; for one drawn in the world that handles no press (a map
    /// tile), the top object under its screen point (the map's scroll rect over it).
    static GameObject PressedAt(GameObject go)
    {
        if (IsClickable(go) || !InWorld(go)) return go;
        return Under(ScreenPoint(go)) ?? go;
    }

    /// Drawn in the world by the main camera: a renderer on it or its children, and no canvas above it.
    static bool InWorld(GameObject go)
    {
        return go.GetComponentInParent<Canvas>() == null && go.GetComponentInChildren<Renderer>() != null;
    }

    static PointerEventData Press(GameObject go, Vector2 pos)
    {
        var data = new PointerEventData(EventSystem.current)
        {
            pointerId = PointerInputModule.kMouseLeftId, position = pos, pressPosition = pos, eligibleForClick = true,
            clickCount = 1, clickTime = Time.unscaledTime, useDragThreshold = true,
            pointerPressRaycast = new RaycastResult { gameObject = go, screenPosition = pos },
        };
        Input.SetPointer(pos, true);
        Hover(data, go);
        var pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler)
            ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
        data.pointerPress = pressed;
        data.rawPointerPress = go;
        data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
        if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
        return data;
    }

    static void Release(PointerEventData data, Vector2 at)
    {
        Input.SetPointer(at, false);
        var over = data.pointerEnter;
        ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
        if (data.pointerPress != null && data.eligibleForClick && data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
        else if (data.dragging && over != null)
            ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
        data.eligibleForClick = false;
        data.pointerPress = null;
        data.rawPointerPress = null;
        if (data.dragging && data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
        data.dragging = false;
        data.pointerDrag = null;
        Hover(data, null);
    }

    /// Moves the pointer's hover to target: exit to the objects it leaves, enter to those it comes into.
    static void Hover(PointerEventData data, GameObject target)
    {
        var old = data.pointerEnter;
        if (old == target) return;
        var now = new HashSet<Transform>();
        for (var t = target != null ? target.transform : null; t != null; t = t.parent) now.Add(t);
        for (var t = old != null ? old.transform : null; t != null && !now.Contains(t); t = t.parent)
            ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
        data.pointerEnter = target;
        data.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = data.position };
        var before = new HashSet<Transform>();
        for (var t = old != null ? old.transform : null; t != null; t = t.parent) before.Add(t);
        for (var t = target != null ? target.transform : null; t != null && !before.Contains(t); t = t.parent)
            ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
    }

    /// The top object under the screen point, or null.
    static GameObject Under(Vector2 point)
    {
        if (EventSystem.current == null) return null;
        var hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = point }, hits);
        return hits.Count > 0 ? hits[0].gameObject : null;
    }

    /// The centre of the object's rect on the screen (the engine's overlay canvases: world is screen); for an
    /// object drawn in the world, the centre of what its first visible renderer draws, through the main camera;
    /// else its position through the main camera.
    public static Vector2 ScreenPoint(GameObject go)
    {
        if (InWorld(go) && Camera.main != null)
            foreach (var r in go.GetComponentsInChildren<Renderer>())
                if (r.isVisible) return Camera.main.WorldToScreenPoint(r.bounds.center);
        var rect = go.transform as RectTransform;
        if (rect != null && !InWorld(go))
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return (corners[0] + corners[2]) / 2f;
        }
        return Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(go.transform.position) : (Vector2)go.transform.position;
    }

    /// The active, uncovered object of that name or path (a/b/c: the end of its path from its root, plain or with
    /// the indices `screen` lists), the one that handles a press first, the one drawn on top first; else null, and
    /// "no such object: name" is printed.
    public static GameObject Find(string name)
    {
        var drawn = EngineLoop.DrawOrder();
        GameObject found = null;
        for (int i = drawn.Count - 1; i >= 0; i--)
        {
            var go = drawn[i];
            if (!Named(go, name)) continue;
            if (Covered(go, drawn)) continue;
            if (IsClickable(go)) return go;
            if (found == null) found = go;
        }
        return found;
    }

    static GameObject FindOnScreen(string name)
    {
        var go = Find(name);
        if (go == null) Console.WriteLine("no such object: " + name);
        return go;
    }

    /// The object's path from its root as `screen` lists it: a name that other children of its parent share
    /// gets its index among them, from 1 (".../prefabUnitButton(Clone)[2]/button"), so the path reaches it alone.
    public static string PathOf(GameObject go)
    {
        var path = Indexed(go.transform);
        for (var t = go.transform.parent; t != null; t = t.parent) path = Indexed(t) + "/" + path;
        return path;
    }

    static string Indexed(Transform t)
    {
        if (t.parent == null) return t.name;
        int at = 0, count = 0;
        foreach (Transform c in t.parent)
        {
            if (c.name != t.name) continue;
            count++;
            if (c == t) at = count;
        }
        return count > 1 ? t.name + "[" + at + "]" : t.name;
    }

    /// The object has that name, or that end of its path, plain or as PathOf gives it.
    static bool Named(GameObject go, string name)
    {
        var last = name.Substring(name.LastIndexOf('/') + 1);
        if (last != go.name && !last.StartsWith(go.name + "[", StringComparison.Ordinal)) return false;
        if (name == go.name) return true;
        var plain = go.name;
        for (var t = go.transform.parent; t != null; t = t.parent) plain = t.name + "/" + plain;
        return ("/" + plain).EndsWith("/" + name, StringComparison.Ordinal) || ("/" + PathOf(go)).EndsWith("/" + name, StringComparison.Ordinal);
    }

    /// The open menus, top first (the high layer over the normal one).
    public static List<CommonMenu> OpenMenus()
    {
        var menus = new List<CommonMenu>();
        var mm = MenuManager.Instance;
        if (mm == null) return menus;
        // MenuManager keeps each layer's menus in a stack, the top last.
        var stacks = (System.Collections.IList[])typeof(MenuManager).GetField("stacks", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(mm);
        foreach (var priority in new[] { MenuManager.MenuPriority.High, MenuManager.MenuPriority.Normal })
        {
            var stack = stacks[(int)priority];
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                var menu = stack[i].GetType().GetField("Menu").GetValue(stack[i]) as CommonMenu;
                if (menu != null) menus.Add(menu);
            }
        }
        // A menu shown outside the stacks (MenuManager.Show: the team menu's unit card) is over the menus of its
        // parent that it was put after.
        var shown = ((System.Collections.IDictionary)typeof(MenuManager).GetField("gettersByMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(mm)).Keys;
        foreach (CommonMenu menu in shown)
        {
            if (menu == null || !menu.IsShowing || !menu.gameObject.activeInHierarchy || menus.Contains(menu)) continue;
            int at = menus.FindIndex(m => m.transform.parent == menu.transform.parent && m.transform.GetSiblingIndex() < menu.transform.GetSiblingIndex());
            menus.Insert(at < 0 ? menus.Count : at, menu);
        }
        return menus;
    }

    /// Covered by the top open menu: in the menu manager's canvas and neither inside that menu nor among the bars
    /// lifted to the front; elsewhere, drawn below it. The phone's open dialog covers everything.
    static bool Covered(GameObject go, List<GameObject> drawn)
    {
        if (DialogOpen) return true;
        var menus = OpenMenus();
        if (menus.Count == 0 || menus[0] == null) return false;
        var top = menus[0].gameObject;
        if (go.transform.IsChildOf(top.transform)) return false;
        var mm = MenuManager.Instance.transform;
        var front = typeof(MenuManager).GetField("frontBarsParent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(MenuManager.Instance) as Transform;
        if (go.transform.IsChildOf(mm)) return front == null || !go.transform.IsChildOf(front);
        int menuAt = drawn.IndexOf(top);
        return menuAt >= 0 && drawn.IndexOf(go) < menuAt;
    }

    /// Clickable: an enabled handler of a press or a click on the object, interactable where it is a selectable; or
    /// the tutorial's guide, which any tap sends on (CharacterAppear.Update reads Input.GetMouseButtonDown).
    static bool IsClickable(GameObject go)
    {
        foreach (var c in go.GetComponents<Component>())
        {
            if (c is CharacterAppear && ((Behaviour)c).isActiveAndEnabled) return true;
            if (!(c is IPointerClickHandler || c is IPointerDownHandler || c is IBeginDragHandler)) continue;
            var b = c as Behaviour;
            if (b != null && !b.isActiveAndEnabled) continue;
            var s = c as Selectable;
            if (s != null && !s.IsInteractable()) continue;
            return true;
        }
        return false;
    }

    static string TextOf(GameObject go)
    {
        var t = go.GetComponent<Text>();
        if (t != null && t.isActiveAndEnabled) return t.text;
        var t2 = go.GetComponent<TextV2>();
        if (t2 != null && t2.isActiveAndEnabled) return t2.text;
        return null;
    }

    /// The screen as text: the open menus, top first; the phone's open dialog; each active, clickable object with
    /// the texts it shows; the objects drawn in the world, each at its screen point (x,y pixels from the bottom
    /// left, where a tap presses it) and over what a tap there reaches; then the other texts that show. What is
    /// inactive or covered is not listed.
    public static string Screen()
    {
        var sb = new StringBuilder();
        var menus = OpenMenus();
        sb.Append("menus: ").Append(menus.Count == 0 ? "(none)" : string.Join(", ", menus.ConvertAll(m => m.GetType().Name).ToArray())).Append('\n');
        AppendDialog(sb);
        if (TouchScreenKeyboard.Opened != null) sb.Append("keyboard: ").Append(Quote(TouchScreenKeyboard.Opened.text)).Append('\n');
        var drawn = EngineLoop.DrawOrder();
        var clickables = new List<GameObject>();
        var inClickable = new HashSet<GameObject>();
        sb.Append("buttons:\n");
        foreach (var go in drawn)
        {
            if (!IsClickable(go) || Covered(go, drawn)) continue;
            clickables.Add(go);
            var texts = new List<string>();
            foreach (var t in go.GetComponentsInChildren<Transform>())
            {
                var text = TextOf(t.gameObject);
                if (!string.IsNullOrEmpty(text)) { texts.Add(Quote(text)); inClickable.Add(t.gameObject); }
            }
            sb.Append("  ").Append(PathOf(go)).Append(texts.Count > 0 ? " " + string.Join(" ", texts.ToArray()) : "").Append('\n');
        }
        sb.Append("map:\n");
        foreach (var go in WorldObjects(drawn))
        {
            var at = ScreenPoint(go);
            var under = Under(at);
            // With nothing of the UI under it, it shows where no menu is open (a menu's canvas draws over the world).
            if (under != null ? Covered(under, drawn) : Covered(go, drawn) || menus.Count > 0) continue;
            sb.Append("  ").Append(PathOf(go)).Append(under != null ? " (over " + PathOf(under) + ")" : "")
                .Append(" at ").Append(Mathf.RoundToInt(at.x)).Append(',').Append(Mathf.RoundToInt(at.y)).Append(Look(go)).Append('\n');
        }
        sb.Append("texts:\n");
        foreach (var go in drawn)
        {
            if (Covered(go, drawn)) continue;
            var graphic = go.GetComponent<Graphic>();
            List<string> rendered;
            if (graphic != null && graphic.isActiveAndEnabled && graphic.mainTexture != null && s_RenderedTexts.TryGetValue(graphic.mainTexture, out rendered))
                foreach (var t in rendered) sb.Append("  ").Append(PathOf(go)).Append(' ').Append(Quote(t)).Append('\n');
            var text = TextOf(go);
            if (string.IsNullOrEmpty(text) || inClickable.Contains(go) || RenderedAway(go)) continue;
            sb.Append("  ").Append(PathOf(go)).Append(' ').Append(Quote(text)).Append('\n');
        }
        return sb.ToString().TrimEnd('\n');
    }

    /// The texts a camera drew into its target texture at its last render (ZombiepediaCamera's page): a graphic
    /// showing that texture shows them.
    static readonly Dictionary<Texture, List<string>> s_RenderedTexts = new Dictionary<Texture, List<string>>();

    static void RecordRender(Camera camera)
    {
        if (camera.targetTexture == null) return;
        var texts = new List<string>();
        foreach (var t in camera.GetComponentsInChildren<Transform>())
        {
            var text = TextOf(t.gameObject);
            if (!string.IsNullOrEmpty(text)) texts.Add(text);
        }
        s_RenderedTexts[camera.targetTexture] = texts;
    }

    /// Under a camera that draws into a texture: shown where that texture is, not on the screen itself.
    static bool RenderedAway(GameObject go)
    {
        var camera = go.GetComponentInParent<Camera>();
        return camera != null && camera.targetTexture != null;
    }

    /// The game's objects drawn in the world that the main camera shows (map tiles, battle units), each once: an
    /// object with an enabled renderer, named by it or its nearest parent holding a component of the game.
    static List<GameObject> WorldObjects(List<GameObject> drawn)
    {
        var found = new List<GameObject>();
        var camera = Camera.main;
        if (camera == null) return found;
        foreach (var go in drawn)
        {
            var r = go.GetComponent<Renderer>();
            if (r == null || !r.isVisible || go.GetComponentInParent<Canvas>() != null) continue;
            var v = camera.WorldToViewportPoint(go.transform.position);
            if (v.x < 0f || v.x > 1f || v.y < 0f || v.y > 1f) continue;
            var owner = go.transform;
            while (owner != null && !HoldsGameComponent(owner.gameObject)) owner = owner.parent;
            var named = owner != null ? owner.gameObject : go;
            if (!found.Contains(named)) found.Add(named);
        }
        return found;
    }

    /// A sprite drawn with a material the game gave it, not its renderer's own default: that material's name (a map
    /// tile's look: blackMaterial, preGreenMaterial, permanentlyBlockedMaterial; an open tile has none).
    static string Look(GameObject go)
    {
        var r = go.GetComponentInChildren<SpriteRenderer>();
        var m = r != null ? r.sharedMaterial : null;
        return m == null || m.name.StartsWith("Sprites/Default") ? "" : " [" + m.name + "]";
    }

    static bool HoldsGameComponent(GameObject go)
    {
        foreach (var c in go.GetComponents<MonoBehaviour>())
            if (c != null && c.GetType().Assembly == GameAssembly) return true;
        return false;
    }

    static string Quote(string text) { return "\"" + text.Replace("\n", "\\n") + "\""; }
}
