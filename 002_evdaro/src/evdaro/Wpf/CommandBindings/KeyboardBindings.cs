using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using evdaro.Logging;

namespace evdaro.Wpf.CommandBindings;

/// <summary>
/// The application's key bindings: the defaults of the derived class, or the user's from a JSON
/// file. Key presses in the started window (and those handed on through OnLocalKeyDown/Up) run
/// the matching bindings through OnProcessBinding.
/// </summary>
public abstract class KeyboardBindings
{
    private sealed record Entry(string Command, ModifierKeys Modifiers, Key Key, bool IsDown);

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    public List<KeyboardBinding> Bindings { get; set; } = new();

    public string? Filename { get; private set; }

    public abstract List<KeyboardBinding> GetDefaultBindings();

    public abstract void OnProcessBinding(KeyboardBinding binding);

    /// <summary>Loads the bindings from <paramref name="file"/> and handles the keys pressed in <paramref name="window"/>.</summary>
    public void Start(string file, Window window)
    {
        Filename = file;
        Load();
        window.PreviewKeyDown += (_, e) => OnLocalKeyDown(e);
        window.PreviewKeyUp += (_, e) => OnLocalKeyUp(e);
    }

    public void OnLocalKeyDown(KeyEventArgs e) => Process(e, true);

    public void OnLocalKeyUp(KeyEventArgs e) => Process(e, false);

    /// <summary>Runs the bindings of the key; a handled key goes no further. Typing into a text box keeps its keys, except function keys and Ctrl or Alt combinations.</summary>
    private void Process(KeyEventArgs e, bool isDown)
    {
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        var modifiers = e.KeyboardDevice.Modifiers;
        if (e.OriginalSource is TextBoxBase or PasswordBox && (modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) == 0 && key is < Key.F1 or > Key.F24)
            return;
        foreach (var binding in Bindings.Where(b => b.Key == key && b.Modifiers == modifiers && b.IsDown == isDown).ToList())
        {
            OnProcessBinding(binding);
            e.Handled = true;
        }
    }

    /// <summary>
    /// The defaults, with the keys the file gives for their commands (commands the program no
    /// longer knows are dropped). A missing or unreadable file leaves the defaults.
    /// </summary>
    public void Load()
    {
        var defaults = GetDefaultBindings();
        Bindings = defaults;
        if (Filename == null || !File.Exists(Filename))
            return;
        try
        {
            var entries = JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(Filename), JsonOptions) ?? new();
            Bindings = entries
                .Select(e => (Entry: e, Default: defaults.FirstOrDefault(d => d.Command == e.Command)))
                .Where(x => x.Default != null)
                .Select(x => new KeyboardBinding(this, x.Entry.Command, x.Default!.Description, x.Entry.Modifiers, x.Entry.Key) { IsDown = x.Entry.IsDown })
                .Concat(defaults.Where(d => entries.All(e => e.Command != d.Command)))
                .ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            Logging.Logging.Default?.Log(LogTypes.Warning, $"Keyboard bindings could not be read from {Filename}: {ex.Message}");
        }
    }

    public void Save()
    {
        if (Filename == null)
            return;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Filename))!);
        File.WriteAllText(Filename, JsonSerializer.Serialize(Bindings.Select(b => new Entry(b.Command, b.Modifiers, b.Key, b.IsDown)), JsonOptions));
    }
}
