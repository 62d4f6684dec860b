using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Syncfusion.UI.Xaml.Grid;

namespace evdaro.Wpf.Extensions;

/// <summary>
/// Keeps a grid's column order, widths and visibility in an XML file and lets the user show or hide
/// columns. A column is known by its SortMemberPath, else by its header.
/// </summary>
public static class SfDataGridExtensions
{
    private static readonly ConditionalWeakTable<SfDataGrid, string> OptionFiles = new();
    private static readonly DataGridLengthConverter LengthConverter = new();

    /// <summary>
    /// Applies the options saved in the file, if it exists, and remembers the file for
    /// <see cref="SerializeOptions"/>.
    /// </summary>
    public static void DeserializeOptions(this SfDataGrid grid, string file)
    {
        OptionFiles.AddOrUpdate(grid, file);
        if (!File.Exists(file))
            return;

        // In ascending saved order, so each column lands on its index without pushing placed ones.
        foreach (var element in XDocument.Load(file).Root!.Elements("Column").OrderBy(e => (int)e.Attribute("Index")!))
        {
            var column = grid.Columns.FirstOrDefault(c => ColumnName(c) == (string?)element.Attribute("Name"));
            if (column == null)
                continue;
            column.DisplayIndex = Math.Min((int)element.Attribute("Index")!, grid.Columns.Count - 1);
            column.Width = (DataGridLength)LengthConverter.ConvertFromInvariantString((string)element.Attribute("Width")!)!;
            column.Visibility = (bool)element.Attribute("Visible")! ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>Saves the options to the file given to <see cref="DeserializeOptions"/>.</summary>
    public static void SerializeOptions(this SfDataGrid grid)
    {
        if (!OptionFiles.TryGetValue(grid, out var file))
            return;

        new XElement("Columns", grid.Columns.Select(c => new XElement("Column",
            new XAttribute("Name", ColumnName(c)),
            new XAttribute("Index", c.DisplayIndex),
            new XAttribute("Width", LengthConverter.ConvertToInvariantString(c.Width)!),
            new XAttribute("Visible", c.Visibility == Visibility.Visible)))).Save(file);
    }

    /// <summary>Opens a window with a check box per column that shows or hides it.</summary>
    public static void ShowColumnChooserWindow(this SfDataGrid grid)
    {
        var panel = new StackPanel { Margin = new Thickness(8) };
        foreach (var column in grid.Columns.OrderBy(c => c.DisplayIndex))
        {
            var box = new CheckBox { Content = column.Header?.ToString() ?? ColumnName(column), IsChecked = column.Visibility == Visibility.Visible, Margin = new Thickness(2) };
            box.Click += (_, _) => column.Visibility = box.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            panel.Children.Add(box);
        }

        new Window
        {
            Title = "Columns",
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
            SizeToContent = SizeToContent.WidthAndHeight,
            MaxHeight = 600,
            Owner = Window.GetWindow(grid),
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        }.Show();
    }

    private static string ColumnName(DataGridColumn column) =>
        string.IsNullOrEmpty(column.SortMemberPath) ? column.Header?.ToString() ?? "" : column.SortMemberPath;
}
