using System.Collections.Generic;

/// <summary>Display names of the device's root folders and the paths they stand for.</summary>
internal sealed class AliasMap
{
    private readonly Dictionary<string, string> _aliases = new();

    public void Clear() => _aliases.Clear();

    public void AddAlias(string alias, string path) => _aliases[alias] = path;

    /// <summary>The path with a leading alias replaced by what it stands for.</summary>
    public string Resolve(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        foreach (var alias in _aliases)
        {
            if (path == alias.Key || path.StartsWith(alias.Key + "/") || path.StartsWith(alias.Key + "\\"))
            {
                return alias.Value + path.Substring(alias.Key.Length);
            }
        }

        return path;
    }
}
