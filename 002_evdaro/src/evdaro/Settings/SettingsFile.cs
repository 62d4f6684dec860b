using System.Text.Json;

namespace evdaro.Settings;

/// <summary>
/// A settings object and the JSON file it is kept in.
/// </summary>
public class SettingsFile<T> where T : class
{
    private readonly JsonSerializerOptions _options;
    private readonly Func<T> _create;

    public SettingsFile(string filename, JsonSerializerOptions options, Func<T> create)
    {
        Filename = filename;
        _options = options;
        _create = create;
        Load();
    }

    public string Filename { get; set; }

    public T Value { get; set; }

    /// <summary>
    /// Reads <see cref="Filename"/>; a missing file gives a new object with its defaults.
    /// </summary>
    public void Load()
    {
        Value = File.Exists(Filename) ? JsonSerializer.Deserialize<T>(File.ReadAllText(Filename), _options) ?? _create() : _create();
    }

    /// <summary>
    /// Starts over with a new object with its defaults.
    /// </summary>
    public void Reset()
    {
        Value = _create();
    }

    /// <summary>
    /// Writes the object to <see cref="Filename"/>, creating its folder when needed.
    /// </summary>
    public void Serialize()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Filename))!);
        File.WriteAllText(Filename, JsonSerializer.Serialize(Value, _options));
    }
}
