// Stand-in for the maker's SDK helpers: the debug base class and a key-value store kept in a JSON file.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

public class DebugExProperty
{
    protected DebugExProperty(IDtpLog log)
    {
    }
}

/// <summary>
/// Each change is written to the file at once, so a new instance on the same file reads it back.
/// </summary>
public class PersistentStore
{
    private readonly string _path;
    private readonly Dictionary<string, JToken> _values;

    public PersistentStore(string path)
    {
        _path = path;
        _values = File.Exists(path)
            ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(path)) ?? new()
            : new();
    }

    public bool ContainsKey(string key) => _values.ContainsKey(key);

    public T GetValue<T>(string key) => _values[key].ToObject<T>()!;

    public void Remove(string key)
    {
        _values.Remove(key);
        Save();
    }

    /// <summary>
    /// Returns false, and keeps the stored value, when the key is already set.
    /// </summary>
    public bool SetValue<T>(string key, T value)
    {
        if (!_values.TryAdd(key, JToken.FromObject(value!)))
        {
            return false;
        }
        Save();
        return true;
    }

    private void Save() => File.WriteAllText(_path, JsonConvert.SerializeObject(_values));
}
