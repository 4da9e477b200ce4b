using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Marks a static method (string argument, TextWriter output) as a typed command.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        public readonly string Name;

        public CommandAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// The typed commands, one per line. Other files add commands with [Command("name")] on a
    /// static method taking (string argument, TextWriter output).
    /// </summary>
    public static partial class Commands
    {
        public static void Run(TextReader input, TextWriter output)
        {
            Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>();
            foreach (Type type in typeof(Commands).Assembly.GetTypes())
            {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    CommandAttribute attribute = m.GetCustomAttribute<CommandAttribute>();
                    if (attribute != null)
                        commands[attribute.Name] = m;
                }
            }
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                int space = line.IndexOf(' ');
                string name = space < 0 ? line : line.Substring(0, space);
                string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
                if (name == "quit")
                    return;
                MethodInfo command;
                if (!commands.TryGetValue(name, out command))
                {
                    output.WriteLine("unknown command: " + name + " (commands: " + string.Join(", ", commands.Keys) + ", quit)");
                    continue;
                }
                try
                {
                    command.Invoke(null, new object[] { argument, output });
                }
                catch (TargetInvocationException e)
                {
                    // call and invoke add their own reflection layer: the innermost exception is the real error.
                    Exception inner = e.InnerException;
                    while (inner is TargetInvocationException && inner.InnerException != null)
                        inner = inner.InnerException;
                    output.WriteLine("error: " + inner.GetType().Name + ": " + inner.Message);
                    Console.Error.WriteLine(inner);
                }
                output.Flush();
            }
        }

        [Command("frames")]
        private static void Frames(string argument, TextWriter output)
        {
            int count;
            if (!int.TryParse(argument, out count) || count < 0)
                throw new ArgumentException("usage: frames <n>");
            EngineLoop.RunFrames(count);
            output.WriteLine("frame " + Time.frameCount);
        }

        /// <summary>Prints each active, enabled UI Text with its object's path.</summary>
        [Command("screen")]
        private static void Screen(string argument, TextWriter output)
        {
            int shown = 0;
            foreach (GameObject go in EngineLoop.Objects)
            {
                Text text = go.GetComponent<Text>();
                if (text != null && text.enabled && go.activeInHierarchy)
                {
                    output.WriteLine(PathOf(go) + ": " + text.text);
                    shown++;
                }
            }
            if (shown == 0)
                output.WriteLine("(no text on screen)");
        }

        /// <summary>
        /// call &lt;object&gt; &lt;Component&gt;.&lt;Method&gt; [argument]: what a button's click does. The object is
        /// a path like Canvas/Popup or a name; the rest of the line is the one argument.
        /// </summary>
        [Command("call")]
        private static void Call(string argument, TextWriter output)
        {
            string[] parts = argument.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            int dot = parts.Length >= 2 ? parts[1].LastIndexOf('.') : -1;
            if (dot <= 0)
                throw new ArgumentException("usage: call <object> <Component>.<Method> [argument]");
            GameObject go = Find(parts[0]);
            if (go == null)
                throw new ArgumentException("no object " + parts[0]);
            string componentName = parts[1].Substring(0, dot);
            string methodName = parts[1].Substring(dot + 1);
            Component component = null;
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
            {
                if (c.gameObject == go && (c.GetType().Name == componentName || c.GetType().FullName == componentName))
                    component = c;
            }
            if (component == null)
                throw new ArgumentException(parts[0] + " has no component " + componentName);
            MethodInfo method = FindMethod(component.GetType(), methodName, parts.Length > 2);
            if (method == null)
                throw new ArgumentException(componentName + " has no method " + methodName);
            object[] args = null;
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length > 0)
            {
                args = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                    args[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : DefaultOf(parameters[i].ParameterType);
                if (parts.Length > 2)
                    args[0] = ConvertArgument(parts[2], parameters[0].ParameterType);
            }
            object result = method.Invoke(method.IsStatic ? null : component, args);
            output.WriteLine(method.ReturnType == typeof(void) ? "ok" : "ok: " + result);
        }

        /// <summary>The overload with the fewest parameters that still takes the argument, if one is given.</summary>
        private static MethodInfo FindMethod(Type type, string name, bool withArgument)
        {
            MethodInfo best = null;
            for (Type t = type; t != null && best == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int count = m.GetParameters().Length;
                    if (m.Name != name || m.IsGenericMethodDefinition || (withArgument && count == 0))
                        continue;
                    if (best == null || count < best.GetParameters().Length)
                        best = m;
                }
            }
            return best;
        }

        private static object DefaultOf(Type type)
        {
            if (type == typeof(string))
                return "";
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        private static object ConvertArgument(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The object of a path or name; a suffix #n picks the n-th such object in creation order
        /// (clones share one name, e.g. the list rows Row(Clone)#7), the first one without it.
        /// </summary>
        public static GameObject Find(string path)
        {
            int n;
            int hash = path.LastIndexOf('#');
            if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n))
                path = path.Substring(0, hash);
            else
                n = 1;
            int left = n;
            foreach (GameObject go in EngineLoop.Objects)
            {
                if (PathOf(go) == path && --left == 0)
                    return go;
            }
            left = n;
            foreach (GameObject go in EngineLoop.Objects)
            {
                if (go.name == path && --left == 0)
                    return go;
            }
            return null;
        }

        public static string PathOf(GameObject go)
        {
            StringBuilder path = new StringBuilder(go.name);
            for (Transform t = go.transform.parent; t != null; t = t.parent)
                path.Insert(0, t.gameObject.name + "/");
            return path.ToString();
        }
    }
}
