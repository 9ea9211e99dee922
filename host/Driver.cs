// The player's hands: lines typed on standard input become clicks, typing, keys, mouse clicks in the world and
// pointer clicks and drags on the UI, as the input devices and the event system would give them.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static class Driver
    {
        static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        static KeyCode? held;
        static float waitUntil;

        public const string Help = "commands, one a frame: click NAME | type NAME TEXT | submit NAME | set NAME VALUE | key KEYCODE | mouse B X Y | "
            + "point NAME [X Y [B]] | drag NAME NAME | show NAME | wait SECONDS | quit  (NAME: an object of the scene, or a path PARENT/CHILD/... where a CHILD may be a number, its place; in quotes if it has spaces; "
            + "B: 0 left, 1 right; mouse X Y: a world point; point X Y: a screen point)";

        public static void Start()
        {
            Console.WriteLine(Help);
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Enqueue(l); }) { IsBackground = true }.Start();
        }

        // Runs before each frame: releases the key or mouse button pressed last frame, then carries out the next typed line.
        public static void Step()
        {
            if (held.HasValue) { Input.SetKey(held.Value, false); held = null; }
            if (Time.frameCount > 0 && Time.time >= waitUntil && lines.TryDequeue(out var line))
            {
                // A NAME with spaces is written in quotes.
                string[] parts = line.Trim().Split(' ', 2);
                string rest = parts.Length > 1 ? parts[1].Trim() : "";
                bool quoted = rest.StartsWith("\"");
                int end = quoted ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
                string name = end < 0 ? rest.Trim('"') : rest.Substring(quoted ? 1 : 0, end - (quoted ? 1 : 0));
                try { Do(parts[0], name, end < 0 ? "" : rest.Substring(end + 1).Trim()); }
                catch (Exception e) { Console.WriteLine(e.Message); }
            }
        }

        static void Do(string command, string name, string text)
        {
            switch (command)
            {
                case "click":
                    // As the event system clicks: only an active, interactable button answers.
                    var button = Find(name, typeof(Button)).GetComponent<Button>();
                    if (!button.isActiveAndEnabled || !button.interactable) Console.WriteLine(name + ": not clickable now");
                    button.OnPointerClick(Pointer(button.gameObject, ScreenPoint(button.gameObject)));
                    break;
                case "type": Find(name, typeof(TMP_InputField)).GetComponent<TMP_InputField>().text = text; break;
                case "submit":
                    var field = Find(name, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
                    field.onSubmit.Invoke(field.text);
                    break;
                case "set":
                    var control = Find(name, typeof(Selectable));
                    if (control.GetComponent<Slider>() is Slider slider) slider.value = Number(text);
                    else
                    {
                        var dropdown = control.GetComponent<TMP_Dropdown>();
                        int option = dropdown.options.FindIndex(o => o.text == text);
                        dropdown.value = option >= 0 ? option : int.Parse(text);
                    }
                    break;
                case "key": Press(Enum.Parse<KeyCode>(name)); break;
                case "mouse":
                    var world = Numbers(text);
                    Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(world[0], world[1], 0f)));
                    Press(KeyCode.Mouse0 + int.Parse(name));
                    break;
                case "point":
                    var target = Find(name, typeof(IPointerClickHandler));
                    var at = Numbers(text);
                    var click = Pointer(target, at.Length >= 2 ? new Vector2(at[0], at[1]) : ScreenPoint(target));
                    if (at.Length > 2) click.button = (PointerEventData.InputButton)(int)at[2];
                    Send<IPointerDownHandler>(target, h => h.OnPointerDown(click));
                    Send<IPointerUpHandler>(target, h => h.OnPointerUp(click));
                    Send<IPointerClickHandler>(target, h => h.OnPointerClick(click));
                    break;
                case "drag":
                    GameObject from = Find(name, typeof(IBeginDragHandler)), to = Find(text.Trim('"'), typeof(IDropHandler));
                    Vector2 start = ScreenPoint(from), end = ScreenPoint(to);
                    var drag = Pointer(to, end);
                    drag.delta = end - start;
                    drag.pointerDrag = from;
                    Input.SetMousePosition(end);
                    Send<IBeginDragHandler>(from, h => h.OnBeginDrag(drag));
                    Send<IDragHandler>(from, h => h.OnDrag(drag));
                    Send<IDropHandler>(to, h => h.OnDrop(drag));
                    Send<IEndDragHandler>(from, h => h.OnEndDrag(drag));
                    break;
                case "show":
                    var go = Find(name);
                    Console.WriteLine(name + ": " + (go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<TMP_InputField>()?.text
                        ?? (go.activeInHierarchy ? "active" : "inactive") + " at " + go.transform.position));
                    break;
                case "wait": waitUntil = Time.time + Number(name); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine(Help); break;
            }
        }

        // A key or mouse button held for one frame.
        static void Press(KeyCode key)
        {
            held = key;
            Input.SetKey(key, true);
        }

        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
        static float[] Numbers(string text) => text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();

        static PointerEventData Pointer(GameObject target, Vector2 position) =>
            new PointerEventData(EventSystem.current) { position = position, pointerEnter = target, pointerPress = target };

        // Where an element is on the screen: a UI element's position is in screen pixels; a world object is seen through the camera.
        static Vector2 ScreenPoint(GameObject go) =>
            go.transform is RectTransform ? (Vector2)go.transform.position : (Vector2)Camera.main.WorldToScreenPoint(go.transform.position);

        // As the event system does: the event goes to the handlers of the nearest object, the element or a parent, that has one.
        static void Send<T>(GameObject go, Action<T> call)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<T>();
                if (handlers.Length == 0) continue;
                foreach (var h in handlers) call(h);
                return;
            }
        }

        // A child by its name, else by its place (0 the first) where rows share a name.
        static Transform[] Children(Transform t, string name)
        {
            var named = t.Cast<Transform>().Where(c => c.name == name).ToArray();
            return named.Length > 0 || !int.TryParse(name, out int i) || i >= t.childCount ? named : new[] { t.GetChild(i) };
        }

        // An object by its name or path; where several share it, one with the component wanted, then an active one.
        static GameObject Find(string path, Type wanted = null)
        {
            string[] names = path.Split('/');
            var found = Resources.FindObjectsOfTypeAll<Transform>().Where(t => t.name == names[0]);
            foreach (var n in names.Skip(1)) found = found.SelectMany(t => Children(t, n));
            return found.Select(t => t.gameObject).OrderBy(g => wanted != null && g.GetComponent(wanted) == null).ThenBy(g => !g.activeInHierarchy).FirstOrDefault()
                ?? throw new ArgumentException("no object named " + path);
        }
    }
}
