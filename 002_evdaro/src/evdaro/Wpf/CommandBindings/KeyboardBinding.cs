using System.Windows.Input;

namespace evdaro.Wpf.CommandBindings;

/// <summary>A key (with modifiers) that runs a command on key down (IsDown, the default) or on key up.</summary>
public class KeyboardBinding
{
    public KeyboardBinding(KeyboardBindings owner, string command, string description, Key key)
        : this(owner, command, description, ModifierKeys.None, key)
    {
    }

    public KeyboardBinding(KeyboardBindings owner, string command, string description, ModifierKeys modifiers, Key key)
    {
        Owner = owner;
        Command = command;
        Description = description;
        Modifiers = modifiers;
        Key = key;
    }

    public KeyboardBindings Owner { get; }

    public string Command { get; }

    public string Description { get; }

    public ModifierKeys Modifiers { get; set; }

    public Key Key { get; set; }

    public bool IsDown { get; init; } = true;

    /// <summary>The command as a value of the owner's command enum.</summary>
    public T GetCommand<T>() where T : struct, Enum => Enum.Parse<T>(Command);

    /// <summary>For example "Ctrl+Shift+F".</summary>
    public static string GetText(ModifierKeys modifiers, Key key) =>
        string.Join("+", new[] { (ModifierKeys.Control, "Ctrl"), (ModifierKeys.Alt, "Alt"), (ModifierKeys.Shift, "Shift"), (ModifierKeys.Windows, "Win") }
            .Where(m => modifiers.HasFlag(m.Item1)).Select(m => m.Item2).Append(key.ToString()));

    public override string ToString() => GetText(Modifiers, Key);
}
