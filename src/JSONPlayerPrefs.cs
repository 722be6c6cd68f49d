using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// String preferences kept in a JSON file under Application.persistentDataPath, read on first use.
/// </summary>
public static class JSONPlayerPrefs
{
    public static bool alreadyLoaded;

    private static Dictionary<string, string> values = new Dictionary<string, string>();

    // JsonUtility can't write a dictionary, so the file holds a list of pairs.
    [Serializable]
    private class PrefsData
    {
        public List<PrefEntry> entries = new List<PrefEntry>();
    }

    [Serializable]
    private class PrefEntry
    {
        public string key;
        public string value;
    }

    private static string DefaultPath
    {
        get { return Application.persistentDataPath + "/prefs.json"; }
    }

    private static void Load()
    {
        values = new Dictionary<string, string>();

        if (File.Exists(DefaultPath))
        {
            PrefsData data = JsonUtility.FromJson<PrefsData>(File.ReadAllText(DefaultPath));

            if (data != null && data.entries != null)
            {
                foreach (PrefEntry entry in data.entries)
                    values[entry.key] = entry.value;
            }
        }

        alreadyLoaded = true;
    }

    public static string GetString(string key, string defaultValue)
    {
        if (!alreadyLoaded)
            Load();

        string value;
        return values.TryGetValue(key, out value) ? value : defaultValue;
    }

    public static void SetString(string key, string value)
    {
        if (!alreadyLoaded)
            Load();

        values[key] = value;
    }

    /// <summary>
    /// Writes every value to path, or to the default file when path is null.
    /// </summary>
    public static void Save(string path = null)
    {
        if (!alreadyLoaded)
            Load();

        if (string.IsNullOrEmpty(path))
            path = DefaultPath;

        PrefsData data = new PrefsData();

        foreach (KeyValuePair<string, string> pair in values)
            data.entries.Add(new PrefEntry { key = pair.Key, value = pair.Value });

        File.WriteAllText(path, JsonUtility.ToJson(data));
    }
}
