// Stand-in for Quantum Console (QFSW.QC): a console object that opens and closes, keeps logs (its own and Unity's) and runs static [Command] methods from typed text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace QFSW.QC
{
    /// <summary>
    /// Takes no arguments, so a command is always called by its method name, whereas Quantum
    /// Console's attribute can also set an alias and a description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute { }

    public interface ILog
    {
        string Text { get; }
        LogType Type { get; }
    }

    internal class Log : ILog
    {
        public Log(string text, LogType type) { Text = text; Type = type; }
        public string Text { get; }
        public LogType Type { get; }
    }

    public class QuantumConsole : MonoBehaviour
    {
        static List<MethodInfo> _commands;
        static int _assemblyCount;

        public event Action<ILog> OnLog;
        public bool IsActive { get; private set; }

        void OnEnable() => Application.logMessageReceived += OnUnityLog;
        void OnDisable() => Application.logMessageReceived -= OnUnityLog;
        void OnUnityLog(string condition, string stackTrace, LogType type) => OnLog?.Invoke(new Log(condition, type));

        public void LogToConsole(string logText, bool newLine = true) => Add(logText, LogType.Log);

        void Add(string text, LogType type)
        {
            // Each entry is also written to standard output with a [Console] prefix, which Quantum
            // Console itself does not do.
            Console.WriteLine("[Console] " + text);
            OnLog?.Invoke(new Log(text, type));
        }

        /// <summary>
        /// Only sets the flag and prints a line, with shouldFocus ignored, whereas Quantum Console
        /// shows and focuses its UI.
        /// </summary>
        public void Activate(bool shouldFocus = true)
        {
            if (!IsActive) Console.WriteLine("[Console] opened");
            IsActive = true;
        }

        public void Deactivate()
        {
            if (IsActive) Console.WriteLine("[Console] closed");
            IsActive = false;
        }

        public void Toggle()
        {
            if (IsActive) Deactivate();
            else Activate();
        }

        // Runs "Name arg1 "arg 2" ..." as the static [Command] method of that name taking that many arguments; logs its result or error.
        public object InvokeCommand(string commandString)
        {
            Add("> " + commandString, LogType.Log);
            var words = Split(commandString);
            if (words.Count == 0) return null;
            try
            {
                var named = Commands().Where(m => m.Name == words[0]).ToList();
                if (named.Count == 0) throw new ArgumentException("No command found with the name '" + words[0] + "'");
                var method = named.FirstOrDefault(m => m.GetParameters().Length == words.Count - 1)
                             ?? throw new ArgumentException("No overload of '" + words[0] + "' takes " + (words.Count - 1) + " arguments");
                var args = method.GetParameters().Select((p, i) => Parse(words[i + 1], p.ParameterType)).ToArray();
                var result = method.Invoke(null, args);
                if (result != null) LogToConsole(result.ToString());
                return result;
            }
            catch (Exception e)
            {
                Add("Error: " + (e is TargetInvocationException t ? t.InnerException : e).Message, LogType.Error);
                return null;
            }
        }

        static object Parse(string word, Type type)
        {
            if (type == typeof(string)) return word;
            if (type.IsEnum) return Enum.Parse(type, word, true);
            if (type == typeof(bool)) return bool.Parse(word);
            return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
        }

        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = ""; bool quoted = false, any = false;
            foreach (var c in line + " ")
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word);
                    word = ""; any = false;
                }
                else { word += c; any = true; }
            }
            return words;
        }

        // Static methods marked [Command] in this assembly and every loaded assembly that references it.
        static List<MethodInfo> Commands()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (_commands != null && _assemblyCount == assemblies.Length) return _commands;
            var own = typeof(CommandAttribute).Assembly;
            _assemblyCount = assemblies.Length;
            _commands = assemblies
                .Where(a => a == own || a.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(CommandAttribute)))
                .ToList();
            return _commands;
        }
    }
}

namespace QFSW.QC.Internal
{
    internal class Marker { }
}
