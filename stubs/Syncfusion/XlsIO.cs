// Stand-in for Syncfusion XlsIO (Syncfusion.XlsIO; paid, not served): the spreadsheet members that
// TransponderMappingHolder and MeasurementEvaluationWindow use, handing the .xlsx work on to ClosedXML.
using ClosedXML.Excel;
using Syncfusion.XlsIO.Implementation;

namespace Syncfusion.XlsIO
{
    public sealed class ExcelEngine : IDisposable
    {
        private readonly ApplicationImpl _application = new();

        public IApplication Excel => _application;

        public void Dispose() => _application.Dispose();
    }

    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        /// <summary>A new workbook with one empty worksheet.</summary>
        IWorkbook Create();

        IWorkbook Open(string file);
    }

    public interface IWorkbook
    {
        IReadOnlyList<IWorksheet> Worksheets { get; }

        void SaveAs(string file);
    }

    public interface IWorksheet
    {
        /// <summary>The cell at the 1-based row and column.</summary>
        IRange this[int row, int column] { get; }

        /// <summary>The cells from A1 to the last used cell.</summary>
        IRange Range { get; }
    }

    public interface IRange
    {
        /// <summary>The first cell's text; set stores text.</summary>
        string Value { get; set; }

        /// <summary>Stores numbers as numbers, dates as dates, null as an empty cell, anything else as text.</summary>
        object Value2 { set; }

        IRange[] Rows { get; }

        /// <summary>The first cell's shown text, or null when it is empty.</summary>
        string? GetString();
    }
}

namespace Syncfusion.XlsIO.Implementation
{
    internal sealed class ApplicationImpl : IApplication, IWorkbooks, IDisposable
    {
        private readonly List<XLWorkbook> _workbooks = [];

        public IWorkbooks Workbooks => this;

        public IWorkbook Create()
        {
            var workbook = Add(new XLWorkbook());
            workbook.AddWorksheet();
            return new WorkbookImpl(workbook);
        }

        public IWorkbook Open(string file) => new WorkbookImpl(Add(new XLWorkbook(file)));

        private XLWorkbook Add(XLWorkbook workbook)
        {
            _workbooks.Add(workbook);
            return workbook;
        }

        public void Dispose() => _workbooks.ForEach(w => w.Dispose());
    }

    internal sealed class WorkbookImpl(XLWorkbook workbook) : IWorkbook
    {
        public IReadOnlyList<IWorksheet> Worksheets { get; } = workbook.Worksheets.Select(w => new WorksheetImpl(w)).ToList();

        public void SaveAs(string file) => workbook.SaveAs(file);
    }

    internal sealed class WorksheetImpl(IXLWorksheet sheet) : IWorksheet
    {
        public IRange this[int row, int column] => new RangeImpl(sheet.Cell(row, column).AsRange());

        public IRange Range => new RangeImpl(sheet.LastCellUsed() is { } last ? sheet.Range(sheet.FirstCell(), last) : null);
    }

    internal sealed class RangeImpl(IXLRange? range) : IRange
    {
        private IXLCell Cell => range!.FirstCell();

        public string Value
        {
            get => Cell.GetFormattedString();
            set => Cell.Value = XLCellValue.FromObject(value);
        }

        public object Value2 { set => Cell.Value = XLCellValue.FromObject(value); }

        public IRange[] Rows => range?.Rows().Select(r => (IRange)new RangeImpl(r.AsRange())).ToArray() ?? [];

        public string? GetString() => Cell.IsEmpty() ? null : Cell.GetFormattedString();
    }
}
