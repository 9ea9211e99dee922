// The player's hands: lines typed on standard input become clicks, typing and keys, as the input devices would give them.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Driver
    {
        static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        static KeyCode? held;
        static float waitUntil;

        public const string Help = "commands, one a frame: click NAME | type NAME TEXT | key KEYCODE | show NAME | wait SECONDS | quit  (NAME: an object of the scene)";

        public static void Start()
        {
            Console.WriteLine(Help);
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Enqueue(l); }) { IsBackground = true }.Start();
        }

        // Runs before each frame: releases the key pressed last frame, then carries out the next typed line.
        public static void Step()
        {
            if (held.HasValue) { Input.SetKey(held.Value, false); held = null; }
            if (Time.frameCount > 0 && Time.time >= waitUntil && lines.TryDequeue(out var line))
            {
                string[] parts = line.Trim().Split(' ', 3);
                try { Do(parts[0], parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : ""); }
                catch (Exception e) { Console.WriteLine(e.Message); }
            }
        }

        static void Do(string command, string name, string text)
        {
            switch (command)
            {
                case "click": Find(name).GetComponent<Button>().onClick.Invoke(); break;
                case "type": Find(name).GetComponent<TMP_InputField>().text = text; break;
                case "key": held = Enum.Parse<KeyCode>(name); Input.SetKey(held.Value, true); break;
                case "show":
                    var go = Find(name);
                    Console.WriteLine(name + ": " + (go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<TMP_InputField>()?.text ?? (go.activeInHierarchy ? "active" : "inactive")));
                    break;
                case "wait": waitUntil = Time.time + float.Parse(name, System.Globalization.CultureInfo.InvariantCulture); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine(Help); break;
            }
        }

        static GameObject Find(string name) =>
            Resources.FindObjectsOfTypeAll<Transform>().Select(t => t.gameObject).Where(g => g.name == name).OrderBy(g => !g.activeInHierarchy).FirstOrDefault()
            ?? throw new ArgumentException("no object named " + name);
    }
}
