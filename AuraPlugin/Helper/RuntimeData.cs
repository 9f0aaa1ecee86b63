/*
 * Reads settings from runtime.json, resolved against the current working directory, and exposes
 * them as a flat map of dotted keys to strings. Each call to GetAllConfig or GetKey reads and
 * parses the file again, with no caching, so edits show up on the next call. A missing file gives
 * an empty map or a null key rather than an error.
 */
using AuraPlugin.Types.Interfaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;

namespace AuraPlugin.Helper;

public class RuntimeData : IRuntimeData
{
    string runtimeFile = "runtime.json";

    public bool HasFile()
    {
        return File.Exists(runtimeFile);
    }

    private JObject? GetRuntimeData()
    {
        if (HasFile())
        {
            var runtimeJson = File.ReadAllText(runtimeFile);
            return JObject.Parse(runtimeJson);
        }
        return null;
    }

    /// <summary>
    /// Recurses into nested objects and joins their names with dots. For example,
    /// {"a":{"b":1},"c":[2]} gives a.b = "1", and c gets the array's JSON text, because arrays and
    /// scalars are stored through ToString instead of being descended.
    /// </summary>
    private Dictionary<string, string> Flatten(JObject obj, string prevKey = "")
    {
        var flattenedData = new Dictionary<string, string>();

        foreach (var data in obj.Properties())
        {
            var value = data.Value;
            if (value is JObject j)
            {
                foreach (var nestedObj in Flatten(j, string.IsNullOrEmpty(prevKey) ? data.Name : prevKey + "." + data.Name))
                {
                    flattenedData.Add(nestedObj.Key, nestedObj.Value);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(prevKey))
                {
                    flattenedData[data.Name] = value.ToString();
                }
                else
                {
                    flattenedData[prevKey + "." + data.Name] = value.ToString();
                }
            }
        }

        return flattenedData;
    }

    public Dictionary<string, string> GetAllConfig()
    {
        var obj = GetRuntimeData();
        if (obj is not null)
        {
            return Flatten(obj);
        }
        return [];
    }

    public string? GetKey(string key)
    {
        var flattenedData = GetAllConfig();
        if (flattenedData.ContainsKey(key))
        {
            return flattenedData[key];
        }
        else
        {
            return null;
        }
    }
}
