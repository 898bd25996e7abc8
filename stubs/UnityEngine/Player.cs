// Stand-in for Unity's player and for the person in front of it: runs frames, shows the screen as
// text and delivers clicks, typing, slider sets, key presses and drags. Run is a line-per-command
// console over these, for the example program; tests call the same members directly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace StandIn
{
    public static class Player
    {
        public const float FrameTime = 1 / 60f;

        public static void Frame(float deltaTime = FrameTime) { Engine.Frame(deltaTime); }

        /// <summary>Runs frames until the given seconds of game time have passed.</summary>
        public static void Wait(float seconds)
        {
            for (int i = (int)Math.Ceiling(seconds / FrameTime - 0.001); i > 0; i--) Frame();
        }

        /// <summary>Runs a frame, then frames until no web request is pending.</summary>
        public static void Settle()
        {
            Frame();
            while (UnityWebRequest.Pending)
            {
                UnityWebRequest.WaitForAny();
                Frame();
            }
        }

        /// <summary>Destroys every object in the scene and forgets loaded assets, so the next test starts afresh.</summary>
        public static void Clear()
        {
            foreach (GameObject root in Engine.roots.ToArray()) UnityEngine.Object.DestroyImmediate(root);
            Engine.destroyQueue.Clear();
            Resources.cache.Clear();
            InputActionAsset.enabledAssets.Clear();
        }

        static IEnumerable<(GameObject go, string path, int depth)> Active()
        {
            List<(GameObject, string, int)> all = new List<(GameObject, string, int)>();
            void Add(GameObject go, string path, int depth)
            {
                if (!go.activeInHierarchy) return;
                all.Add((go, path, depth));
                foreach (Transform child in go.transform.children) Add(child.gameObject, path + "/" + child.name, depth + 1);
            }
            foreach (GameObject root in Engine.roots) Add(root, root.name, 0);
            return all;
        }

        /// <summary>The first active object whose name, or the end of whose path, is the given one.</summary>
        public static GameObject Find(string nameOrPath)
        {
            foreach ((GameObject go, string path, int _) in Active())
                if (go.name == nameOrPath || path.EndsWith("/" + nameOrPath)) return go;
            return null;
        }

        static T Control<T>(string name) where T : Selectable
        {
            GameObject go = Find(name) ?? throw new ArgumentException("no active object " + name);
            T control = go.GetComponent<T>() ?? throw new ArgumentException(name + " is no " + typeof(T).Name);
            if (!control.interactable || !control.enabled) throw new InvalidOperationException(name + " is not interactable");
            control.Select();
            return control;
        }

        /// <summary>Every active object, indented by depth, with what a player would see on it.</summary>
        public static string Screen()
        {
            StringBuilder screen = new StringBuilder();
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            foreach ((GameObject go, string _, int depth) in Active())
            {
                screen.Append(new string(' ', depth * 2)).Append(go.name);
                foreach (Component c in go.components)
                {
                    string disabled = c is Selectable s && !s.interactable ? " disabled" : "";
                    if (c is Text text) screen.Append(" \"").Append(text.text).Append('"');
                    else if (c is InputField field)
                        screen.Append(" [input \"" + (field.contentType == InputField.ContentType.Password ? new string('*', field.text.Length) : field.text) + "\"" + disabled + "]");
                    else if (c is Button) screen.Append(" [button" + disabled + "]");
                    else if (c is Toggle toggle) screen.Append(toggle.isOn ? " [x" : " [ ").Append(disabled + "]");
                    else if (c is Slider slider) screen.Append(" [slider " + slider.value + disabled + "]");
                    else if (c is Image image)
                        screen.Append(" [image " + (image.sprite != null ? image.sprite.name : "none")
                            + (go.transform is RectTransform rect ? " x=" + Math.Round(rect.anchoredPosition.x) : "") + "]");
                }
                if (selected == go) screen.Append(" <");
                screen.AppendLine();
            }
            return screen.ToString();
        }

        /// <summary>Selects the control, then presses a Button or flips a Toggle.</summary>
        public static void Click(string name)
        {
            Selectable control = Control<Selectable>(name);
            if (control is Button button) button.onClick.Invoke();
            else if (control is Toggle toggle) toggle.isOn = !toggle.isOn;
        }

        public static void Set(string name, float value) { Control<Slider>(name).value = value; }

        /// <summary>Selects the field and replaces its text character by character through onValidateInput, then ends the edit.</summary>
        public static void Type(string name, string text)
        {
            InputField field = Control<InputField>(name);
            field.text = "";
            foreach (char c in text)
            {
                char added = field.onValidateInput != null ? field.onValidateInput(field.text, field.text.Length, c) : c;
                if (added != '\0') field.text += added;
            }
            field.onEndEdit.Invoke(field.text);
        }

        /// <summary>Presses a key ("enter", "escape") through the bindings of every enabled input action asset.</summary>
        public static void Key(string key)
        {
            foreach (InputActionAsset asset in InputActionAsset.enabledAssets.ToArray())
                foreach (InputAction action in asset.actions)
                    if (action.bindings.Any(b => string.Equals(b, "<Keyboard>/" + key, StringComparison.OrdinalIgnoreCase))) action.Perform();
        }

        /// <summary>A pointer drag of dx units along x: begin, ten moves, end, to the handlers on the object or its parents.</summary>
        public static void Drag(string name, float dx)
        {
            GameObject go = Find(name) ?? throw new ArgumentException("no active object " + name);
            PointerEventData pointer = new PointerEventData(EventSystem.current) { position = Vector2.zero };
            go.GetComponentInParent<IBeginDragHandler>()?.OnBeginDrag(pointer);
            for (int i = 0; i < 10; i++)
            {
                pointer.delta = new Vector2(dx / 10, 0);
                pointer.position = pointer.position + pointer.delta;
                go.GetComponentInParent<IDragHandler>()?.OnDrag(pointer);
            }
            pointer.delta = Vector2.zero;
            go.GetComponentInParent<IEndDragHandler>()?.OnEndDrag(pointer);
        }

        /// <summary>Reads commands from input until it ends or says quit, settling after each.</summary>
        public static void Run(TextReader input, TextWriter output, IDictionary<string, Action<string[]>> commands = null)
        {
            output.Write("> ");
            for (string line = input.ReadLine(); line != null && line.Trim() != "quit"; line = input.ReadLine())
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length > 0) Command(words, output, commands);
                    Settle();
                }
                catch (Exception e)
                {
                    output.WriteLine("error: " + e.Message);
                }
                output.Write("> ");
            }
        }

        static void Command(string[] words, TextWriter output, IDictionary<string, Action<string[]>> commands)
        {
            switch (words[0])
            {
                case "screen": output.Write(Screen()); break;
                case "click": Click(words[1]); break;
                case "set": Set(words[1], float.Parse(words[2])); break;
                case "type": Type(words[1], string.Join(" ", words.Skip(2))); break;
                case "key": Key(words[1]); break;
                case "drag": Drag(words[1], float.Parse(words[2])); break;
                case "wait": Wait(float.Parse(words[1])); break;
                default:
                    if (commands == null || !commands.TryGetValue(words[0], out Action<string[]> command))
                        throw new ArgumentException("unknown command " + words[0]);
                    command(words);
                    break;
            }
        }
    }
}
