// Working replacement for the save asset (ES3): keeps each key's value in a JSON file, through
// Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

public static class ES3
{
    /// <summary>
    /// Writes value under key, keeping the file's other keys; makes the file and its folder when
    /// missing.
    /// </summary>
    public static void Save<T>(string key, T value, string filePath)
    {
        JObject root = File.Exists(filePath) ? JObject.Parse(File.ReadAllText(filePath)) : new JObject();
        root[key] = JToken.FromObject(value);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
        File.WriteAllText(filePath, root.ToString());
    }

    /// <summary>
    /// Throws when the file or the key is missing.
    /// </summary>
    public static T Load<T>(string key, string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("File \"" + filePath + "\" could not be found.");
        }
        JToken value = JObject.Parse(File.ReadAllText(filePath))[key];
        if (value == null)
        {
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + filePath + "\".");
        }
        return value.ToObject<T>();
    }
}
