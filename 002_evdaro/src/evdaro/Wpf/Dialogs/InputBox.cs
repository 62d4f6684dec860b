/*
 * Shows a modal prompt with one text box and returns its text only when the dialog's OK callback
 * ran.
 */
using System.Windows;
using System.Windows.Controls;
using evdaro.Wpf.Windows;

namespace evdaro.Wpf.Dialogs;

public static class InputBox
{
    /// <summary>The entered text on OK (possibly empty), null on Cancel.</summary>
    public static string? ShowOkCancel(string title, string prompt, string defaultText)
    {
        var box = new TextBox { Text = defaultText, MinWidth = 260, Margin = new Thickness(0, 4, 0, 0) };
        var content = new StackPanel { Margin = new Thickness(8), Children = { new TextBlock { Text = prompt }, box } };
        // Stays null unless the callback runs, which is how Cancel gives null.
        string? result = null;
        var window = DialogWindow.Create(title, content, null, true, () => result = box.Text);
        // Focus and selection wait until the box is loaded. Selecting all lets typing replace the
        // default text.
        box.Loaded += (_, _) =>
        {
            box.Focus();
            box.SelectAll();
        };
        window.ShowDialog();
        return result;
    }
}
