/*
 * Lets text commands look into and change a running scene by reflection. A target is either an
 * object path (root/child/...) followed by a component name, or a class name for static members;
 * Resolve picks the owner, Read walks a dotted member chain, and Set writes the last member with a
 * value that Parse builds from text. Format turns any result into one line, and Tree and Gui print
 * the hierarchy and the visible UI using the same paths FindObject accepts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // The editor's inspector and hierarchy views as text: reads and writes members by path, lists the
    // scene and what the UI shows.
    public static class Inspector
    {
        /// <summary>
        /// Reads and writes reach private and static members as well as public instance ones.
        /// </summary>
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static GameObject FindObject(string path)
        {
            // The first segment must equal a root's name, and later segments are matched one level
            // at a time by Transform.Find. Roots that share a name are each tried, and null comes
            // back when no root yields the whole path.
            string[] names = path.Split('/');
            foreach (GameObject root in EngineHost.SceneRoots())
            {
                if (root.name != names[0])
                {
                    continue;
                }
                Transform t = root.transform;
                for (int i = 1; t != null && i < names.Length; i++)
                {
                    t = t.Find(names[i]);
                }
                if (t != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        // "PATH Component.member[.member]" or "Class.member[.member]" for a static member.
        public static string Get(string args)
        {
            return Format(Value(args));
        }

        public static object Value(string args)
        {
            // Only the first one or two tokens are used: "Menu/Title Text.text" resolves to that
            // object's Text component with the chain [text], which is then read.
            string[] a = args.Split(' ');
            object owner;
            string[] chain;
            Resolve(a, out owner, out chain);
            object value = owner;
            foreach (string member in chain)
            {
                value = Read(value, member);
            }
            return value;
        }

        public static void Set(string args)
        {
            string[] a = args.Split(' ');
            // The value is whatever follows the target: everything after one token for
            // "Class.member VALUE", after two for "PATH Component.member VALUE". The rest is
            // rejoined, so values may hold spaces. A dotted first token that names an object still
            // counts as a path.
            string text = string.Join(" ", a.Skip(a[0].Contains('.') && FindObject(a[0]) == null ? 1 : 2));
            object owner;
            string[] chain;
            Resolve(a, out owner, out chain);
            // Every member but the last is read, to reach the object that holds the member being
            // written.
            for (int i = 0; i < chain.Length - 1; i++)
            {
                owner = Read(owner, chain[i]);
            }
            string name = chain[chain.Length - 1];
            // A Type owner stands for a class, so its static members are set with a null target.
            Type type = owner as Type ?? owner.GetType();
            object target = owner is Type ? null : owner;
            FieldInfo field = type.GetField(name, Members);
            if (field != null)
            {
                field.SetValue(target, Parse(text, field.FieldType));
                return;
            }
            PropertyInfo prop = type.GetProperty(name, Members);
            if (prop == null)
            {
                throw new ArgumentException(type.Name + " has no member " + name);
            }
            prop.SetValue(target, Parse(text, prop.PropertyType));
        }

        static void Resolve(string[] a, out object owner, out string[] chain)
        {
            GameObject go = FindObject(a[0]);
            // An object path needs a second token. "GameObject" as its first segment means the
            // object itself; any other name means the first component whose short type name
            // matches.
            if (go != null && a.Length > 1)
            {
                chain = a[1].Split('.');
                if (chain[0] == "GameObject")
                {
                    owner = go;
                }
                else
                {
                    string typeName = chain[0];
                    owner = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == typeName);
                    if (owner == null)
                    {
                        throw new ArgumentException(a[0] + " has no " + typeName);
                    }
                }
                chain = chain.Skip(1).ToArray();
                return;
            }
            // Otherwise the first token must be "Class.member..."; a token with no dot, or a class
            // FindType cannot find, throws.
            string[] parts = a[0].Split('.');
            owner = parts.Length > 1 ? FindType(parts[0]) : null;
            if (owner == null)
            {
                throw new ArgumentException("no object or class " + a[0]);
            }
            chain = parts.Skip(1).ToArray();
        }

        public static Type FindType(string name)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Matches on the simple or the full name; the first match in the order
                // GetAssemblies returns wins, so two classes with one simple name resolve to
                // whichever assembly comes first.
                Type t = asm.GetTypes().FirstOrDefault(x => x.Name == name || x.FullName == name);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        static object Read(object owner, string member)
        {
            if (owner == null)
            {
                throw new ArgumentException("null has no member " + member);
            }
            Type type = owner as Type ?? owner.GetType();
            object target = owner is Type ? null : owner;
            int index;
            // A numeric member indexes a list or array, so "MeshData.Lods.0" steps into the first
            // element.
            if (int.TryParse(member, out index) && owner is IList list)
            {
                return list[index];
            }
            FieldInfo field = type.GetField(member, Members);
            if (field != null)
            {
                return field.GetValue(target);
            }
            PropertyInfo prop = type.GetProperty(member, Members);
            if (prop != null)
            {
                return prop.GetValue(target);
            }
            throw new ArgumentException(type.Name + " has no member " + member);
        }

        public static object Parse(string text, Type type)
        {
            // "@PATH" gives a reference: the GameObject itself, its Transform, or its component of
            // the wanted type; a missing object gives null.
            if (text.StartsWith("@"))
            {
                GameObject go = FindObject(text.Substring(1));
                if (type == typeof(GameObject) || go == null)
                {
                    return go;
                }
                return type == typeof(Transform) ? go.transform : go.GetComponent(type);
            }
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            // Without a comma, the text goes through Convert.ChangeType with the invariant
            // culture, so decimals take a dot, as in "0.5".
            if (!text.Contains(','))
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            // A comma list becomes a vector or colour: "1,0,0" as a Color is red with alpha 1, and
            // a fourth number sets alpha. Extra numbers are ignored, and too few throw.
            float[] f = text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(Vector2))
            {
                return new Vector2(f[0], f[1]);
            }
            if (type == typeof(Vector3))
            {
                return new Vector3(f[0], f[1], f[2]);
            }
            if (type == typeof(Color))
            {
                return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1);
            }
            throw new ArgumentException("cannot make a " + type.Name + " of " + text);
        }

        public static string Format(object value)
        {
            // Destroyed Unity objects compare equal to null through Unity's == and print as null.
            if (value == null || (value is UnityEngine.Object o && o == null))
            {
                return "null";
            }
            if (value is UnityEngine.Object uo)
            {
                return uo.name + " (" + uo.GetType().Name + ")";
            }
            // Strings are caught before IEnumerable, which they also implement, so they are not
            // printed as a list of characters.
            if (value is string s)
            {
                return s;
            }
            // Every item is counted, but only the first 32 are formatted; 40 items print as
            // "[40]", then 32 values, then " ...".
            if (value is IEnumerable items)
            {
                List<string> shown = new List<string>();
                int count = 0;
                foreach (object item in items)
                {
                    if (count++ < 32)
                    {
                        shown.Add(Format(item));
                    }
                }
                return "[" + count + "] " + string.Join(" ", shown) + (count > 32 ? " ..." : "");
            }
            Type type = value.GetType();
            // A struct whose ToString gives only its type name is expanded into its public fields
            // and parameterless properties, each formatted in turn; structs with their own
            // ToString fall through to the lines below.
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && value.ToString() == type.ToString())
            {
                IEnumerable<string> members = type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(x => x.Name + "=" + Format(x.GetValue(value)))
                    .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.GetIndexParameters().Length == 0).Select(x => x.Name + "=" + Format(x.GetValue(value))));
                return "{" + string.Join(" ", members) + "}";
            }
            if (value is float f)
            {
                return f.ToString(CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string Tree()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject root in EngineHost.SceneRoots())
            {
                Tree(root.transform, 0, sb);
            }
            return sb.ToString();
        }

        static void Tree(Transform t, int depth, StringBuilder sb)
        {
            // Two spaces of indent per level, giving a line like "  Title [Text]", with "
            // (inactive)" added when the object itself is switched off.
            sb.Append(new string(' ', depth * 2)).Append(t.name);
            if (!t.gameObject.activeSelf)
            {
                sb.Append(" (inactive)");
            }
            // Transform and its subclasses, such as RectTransform, are left out of the component
            // list.
            sb.Append(" [").Append(string.Join(", ", t.gameObject.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name))).Append("]\n");
            for (int i = 0; i < t.childCount; i++)
            {
                Tree(t.GetChild(i), depth + 1, sb);
            }
        }

        public static string Path(Transform t)
        {
            return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
        }

        // The labels drawn in the last frame, then the active UI.
        public static string Gui()
        {
            StringBuilder sb = new StringBuilder();
            // Records from EngineHost.GuiRecords come first, one "kind: text" line each.
            foreach (var record in EngineHost.GuiRecords)
            {
                sb.Append(record.kind).Append(": ").Append(record.text).Append('\n');
            }
            foreach (GameObject root in EngineHost.SceneRoots())
            {
                foreach (Component c in root.GetComponentsInChildren<Component>())
                {
                    // Components under an inactive object are skipped.
                    if (!c.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    string path = Path(c.transform);
                    switch (c)
                    {
                        // Text shows only when enabled and non-empty, and a Button only when
                        // interactable; fields, dropdowns, toggles and sliders show in any state.
                        // The printed path is what the click, type, select, toggle and slide
                        // commands take.
                        case Text text when text.enabled && !string.IsNullOrEmpty(text.text):
                            sb.Append("text ").Append(path).Append(": ").Append(text.text).Append('\n');
                            break;
                        case InputField field:
                            sb.Append("field ").Append(path).Append(" = ").Append(field.text).Append('\n');
                            break;
                        case Dropdown dropdown:
                            // Prints the selected index and every option label, as in "= 1 of [A |
                            // B]".
                            sb.Append("dropdown ").Append(path).Append(" = ").Append(dropdown.value).Append(" of [")
                                .Append(string.Join(" | ", dropdown.options.Select(x => x.text))).Append("]\n");
                            break;
                        case Toggle toggle:
                            sb.Append("toggle ").Append(path).Append(toggle.isOn ? " on" : " off").Append('\n');
                            break;
                        case Slider slider:
                            sb.Append("slider ").Append(path).Append(" = ").Append(Format(slider.value)).Append('\n');
                            break;
                        case Button button when button.interactable:
                            sb.Append("button ").Append(path).Append('\n');
                            break;
                    }
                }
            }
            return sb.ToString();
        }
    }
}
