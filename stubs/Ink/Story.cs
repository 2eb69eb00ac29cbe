// Stand-in for the ink runtime (Ink.Runtime): a Story run straight from a small subset of ink source text (knots, lines, tags, choices, diverts, external calls).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Ink.Runtime
{
    public interface INamedContent
    {
        string name { get; }
    }

    // A knot, or the story's root holding the top-level lines and every knot by name.
    public class Container : INamedContent
    {
        public string name { get; internal set; }
        public Dictionary<string, INamedContent> namedContent { get; } = new Dictionary<string, INamedContent>();
        internal readonly List<Line> lines = new List<Line>();
    }

    public class Path
    {
        public Path(string componentsString) => this.componentsString = componentsString;
        public string componentsString { get; }
    }

    public struct SearchResult
    {
        public bool approximate;
    }

    public class Choice
    {
        public string text { get; internal set; }
        public int index { get; internal set; }
        internal string target, id;
        internal int next;
    }

    // kind: 't' text, '#' tags only, '*' choice, '>' divert, '~' call.
    internal class Line
    {
        public char kind;
        public string text, target;
        public bool sticky;
        public List<string> tags = new List<string>(), conditions = new List<string>();
    }

    public class Story
    {
        readonly Container _root = new Container { name = "" };
        readonly Dictionary<string, Func<object[], object>> _externals = new Dictionary<string, Func<object[], object>>();
        internal string knot = "";
        internal int pos;
        internal bool ended;
        internal Dictionary<string, int> visits = new Dictionary<string, int>();
        internal HashSet<string> chosen = new HashSet<string>();
        internal List<string> pendingTags = new List<string>();

        /// <summary>
        /// Parses ink source text directly, whereas the ink runtime's Story constructor takes the
        /// compiled JSON made by the ink compiler. Only the forms ParseLine handles are understood,
        /// and a line starting with = always opens a top-level container, even ink's single-=
        /// stitch.
        /// </summary>
        public Story(string inkSource)
        {
            state = new StoryState(this);
            var current = _root;
            foreach (var raw in inkSource.Replace("\r", "").Split('\n'))
            {
                var s = raw.Trim();
                if (s.Length == 0 || s.StartsWith("//") || s.StartsWith("EXTERNAL ") || s.StartsWith("INCLUDE ")) continue;
                if (s.StartsWith("="))
                {
                    current = new Container { name = s.Trim('=', ' ') };
                    _root.namedContent[current.name] = current;
                    continue;
                }
                current.lines.Add(ParseLine(s));
            }
        }

        static Line ParseLine(string s)
        {
            var line = new Line();
            int hash = s.IndexOf('#');
            if (hash >= 0)
            {
                line.tags.AddRange(s.Substring(hash + 1).Split('#').Select(t => t.Trim()).Where(t => t.Length > 0));
                s = s.Substring(0, hash).Trim();
            }
            if (s.Length == 0) line.kind = '#';
            else if (s[0] == '~') { line.kind = '~'; line.text = s.Substring(1).Trim(); }
            else if (s.StartsWith("->")) { line.kind = '>'; line.target = s.Substring(2).Trim(); }
            else if (s[0] == '*' || s[0] == '+')
            {
                line.kind = '*';
                line.sticky = s[0] == '+';
                s = s.TrimStart('*', '+', ' ');
                while (s.StartsWith("{"))
                {
                    int close = s.IndexOf('}');
                    line.conditions.Add(s.Substring(1, close - 1).Trim());
                    s = s.Substring(close + 1).TrimStart();
                }
                SplitDivert(line, s);
                line.text = line.text.Trim('[', ']', ' ');
            }
            else { line.kind = 't'; SplitDivert(line, s); }
            return line;
        }

        static void SplitDivert(Line line, string s)
        {
            int arrow = s.IndexOf("->", StringComparison.Ordinal);
            line.text = (arrow < 0 ? s : s.Substring(0, arrow)).Trim();
            if (arrow >= 0) line.target = s.Substring(arrow + 2).Trim();
        }

        public StoryState state { get; }
        public Container mainContentContainer => _root;
        public bool canContinue => !ended && currentChoices.Count == 0;
        public string currentText { get; internal set; } = "";
        public List<string> currentTags { get; internal set; } = new List<string>();
        public List<Choice> currentChoices { get; internal set; } = new List<Choice>();

        internal Container Knot => knot == "" ? _root : (Container)_root.namedContent[knot];

        public string Continue()
        {
            if (!canContinue) throw new InvalidOperationException("Can't continue - should check canContinue before calling Continue");
            currentText = "";
            currentTags = new List<string>();
            var line = Run(true);
            currentTags.AddRange(pendingTags);
            pendingTags.Clear();
            if (line == null) return currentText;
            currentText = line.text + "\n";
            currentTags.AddRange(line.tags);
            if (line.target != null) Divert(line.target);
            Run(false);
            return currentText;
        }

        // Steps over tags, calls and diverts; stops at a text line (taken when take is set), at choices, or at the end.
        // Looking ahead (take unset) it also stops at a call: externals are not lookahead-safe, so it runs on the next Continue, as in ink.
        Line Run(bool take)
        {
            while (!ended)
            {
                var lines = Knot.lines;
                if (pos >= lines.Count) { ended = true; break; }
                var line = lines[pos];
                if (line.kind == 't' || (line.kind == '~' && !take))
                {
                    if (!take) return null;
                    pos++;
                    return line;
                }
                if (line.kind == '*')
                {
                    if (MakeChoices()) return null;
                    continue;
                }
                pos++;
                if (line.kind == '#') pendingTags.AddRange(line.tags);
                else if (line.kind == '~') Call(line.text);
                else Divert(line.target);
            }
            return null;
        }

        bool MakeChoices()
        {
            var lines = Knot.lines;
            var choices = new List<Choice>();
            for (; pos < lines.Count && lines[pos].kind == '*'; pos++)
            {
                var line = lines[pos];
                var id = knot + "." + pos;
                if (!line.sticky && chosen.Contains(id)) continue;
                if (!line.conditions.All(Holds)) continue;
                choices.Add(new Choice { text = line.text, index = choices.Count, target = line.target, id = line.sticky ? null : id });
            }
            choices.ForEach(c => c.next = pos);
            currentChoices = choices;
            return choices.Count > 0;
        }

        /// <summary>
        /// A condition here can only be a call to a bound external function, optionally negated
        /// with not or !, whereas ink evaluates any expression there, such as a visit count.
        /// </summary>
        bool Holds(string condition)
        {
            var expression = condition.StartsWith("not ") ? condition.Substring(4) : condition.TrimStart('!');
            bool not = expression != condition;
            var value = Call(expression);
            bool truth = value is bool b ? b : value is int i ? i != 0 : value is float f ? f != 0 : value is string str ? str.Length > 0 : value != null;
            return truth != not;
        }

        object Call(string expression)
        {
            int open = expression.IndexOf('(');
            var name = (open < 0 ? expression : expression.Substring(0, open)).Trim();
            var args = new List<object>();
            if (open >= 0)
            {
                var inner = expression.Substring(open + 1, expression.LastIndexOf(')') - open - 1);
                var current = ""; bool quoted = false, wasQuoted = false;
                foreach (var c in inner + ",")
                {
                    if (c == '"') { quoted = !quoted; wasQuoted = true; }
                    else if (c == ',' && !quoted)
                    {
                        if (wasQuoted || current.Trim().Length > 0) args.Add(wasQuoted ? current : Literal(current.Trim()));
                        current = ""; wasQuoted = false;
                    }
                    else if (quoted || !char.IsWhiteSpace(c)) current += c;
                }
            }
            if (!_externals.TryGetValue(name, out var f)) throw new InvalidOperationException("Missing function binding for external '" + name + "'");
            return f(args.ToArray());
        }

        static object Literal(string s) =>
            s == "true" ? true : s == "false" ? false :
            int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i :
            float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : (object)s;

        void Divert(string target)
        {
            if (target == "END" || target == "DONE") { ended = true; return; }
            if (!_root.namedContent.ContainsKey(target)) throw new InvalidOperationException("ink: no knot named '" + target + "'");
            knot = target;
            pos = 0;
            visits[target] = visits.TryGetValue(target, out var n) ? n + 1 : 1;
        }

        public void ChooseChoiceIndex(int choiceIdx)
        {
            if (choiceIdx < 0 || choiceIdx >= currentChoices.Count) throw new ArgumentOutOfRangeException(nameof(choiceIdx), "choice out of range");
            var choice = currentChoices[choiceIdx];
            if (choice.id != null) chosen.Add(choice.id);
            currentChoices = new List<Choice>();
            pos = choice.next;
            if (choice.target != null) Divert(choice.target);
        }

        /// <summary>
        /// Only the text before the first dot is used, so a path to a stitch starts at the top of
        /// its knot, where ink would go to that stitch.
        /// </summary>
        public void ChoosePathString(string path)
        {
            var target = path.Split('.')[0];
            if (!_root.namedContent.ContainsKey(target)) throw new InvalidOperationException("ink: no knot named '" + path + "'");
            ended = false;
            currentChoices = new List<Choice>();
            pendingTags.Clear();
            Divert(target);
        }

        /// <summary>
        /// A path is found only when the whole string is a knot name, whereas ink resolves nested
        /// paths through the content.
        /// </summary>
        public SearchResult ContentAtPath(Path path) => new SearchResult { approximate = !_root.namedContent.ContainsKey(path.componentsString) };

        public void ResetState()
        {
            knot = "";
            pos = 0;
            ended = false;
            visits = new Dictionary<string, int>();
            chosen = new HashSet<string>();
            pendingTags = new List<string>();
            currentText = "";
            currentTags = new List<string>();
            currentChoices = new List<Choice>();
        }

        /// <summary>
        /// lookaheadSafe is ignored: a call line is held back during lookahead whatever the flag
        /// says, where ink would run a lookahead-safe function then. Binding a name again replaces
        /// the old function, whereas ink asserts that it was not already bound.
        /// </summary>
        public void BindExternalFunction(string funcName, Action act, bool lookaheadSafe = false) => _externals[funcName] = a => { act(); return null; };
        public void BindExternalFunction<T1, T2>(string funcName, Func<T1, T2, object> func, bool lookaheadSafe = false) =>
            _externals[funcName] = a => func(Arg<T1>(a, 0), Arg<T2>(a, 1));
        public void BindExternalFunction<T1, T2, T3>(string funcName, Func<T1, T2, T3, object> func, bool lookaheadSafe = false) =>
            _externals[funcName] = a => func(Arg<T1>(a, 0), Arg<T2>(a, 1), Arg<T3>(a, 2));
        /// <summary>
        /// Unbinding a name that was never bound does nothing here, whereas ink asserts that the
        /// function was bound.
        /// </summary>
        public void UnbindExternalFunction(string funcName) => _externals.Remove(funcName);

        static T Arg<T>(object[] args, int i)
        {
            if (i >= args.Length) throw new ArgumentException("ink: external function expects more arguments");
            return args[i] is T t ? t : (T)Convert.ChangeType(args[i], typeof(T), CultureInfo.InvariantCulture);
        }
    }

    // The story's position (knot, line), visit counts, once-only choices taken and what is on show, as JSON.
    public class StoryState
    {
        readonly Story _story;
        internal StoryState(Story story) => _story = story;

        public string currentPathString => _story.ended ? null : _story.knot == "" ? _story.pos.ToString() : _story.knot + "." + _story.pos;

        /// <summary>
        /// The JSON layout is this stub's own, not ink's save format, so state saved by the real
        /// runtime cannot be loaded here, or the reverse.
        /// </summary>
        public string ToJson()
        {
            var s = _story;
            return new JObject
            {
                ["knot"] = s.knot, ["pos"] = s.pos, ["ended"] = s.ended,
                ["visits"] = JObject.FromObject(s.visits), ["chosen"] = new JArray(s.chosen),
                ["pendingTags"] = new JArray(s.pendingTags), ["text"] = s.currentText, ["tags"] = new JArray(s.currentTags),
                ["choices"] = new JArray(s.currentChoices.Select(c => new JObject { ["text"] = c.text, ["target"] = c.target, ["id"] = c.id, ["next"] = c.next })),
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public void LoadJson(string json)
        {
            var j = JObject.Parse(json);
            var s = _story;
            var knot = (string)j["knot"];
            if (knot != "" && !s.mainContentContainer.namedContent.ContainsKey(knot)) throw new InvalidOperationException("ink: saved knot '" + knot + "' is not in the story");
            s.knot = knot;
            s.pos = (int)j["pos"];
            s.ended = (bool)j["ended"];
            s.visits = j["visits"].ToObject<Dictionary<string, int>>();
            s.chosen = new HashSet<string>(j["chosen"].Values<string>());
            s.pendingTags = j["pendingTags"].Values<string>().ToList();
            s.currentText = (string)j["text"];
            s.currentTags = j["tags"].Values<string>().ToList();
            s.currentChoices = j["choices"].Select((c, i) => new Choice
                { text = (string)c["text"], index = i, target = (string)c["target"], id = (string)c["id"], next = (int)c["next"] }).ToList();
        }
    }
}
