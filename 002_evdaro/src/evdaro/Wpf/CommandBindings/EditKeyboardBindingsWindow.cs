/*
 * Builds a modal dialog with one grid row per binding: its description, a read-only key box, and
 * whether it fires on key down or up. Edits go into Row copies. The bindings themselves change
 * only in the callback passed to DialogWindow.Create, which copies every row back and saves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evdaro.Wpf.Windows;

namespace evdaro.Wpf.CommandBindings;

/// <summary>
/// Lets the user give each binding another key: click into a key box and press the new key with
/// its modifiers. "Defaults" brings back the program's bindings; OK applies and saves them.
/// </summary>
public static class EditKeyboardBindingsWindow
{
    /// <summary>
    /// Holds the pending key for one binding, so typing into a box leaves the binding untouched
    /// until the callback runs.
    /// </summary>
    private sealed class Row
    {
        public KeyboardBinding Binding = null!;
        public ModifierKeys Modifiers;
        public Key Key;
    }

    public static void Show(KeyboardBindings bindings)
    {
        var rows = new List<Row>();
        var grid = new Grid { Margin = new Thickness(8) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Fill replaces the captured rows variable as well as the grid, so the callback copies
        // back whichever set was shown last: the user's edits or the defaults.
        void Fill(IEnumerable<KeyboardBinding> source)
        {
            rows = source.Select(b => new Row { Binding = b, Modifiers = b.Modifiers, Key = b.Key }).ToList();
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            foreach (var row in rows)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                var box = new TextBox { Text = KeyboardBinding.GetText(row.Modifiers, row.Key), IsReadOnly = true, Margin = new Thickness(8, 2, 8, 2) };
                box.PreviewKeyDown += (_, e) =>
                {
                    // Marking the key handled keeps it from being typed into the box or acted on
                    // further along the route.
                    e.Handled = true;
                    // With Alt held, WPF reports Key.System and puts the real key in SystemKey;
                    // Alt+F arrives as System with SystemKey F.
                    var key = e.Key == Key.System ? e.SystemKey : e.Key;
                    // A lone modifier press is ignored so the box waits for the main key; pressing
                    // Ctrl, then Shift, then F ends as Ctrl+Shift+F.
                    if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin)
                        return;
                    row.Key = key;
                    row.Modifiers = e.KeyboardDevice.Modifiers;
                    box.Text = KeyboardBinding.GetText(row.Modifiers, row.Key);
                };
                Add(new TextBlock { Text = row.Binding.Description, VerticalAlignment = VerticalAlignment.Center }, 0);
                Add(box, 1);
                Add(new TextBlock { Text = row.Binding.IsDown ? "key down" : "key up", VerticalAlignment = VerticalAlignment.Center }, 2);
            }
        }

        void Add(UIElement element, int column)
        {
            // Places the element in the last row definition, so it is called only after Fill has
            // added that row.
            Grid.SetRow(element, grid.RowDefinitions.Count - 1);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        Fill(bindings.Bindings);
        var defaults = new Button { Content = "Defaults", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(8, 0, 8, 0), MinWidth = 80 };
        // The rows now wrap the new default binding objects; nothing is written until the callback
        // runs.
        defaults.Click += (_, _) => Fill(bindings.GetDefaultBindings());
        var content = new DockPanel { Children = { defaults, new ScrollViewer { Content = grid, MaxHeight = 600 } } };
        DockPanel.SetDock(defaults, Dock.Bottom);

        var window = DialogWindow.Create("Keyboard bindings", content, null, true, () =>
        {
            rows.ForEach(r => (r.Binding.Modifiers, r.Binding.Key) = (r.Modifiers, r.Key));
            // After Defaults, this list holds the default objects rather than the earlier ones.
            bindings.Bindings = rows.Select(r => r.Binding).ToList();
            bindings.Save();
        });
        window.ShowDialog();
    }
}
