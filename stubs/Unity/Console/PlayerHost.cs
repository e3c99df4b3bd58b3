// Stand-in for the engine's player: boots the game and runs the frame loop with console commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class PlayerHost
    {
        private static readonly ConcurrentQueue<string> _commands = new ConcurrentQueue<string>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static double _waitUntil = -1;
        private static Action _afterFrame;
        private static bool _quit;

        public static void Run(Assembly game)
        {
            var reader = new Thread(ReadInput) { IsBackground = true, Name = "console input" };
            reader.Start();

            Engine.Boot(game);
            Engine.Run(BetweenFrames);

            Console.Out.Flush();
            Environment.Exit(0);
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                _commands.Enqueue(line);
            }
            _commands.Enqueue("quit");
        }

        // Runs before each frame: finishes a drag begun before the last frame, then takes at most one command.
        private static bool BetweenFrames()
        {
            if (_afterFrame != null)
            {
                var action = _afterFrame;
                _afterFrame = null;
                Guard(action);
            }

            if (_waitUntil >= 0)
            {
                if (_clock.Elapsed.TotalSeconds < _waitUntil)
                {
                    return true;
                }
                _waitUntil = -1;
            }

            while (_commands.TryDequeue(out var line))
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                Guard(() => Execute(line));
                break;
            }

            Console.Out.Flush();
            return !_quit;
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
            }
        }

        private static void Execute(string line)
        {
            var space = line.IndexOf(' ');
            var name = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            switch (name)
            {
                case "wait":
                    _waitUntil = _clock.Elapsed.TotalSeconds + ParseFloat(Arg(args, 0, "seconds"));
                    break;
                case "show":
                    Show(rest);
                    break;
                case "click":
                    Click(rest);
                    break;
                case "call":
                    Call(args);
                    break;
                case "type":
                    TypeText(args, rest);
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), Arg(args, 0, "KeyCode"), true));
                    break;
                case "mouse":
                    var position = new Vector3(ParseFloat(Arg(args, 0, "x")), ParseFloat(Arg(args, 1, "y")), 0f);
                    Input.SetMouse(position, args.Length > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : -1);
                    break;
                case "drag":
                    Drag(args);
                    break;
                case "quit":
                    _quit = true;
                    break;
                default:
                    Console.WriteLine("error: unknown command '" + name + "'");
                    break;
            }
        }

        private static string Arg(string[] args, int index, string what)
        {
            if (index >= args.Length)
            {
                throw new ArgumentException("missing " + what);
            }
            return args[index];
        }

        private static float ParseFloat(string s)
        {
            return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // show [path]: the active tree, or the subtree under the object the path names.
        private static void Show(string path)
        {
            var sb = new StringBuilder();
            if (path.Length > 0)
            {
                var target = Find(path, false);
                if (target == null)
                {
                    return;
                }
                ShowObject(target, 0, sb);
            }
            else
            {
                foreach (var root in Engine.RootObjects.ToList())
                {
                    ShowObject(root, 0, sb);
                }
            }
            Console.Write(sb.ToString());
        }

        private static void ShowObject(GameObject go, int depth, StringBuilder sb)
        {
            // A closed window is hidden by turning its Canvas off, not the object.
            if (go == null || !go.activeInHierarchy || go.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled)
            {
                return;
            }

            sb.Append(' ', depth * 2).Append(go.name);

            var label = LabelOf(go);
            if (label != null)
            {
                sb.Append(" \"").Append(label.Replace("\r", "").Replace("\n", "\\n")).Append('"');
            }

            var button = go.GetComponent<Button>();
            if (button != null)
            {
                sb.Append(button.interactable && button.enabled ? " [button]" : " [button off]");
            }

            // A control tinted away from its normal white (a field marked wrong) shows its tint.
            var selectable = go.GetComponent<Selectable>();
            if (selectable != null && selectable.colors.normalColor != Color.white)
            {
                var c = selectable.colors.normalColor;
                sb.Append(" tint (").Append(Format(c.r)).Append(", ").Append(Format(c.g)).Append(", ").Append(Format(c.b)).Append(')');
            }

            // A partly filled image (a share, a progress ring) shows how full it is.
            var image = go.GetComponent<Image>();
            if (image != null && image.fillAmount < 1f)
            {
                sb.Append(" fill ").Append(Format(image.fillAmount));
            }

            var renderer = go.GetComponent<Renderer>();
            if (renderer != null && renderer.enabled)
            {
                // A sprite with a name (food, an ejected mass's smile) shows it.
                if (renderer is SpriteRenderer sprite && sprite.sprite != null && !string.IsNullOrEmpty(sprite.sprite.name))
                {
                    sb.Append(" <").Append(sprite.sprite.name).Append('>');
                }
                var p = go.transform.position;
                sb.Append(" @(").Append(Format(p.x)).Append(", ").Append(Format(p.y)).Append(')');
            }

            sb.Append('\n');

            var transform = go.transform;
            for (var i = 0; i < transform.childCount; i++)
            {
                ShowObject(transform.GetChild(i).gameObject, depth + 1, sb);
            }
        }

        private static string LabelOf(GameObject go)
        {
            var text = go.GetComponent<Text>();
            if (text != null)
            {
                return text.text;
            }
            var tmp = go.GetComponent<TMP_Text>();
            if (tmp != null)
            {
                return tmp.text;
            }
            var mesh = go.GetComponent<TextMesh>();
            if (mesh != null)
            {
                return mesh.text;
            }
            var input = go.GetComponent<InputField>();
            return input != null ? input.text : null;
        }

        private static string Format(float v)
        {
            return v.ToString("0.##", CultureInfo.InvariantCulture);
        }

        // click <path> [x y]: at the object's own place, or at screen point x y (a tap on the board).
        private static void Click(string path)
        {
            Vector2? at = null;
            var parts = path.Split(' ');
            if (parts.Length >= 3 && float.TryParse(parts[parts.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                && float.TryParse(parts[parts.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
            {
                at = new Vector2(x, y);
                path = string.Join(" ", parts.Take(parts.Length - 2));
            }
            var go = Find(path, false);
            if (go == null)
            {
                return;
            }

            // The click here goes straight to the named object: its Button's onClick and the
            // IPointerClickHandler components on that object alone, with no raycast and no walk up
            // to a parent. Unity's EventSystem sends a click to the object under the pointer, or
            // to its nearest ancestor that handles clicks.
            var handled = false;
            var button = go.GetComponent<Button>();
            if (button != null && button.interactable && button.enabled)
            {
                button.onClick.Invoke();
                handled = true;
            }

            var data = NewPointer(at ?? ScreenPosition(go));
            foreach (var handler in ComponentsOf(go).OfType<IPointerClickHandler>().ToList())
            {
                handler.OnPointerClick(data);
                handled = true;
            }

            if (!handled)
            {
                Console.WriteLine("note: nothing on " + go.name + " takes a click");
            }
        }

        // call <path> <Method> [args]: a public method of any component whose parameter count matches.
        private static void Call(string[] args)
        {
            var go = Find(Arg(args, 0, "path"), true);
            if (go == null)
            {
                return;
            }
            var methodName = Arg(args, 1, "method");
            var values = args.Skip(2).ToArray();

            foreach (var component in ComponentsOf(go))
            {
                var methods = component.GetType()
                    .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m.Name == methodName && m.GetParameters().Length == values.Length);
                foreach (var method in methods)
                {
                    if (!TryConvert(method.GetParameters(), values, out var converted))
                    {
                        continue;
                    }
                    var result = method.Invoke(component, converted);
                    if (method.ReturnType != typeof(void))
                    {
                        Console.WriteLine(result == null ? "null" : result.ToString());
                    }
                    return;
                }
            }
            Console.WriteLine("error: no public method " + methodName + " taking " + values.Length + " argument(s) on " + go.name);
        }

        private static bool TryConvert(ParameterInfo[] parameters, string[] values, out object[] converted)
        {
            converted = new object[values.Length];
            for (var i = 0; i < values.Length; i++)
            {
                var type = parameters[i].ParameterType;
                var s = values[i];
                try
                {
                    if (type == typeof(string))
                    {
                        converted[i] = s;
                    }
                    else if (type.IsEnum)
                    {
                        converted[i] = Enum.Parse(type, s, true);
                    }
                    else if (type == typeof(bool))
                    {
                        converted[i] = bool.Parse(s);
                    }
                    else if (type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(double))
                    {
                        converted[i] = Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (FormatException)
                {
                    return false;
                }
                catch (OverflowException)
                {
                    return false;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            return true;
        }

        // type <path> <text>: the text is the rest of the line after the path.
        private static void TypeText(string[] args, string rest)
        {
            var path = Arg(args, 0, "path");
            var go = Find(path, false);
            if (go == null)
            {
                return;
            }
            var text = rest.Substring(path.Length).TrimStart();
            var input = go.GetComponent<InputField>();
            if (input == null)
            {
                Console.WriteLine("error: " + go.name + " has no input field");
                return;
            }
            input.text = text;
            input.onEndEdit.Invoke(input.text);
        }

        // drag <path> <dx> <dy>: begin and drag now, end after the next frame.
        private static void Drag(string[] args)
        {
            var go = Find(Arg(args, 0, "path"), false);
            if (go == null)
            {
                return;
            }
            var delta = new Vector2(ParseFloat(Arg(args, 1, "dx")), ParseFloat(Arg(args, 2, "dy")));
            var start = ScreenPosition(go);
            var handlers = ComponentsOf(go).ToList();

            // The drag here begins and moves at once, with no drag threshold, and reaches only
            // handlers on the named object itself. Unity's EventSystem begins a drag only after
            // the pointer has moved past its drag threshold, and sends it to the nearest ancestor
            // of the pressed object that handles drags.
            var begin = NewPointer(start);
            foreach (var handler in handlers.OfType<IBeginDragHandler>())
            {
                handler.OnBeginDrag(begin);
            }

            var drag = NewPointer(start + delta);
            drag.delta = delta;
            foreach (var handler in handlers.OfType<IDragHandler>())
            {
                handler.OnDrag(drag);
            }

            _afterFrame = () =>
            {
                var end = NewPointer(start + delta);
                foreach (var handler in handlers.OfType<IEndDragHandler>())
                {
                    if (!(handler is Object o) || o != null)
                    {
                        handler.OnEndDrag(end);
                    }
                }
            };
        }

        private static PointerEventData NewPointer(Vector2 position)
        {
            return new PointerEventData(null) { position = position, pressPosition = position };
        }

        // A UI object's world position is its screen position (overlay canvas); others go through the first enabled camera.
        private static Vector2 ScreenPosition(GameObject go)
        {
            var position = go.transform.position;
            if (!(go.transform is RectTransform))
            {
                var camera = AllObjects(false).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
                if (camera != null)
                {
                    position = camera.WorldToScreenPoint(position);
                }
            }
            return new Vector2(position.x, position.y);
        }

        private static IEnumerable<Component> ComponentsOf(GameObject go)
        {
            return go.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == go);
        }

        private static IEnumerable<GameObject> AllObjects(bool includeInactive)
        {
            var stack = new Stack<Transform>();
            foreach (var root in Engine.RootObjects.ToList().AsEnumerable().Reverse())
            {
                if (root != null)
                {
                    stack.Push(root.transform);
                }
            }
            while (stack.Count > 0)
            {
                var transform = stack.Pop();
                if (transform == null || (!includeInactive && !transform.gameObject.activeInHierarchy))
                {
                    continue;
                }
                yield return transform.gameObject;
                for (var i = transform.childCount - 1; i >= 0; i--)
                {
                    stack.Push(transform.GetChild(i));
                }
            }
        }

        // A path matches an object whose last names, walking up its parents, equal the path's names.
        private static GameObject Find(string path, bool includeInactive)
        {
            var names = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0)
            {
                throw new ArgumentException("missing path");
            }

            var matches = AllObjects(includeInactive).Where(go => Matches(go.transform, names)).ToList();
            if (matches.Count == 0 && !includeInactive && AllObjects(true).Any(go => Matches(go.transform, names)))
            {
                Console.WriteLine("error: " + path + " is not active");
                return null;
            }
            if (matches.Count == 0)
            {
                Console.WriteLine("error: no object " + path);
                return null;
            }
            if (matches.Count > 1)
            {
                Console.WriteLine("warning: " + matches.Count + " objects match " + path + "; using " + FullPath(matches[0]));
            }
            return matches[0];
        }

        private static bool Matches(Transform transform, string[] names)
        {
            for (var i = names.Length - 1; i >= 0; i--)
            {
                if (transform == null || transform.gameObject.name != names[i])
                {
                    return false;
                }
                transform = transform.parent;
            }
            return true;
        }

        private static string FullPath(GameObject go)
        {
            var path = go.name;
            for (var t = go.transform.parent; t != null; t = t.parent)
            {
                path = t.gameObject.name + "/" + path;
            }
            return path;
        }
    }
}
