/*
 * StringTable parses one text asset into a key-to-text dictionary on its first lookup. If the
 * current language lacks the file, it falls back to the default-language folder. StringTables owns
 * one table per name, built by its static initializers, and LoadTables forces every table to
 * reload. Lookups with arguments are formatted with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// A table of localized strings read from the text asset "strings/<language>/<name>" (lines "KEY=text", "\n" for a line break).
// A key the table lacks gives the key itself back, so a missing string shows its key on screen.
public class StringTable
{
    private readonly string m_name;
    private Dictionary<string, string> m_values = new Dictionary<string, string>();
    /// <summary>
    /// Set even when no asset was found, so a missing file is searched for once; after that, every
    /// lookup returns its key.
    /// </summary>
    private bool m_loaded;

    public StringTable(string name)
    {
        m_name = name;
    }

    public string Name { get { return m_name; } }

    public void Load(bool reload)
    {
        if (m_loaded && !reload)
        {
            return;
        }
        // A fresh dictionary on each load, so keys removed from the file disappear on reload.
        m_values = new Dictionary<string, string>();
        TextAsset asset = Resources.Load("strings/" + StringTables.LanguageCode + "/" + m_name) as TextAsset;
        if (asset == null && StringTables.LanguageCode != StringTables.c_DEFAULT_LANGUAGE)
        {
            asset = Resources.Load("strings/" + StringTables.c_DEFAULT_LANGUAGE + "/" + m_name) as TextAsset;
        }
        if (asset != null)
        {
            foreach (string rawLine in asset.text.Split('\n'))
            {
                // Strips the carriage return left by Windows line endings.
                string line = rawLine.TrimEnd('\r');
                int split = line.IndexOf('=');
                // Skips blank lines, lines starting with '#', lines without '=' and lines starting
                // with '=' (empty key). Only the first '=' splits, so "A=b=c" maps A to "b=c", and
                // a repeated key keeps its last value.
                if (line.Length == 0 || line[0] == '#' || split <= 0)
                {
                    continue;
                }
                // The two characters backslash and n in the file become a real newline.
                m_values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim().Replace("\\n", "\n");
            }
        }
        m_loaded = true;
    }

    public bool HasValue(string key)
    {
        Load(false);
        return key != null && m_values.ContainsKey(key);
    }

    public string GetValue(string key, params object[] args)
    {
        Load(false);
        string value;
        if (key == null || !m_values.TryGetValue(key, out value))
        {
            // A missing key returns the key itself, and a null key returns null.
            return key;
        }
        if (args == null || args.Length == 0)
        {
            return value;
        }
        try
        {
            // Arguments follow string.Format rules, for example "{0} gold" with 5 gives "5 gold".
            // A format error, such as "{1}" with only one argument, returns the raw text instead
            // of throwing.
            return string.Format(StringTables.NumberFormat, value, args);
        }
        catch (FormatException)
        {
            return value;
        }
    }

    public string this[string key] { get { return GetValue(key); } }

    /// <summary>
    /// Lets callers write Ui["KEY", arg] for a formatted lookup.
    /// </summary>
    public string this[string key, params object[] args] { get { return GetValue(key, args); } }
}

// The game's string tables by name; LoadTables reads them all for the current language.
public static class StringTables
{
    public const string c_DEFAULT_LANGUAGE = "en";

    private static string s_languageCode = c_DEFAULT_LANGUAGE;
    /// <summary>
    /// The table fields below call Add from their initializers, which run in textual order. This
    /// dictionary must therefore stay declared above them, or Add would find it null.
    /// </summary>
    private static readonly Dictionary<string, StringTable> s_tables = new Dictionary<string, StringTable>();

    public static readonly StringTable Ui = Add("ui");
    public static readonly StringTable Store = Add("store");
    public static readonly StringTable Guild = Add("guild");
    public static readonly StringTable Tournament = Add("tournament");
    public static readonly StringTable Tutorial = Add("tutorial");
    public static readonly StringTable Challenges = Add("challenges");
    public static readonly StringTable Player = Add("player");
    public static readonly StringTable Raids = Add("raids");
    public static readonly StringTable Building = Add("building");
    public static readonly StringTable Subtitle = Add("subtitle");
    public static readonly StringTable Support = Add("support");
    public static readonly StringTable CenterScreenMessage = Add("centerscreenmessage");

    public static bool IsInitialized { get; private set; }

    public static string LanguageCode { get { return s_languageCode; } }

    /// <summary>
    /// Invariant culture, so decimal and group separators in formatted numbers do not follow the
    /// device's culture.
    /// </summary>
    public static IFormatProvider NumberFormat { get { return CultureInfo.InvariantCulture; } }

    private static StringTable Add(string name)
    {
        StringTable table = new StringTable(name);
        s_tables[name] = table;
        return table;
    }

    public static void LoadTables()
    {
        foreach (StringTable table in s_tables.Values)
        {
            table.Load(true);
        }
        IsInitialized = true;
    }

    public static StringTable GetTableByName(string name)
    {
        StringTable table;
        // The name is lower-cased to match the names given to Add, so "UI" finds the Ui table.
        if (name != null && s_tables.TryGetValue(name.ToLower(), out table))
        {
            return table;
        }
        return null;
    }
}
