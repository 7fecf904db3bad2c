/*
 * Drives the game from a script of text commands, read from a file named on the command line or
 * from standard input. Main loads the first scene and runs one frame, then echoes each command and
 * hands it to Run. Run turns a command into key and axis state, pointer and control events, member
 * reads and writes through Inspector, or writes into GPU buffers. Control events are handed to
 * EngineHost.Frame, while down, up, axis, mouse and set change state without running a frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
    // The host program: does what the Unity player and editor do for the game's scripts. It registers
    // the scenes built in code, opens MenuMain, runs frames and turns typed commands into input.
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            Scenes.RegisterAll();
            EngineHost.LoadScene(Scenes.FirstScene);
            EngineHost.Frame();
            string line;
            // The quit flag is checked before each read, so a quit raised during a frame ends the
            // loop before the next command.
            while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without an echo.
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                try
                {
                    if (!Run(line))
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    // The error is printed and the script goes on. Exceptions from reflected
                    // members arrive wrapped in TargetInvocationException, so the inner message is
                    // shown instead.
                    Console.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
                }
            }
            return 0;
        }

        // Runs one command; false ends the program.
        public static bool Run(string line)
        {
            // The first space splits the command from the rest: "frames 30" runs 30 frames, and a
            // bare "frames" runs one.
            string[] parts = line.Split(' ', 2);
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "scene":
                    SceneManagerLoad(rest);
                    break;
                case "edit":
                    EngineHost.OpenForEdit(rest);
                    break;
                case "frames":
                    EngineHost.Frames(rest.Length > 0 ? int.Parse(rest) : 1);
                    break;
                case "key":
                    // A full press: the key is held for one frame and released for the next.
                    EngineHost.SetKey(ParseKey(rest), true);
                    EngineHost.Frame();
                    EngineHost.SetKey(ParseKey(rest), false);
                    EngineHost.Frame();
                    break;
                case "down":
                    EngineHost.SetKey(ParseKey(rest), true);
                    break;
                case "up":
                    EngineHost.SetKey(ParseKey(rest), false);
                    break;
                case "axis":
                {
                    string[] a = rest.Split(' ');
                    // The last token is the value and the rest is the axis name, so names may hold
                    // spaces: "axis Mouse ScrollWheel 0.5" sets "Mouse ScrollWheel" to 0.5.
                    EngineHost.SetAxis(string.Join(" ", a.Take(a.Length - 1)), ParseFloat(a[a.Length - 1]));
                    break;
                }
                case "mouse":
                {
                    string[] a = rest.Split(' ');
                    EngineHost.SetMousePosition(new Vector3(ParseFloat(a[0]), ParseFloat(a[1]), 0));
                    break;
                }
                case "hover":
                {
                    string[] a = Split2(rest);
                    // Uses Find, not Control, so a hover reaches any object with an EventTrigger,
                    // interactable or not. Any word other than "on" sends a pointer exit.
                    EventTrigger trigger = Find<EventTrigger>(a[0]);
                    EngineHost.Frame(() =>
                    {
                        if (a[1] == "on")
                        {
                            trigger.OnPointerEnter(new BaseEventData());
                        }
                        else
                        {
                            trigger.OnPointerExit(new BaseEventData());
                        }
                    });
                    break;
                }
                case "click":
                {
                    // The control is checked as active and interactable when the command is read;
                    // the click itself is passed to EngineHost.Frame.
                    Button button = Control<Button>(rest);
                    EngineHost.Frame(() => button.onClick.Invoke());
                    break;
                }
                case "select":
                {
                    string[] a = Split2(rest);
                    Dropdown dropdown = Control<Dropdown>(a[0]);
                    EngineHost.Frame(() => dropdown.value = int.Parse(a[1]));
                    break;
                }
                case "type":
                {
                    string[] a = Split2(rest);
                    InputField field = Control<InputField>(a[0]);
                    EngineHost.Frame(() =>
                    {
                        // A missing value clears the field, and onEndEdit then fires with the new
                        // text. Because the path ends at the last space, a path that holds spaces
                        // needs a value.
                        field.text = a.Length > 1 ? a[1] : "";
                        field.onEndEdit.Invoke(field.text);
                    });
                    break;
                }
                case "toggle":
                {
                    string[] a = Split2(rest);
                    Toggle toggle = Control<Toggle>(a[0]);
                    // Any word other than "on" turns the toggle off.
                    EngineHost.Frame(() => toggle.isOn = a[1] == "on");
                    break;
                }
                case "slide":
                {
                    string[] a = Split2(rest);
                    Slider slider = Control<Slider>(a[0]);
                    EngineHost.Frame(() => slider.value = ParseFloat(a[1]));
                    break;
                }
                case "set":
                    Inspector.Set(rest);
                    break;
                case "get":
                    Console.WriteLine(Inspector.Get(rest));
                    break;
                case "unit":
                {
                    // unit N FIELD VALUE [BUFFER]: writes a field of unit N's record in a buffer of unit records the
                    // GPU holds, named as `get` names a member (Army.AllAi when left out).
                    string[] a = rest.Split(' ');
                    // A fourth token and any after it name the buffer the same way get names a
                    // member.
                    ComputeBuffer buffer = a.Length > 3 ? (ComputeBuffer)Inspector.Value(string.Join(" ", a.Skip(3))) : Army.AllAi;
                    Army.GPUAi[] one = new Army.GPUAi[1];
                    // Reads the one record at index N into slot 0 of a one-element array.
                    buffer.GetData(one, 0, int.Parse(a[0]), 1);
                    // The record is boxed so that FieldInfo.SetValue changes this one copy, which
                    // is then unboxed and written back; passing the struct directly would change
                    // only a temporary copy.
                    object record = one[0];
                    FieldInfo field = typeof(Army.GPUAi).GetField(a[1]);
                    field.SetValue(record, Inspector.Parse(a[2], field.FieldType));
                    one[0] = (Army.GPUAi)record;
                    buffer.SetData(one, 0, int.Parse(a[0]), 1);
                    break;
                }
                case "count":
                {
                    // count SLOT V...: writes the counters the GPU kernels keep (Army.KillCounts) from SLOT on.
                    int[] a = rest.Split(' ').Select(int.Parse).ToArray();
                    Army.KillCounts.SetData(a, 1, a[0], a.Length - 1);
                    break;
                }
                case "tree":
                    Console.Write(Inspector.Tree());
                    break;
                case "gui":
                    Console.Write(Inspector.Gui());
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown command: " + parts[0]);
                    break;
            }
            return true;
        }

        static void SceneManagerLoad(string name)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(name);
            EngineHost.Frame();
        }

        static string[] Split2(string s)
        {
            // Splits at the last space only: "Menu Panel/Play 2" gives ["Menu Panel/Play", "2"].
            // With no space, one element comes back, and a command that reads a[1] fails.
            int i = s.LastIndexOf(' ');
            return i < 0 ? new[] { s } : new[] { s.Substring(0, i), s.Substring(i + 1) };
        }

        public static KeyCode ParseKey(string name)
        {
            if (name.Length == 1 && char.IsDigit(name[0]))
            {
                // A single digit means a top-row number key, so "5" becomes Alpha5. Names match
                // KeyCode members ignoring case, so "space" gives Space.
                name = "Alpha" + name;
            }
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        public static float ParseFloat(string s)
        {
            // Uses the invariant culture, so a dot is the decimal mark whatever the machine's
            // locale.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        // A control the event system can reach: on an active object and interactable.
        static T Control<T>(string path) where T : Selectable
        {
            T control = Find<T>(path);
            // Find has already thrown if the object or the component is missing.
            if (!control.gameObject.activeInHierarchy || !control.IsInteractable())
            {
                throw new ArgumentException(path + " is not interactable");
            }
            return control;
        }

        public static T Find<T>(string path) where T : Component
        {
            GameObject go = Inspector.FindObject(path);
            if (go == null)
            {
                throw new ArgumentException("no object " + path);
            }
            T c = go.GetComponent<T>();
            if (c == null)
            {
                throw new ArgumentException(path + " has no " + typeof(T).Name);
            }
            return c;
        }
    }
}
