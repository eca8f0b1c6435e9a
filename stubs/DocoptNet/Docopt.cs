// Stand-in for the DocoptNet package (not served by the registry): Docopt.Apply and ValueObject.Value,
// the members 002_Shell's ArgumentParser and 005_App's DiscoveryCommandParser call. It does docopt's
// matching for their usage texts: a "Usage:" section of patterns (one per line, the program name
// first) made of commands, <positional> or UPPERCASE arguments, -s / --long flags, [optional] and
// (required) groups, "|" alternatives and the [options] shortcut for the "Options:" section.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DocoptNet
{
    public class DocoptBaseException : Exception
    {
        public DocoptBaseException(string message) : base(message) { }
    }

    /// <summary>The usage text itself is malformed.</summary>
    public class DocoptLanguageError : DocoptBaseException
    {
        public DocoptLanguageError(string message) : base(message) { }
    }

    /// <summary>The arguments do not match the usage.</summary>
    public class DocoptInputErrorException : DocoptBaseException
    {
        public DocoptInputErrorException(string message) : base(message) { }
    }

    /// <summary>--help or --version was given: the message is the text to show.</summary>
    public class DocoptExitException : DocoptBaseException
    {
        public DocoptExitException(string message) : base(message) { }
    }

    public class ValueObject
    {
        public ValueObject(object? value) => Value = value;

        public object? Value { get; }

        public override string ToString() => Value?.ToString() ?? string.Empty;
    }

    public class Docopt
    {
        private abstract class Node { }
        private sealed class Leaf : Node { public string Name = ""; public char Kind; } // 'a'rgument, 'c'ommand, 'o'ption
        private sealed class Group : Node { public bool Optional; public List<List<Node>> Alternatives = new(); }
        private sealed class OptionsShortcut : Node { }

        private sealed record State(int Position, IReadOnlyCollection<string> Options, IReadOnlyDictionary<string, object?> Values);

        private readonly Dictionary<string, string> _synonyms = new();
        private readonly List<string> _described = new();

        public IDictionary<string, ValueObject> Apply(string doc, ICollection<string> argv, bool help = true, object? version = null, bool optionsFirst = false, bool exit = false)
        {
            string usage = Section("usage:", doc) ?? throw new DocoptLanguageError("\"usage:\" (case-insensitive) not found.");
            ReadOptions(Section("options:", doc) ?? string.Empty);
            string[] lines = usage.Substring(usage.IndexOf(':') + 1).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            if (lines.Length == 0)
                throw new DocoptLanguageError("\"usage:\" section has no pattern.");
            var pattern = new Group();
            foreach (string line in lines)
            {
                List<string> tokens = Tokenize(line).Skip(1).ToList();
                int index = 0;
                pattern.Alternatives.AddRange(ParseAlternatives(tokens, ref index));
            }

            var positional = new List<string>();
            var given = new List<string>();
            foreach (string arg in argv)
            {
                if (arg.StartsWith("-", StringComparison.Ordinal) && arg != "-")
                {
                    IEnumerable<string> names = arg.StartsWith("--", StringComparison.Ordinal) ? new[] { arg } : arg.Skip(1).Select(c => "-" + c);
                    foreach (string name in names)
                        given.Add(_synonyms.TryGetValue(name, out string? canonical) ? canonical : name);
                }
                else
                {
                    positional.Add(arg);
                }
            }

            if (help && given.Contains("--help"))
                throw new DocoptExitException(doc.Trim());
            if (version is not null && given.Contains("--version"))
                throw new DocoptExitException(version.ToString() ?? string.Empty);

            var defaults = new Dictionary<string, object?>();
            Collect(pattern, defaults);
            var start = new State(0, given, defaults);
            State? match = Match(new List<Node> { pattern }, 0, start)
                .FirstOrDefault(s => s.Position == positional.Count && s.Options.Count == 0);
            if (match is null)
                throw new DocoptInputErrorException(usage.Trim());
            return match.Values.ToDictionary(p => p.Key, p => new ValueObject(p.Value));

            IEnumerable<State> Match(List<Node> sequence, int at, State state)
            {
                if (at == sequence.Count)
                {
                    yield return state;
                    yield break;
                }

                foreach (State next in MatchNode(sequence[at], state))
                    foreach (State end in Match(sequence, at + 1, next))
                        yield return end;
            }

            IEnumerable<State> MatchNode(Node node, State state)
            {
                switch (node)
                {
                    case Leaf { Kind: 'o' } option:
                        if (state.Options.Contains(option.Name))
                            yield return With(state, state.Position, option.Name, true, option.Name);
                        break;
                    case Leaf leaf when state.Position < positional.Count:
                        string token = positional[state.Position];
                        if (leaf.Kind == 'a')
                            yield return With(state, state.Position + 1, leaf.Name, token, null);
                        else if (leaf.Name == token)
                            yield return With(state, state.Position + 1, leaf.Name, true, null);
                        break;
                    case OptionsShortcut:
                        State current = state;
                        foreach (string name in _described.Where(n => current.Options.Contains(n)))
                            current = With(current, current.Position, name, true, name);
                        yield return current;
                        break;
                    case Group group:
                        bool any = false;
                        foreach (List<Node> alternative in group.Alternatives)
                            foreach (State end in Match(alternative, 0, state))
                            {
                                any = true;
                                yield return end;
                            }
                        if (group.Optional && !any)
                            yield return state;
                        break;
                }
            }
        }

        private static State With(State state, int position, string key, object value, string? usedOption)
        {
            var values = new Dictionary<string, object?>(state.Values) { [key] = value };
            var options = state.Options.ToList();
            if (usedOption is not null)
                options.Remove(usedOption);
            return new State(position, options, values);
        }

        private void Collect(Node node, Dictionary<string, object?> values)
        {
            switch (node)
            {
                case Leaf leaf:
                    values[leaf.Name] = leaf.Kind == 'a' ? null : false;
                    break;
                case OptionsShortcut:
                    foreach (string name in _described)
                        values[name] = false;
                    break;
                case Group group:
                    foreach (Node child in group.Alternatives.SelectMany(a => a))
                        Collect(child, values);
                    break;
            }
        }

        private List<List<Node>> ParseAlternatives(List<string> tokens, ref int index)
        {
            var alternatives = new List<List<Node>> { new() };
            while (index < tokens.Count)
            {
                string token = tokens[index++];
                switch (token)
                {
                    case "|":
                        alternatives.Add(new List<Node>());
                        continue;
                    case "]":
                    case ")":
                        return alternatives;
                    case "[":
                    case "(":
                        var group = new Group { Optional = token == "[" };
                        group.Alternatives = ParseAlternatives(tokens, ref index);
                        if (group.Optional && group.Alternatives.Count == 1 && group.Alternatives[0].Count == 1 && group.Alternatives[0][0] is Leaf { Name: "options" })
                            alternatives[^1].Add(new OptionsShortcut());
                        else
                            alternatives[^1].Add(group);
                        continue;
                }

                if (token.StartsWith("-", StringComparison.Ordinal))
                    alternatives[^1].Add(new Leaf { Name = _synonyms.TryGetValue(token, out string? canonical) ? canonical : token, Kind = 'o' });
                else if ((token.StartsWith("<", StringComparison.Ordinal) && token.EndsWith(">", StringComparison.Ordinal)) || (token.Any(char.IsLetter) && token == token.ToUpperInvariant()))
                    alternatives[^1].Add(new Leaf { Name = token, Kind = 'a' });
                else
                    alternatives[^1].Add(new Leaf { Name = token, Kind = 'c' });
            }

            return alternatives;
        }

        private static IEnumerable<string> Tokenize(string line) =>
            Regex.Matches(line, @"<[^>]*>|[\[\]()|]|[^\s\[\]()|<]+").Select(m => m.Value);

        private void ReadOptions(string section)
        {
            foreach (string raw in section.Split('\n').Skip(1))
            {
                string line = raw.Trim();
                if (!line.StartsWith("-", StringComparison.Ordinal))
                    continue;
                string[] names = Regex.Split(line, @"\s{2,}")[0].Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                string canonical = names.FirstOrDefault(n => n.StartsWith("--", StringComparison.Ordinal)) ?? names[0];
                foreach (string name in names)
                    _synonyms[name] = canonical;
                _described.Add(canonical);
            }
        }

        private static string? Section(string name, string doc)
        {
            Match match = Regex.Match(doc, "^([^\\n]*" + name + "[^\\n]*\\n?(?:[ \\t].*?(?:\\n|$))*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return match.Success ? match.Groups[1].Value.Replace("\r", string.Empty) : null;
        }
    }
}
