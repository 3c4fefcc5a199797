// Stand-in for Syncfusion's XlsIO (Syncfusion.XlsIO): the workbook calls that ExportService makes, handed on to ClosedXML, which writes a real .xlsx file.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    /// <summary>Entry point: <see cref="Excel"/> creates workbooks; Dispose closes the ones still open.</summary>
    public class ExcelEngine : IDisposable
    {
        private readonly ExcelApplication _application = new ExcelApplication();

        public IApplication Excel => _application;

        public void Dispose()
        {
            _application.CloseAll();
        }
    }

    public enum ExcelVersion
    {
        Excel2016
    }

    public interface IApplication
    {
        /// <summary>The file format of new workbooks; every workbook is written as .xlsx.</summary>
        ExcelVersion DefaultVersion { get; set; }

        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        /// <summary>A new workbook with one empty worksheet per name, in that order.</summary>
        IWorkbook Create(string[] names);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }

        /// <summary>Writes the workbook to <paramref name="stream"/> as .xlsx.</summary>
        void SaveAs(Stream stream);

        void Close();
    }

    public interface IWorksheets
    {
        /// <summary>The worksheet with that name, or null.</summary>
        IWorksheet this[string name] { get; }
    }

    public interface IWorksheet
    {
        /// <summary>
        /// Writes the table's rows from (firstRow, firstColumn) on, 1-based, preceded by a row of
        /// column names when <paramref name="isFieldNameShown"/>. Returns the number of data rows written.
        /// </summary>
        int ImportDataTable(DataTable dataTable, bool isFieldNameShown, int firstRow, int firstColumn);

        /// <summary>The rectangle of cells that hold something.</summary>
        IRange UsedRange { get; }
    }

    public interface IRange
    {
        /// <summary>Sizes the range's columns to fit their contents.</summary>
        void AutofitColumns();
    }

    internal class ExcelApplication : IApplication, IWorkbooks
    {
        private readonly List<Workbook> _open = new List<Workbook>();

        public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Excel2016;

        public IWorkbooks Workbooks => this;

        public IWorkbook Create(string[] names)
        {
            var workbook = new Workbook(names);
            _open.Add(workbook);
            return workbook;
        }

        internal void CloseAll()
        {
            foreach (var workbook in _open)
            {
                workbook.Close();
            }

            _open.Clear();
        }
    }

    internal class Workbook : IWorkbook, IWorksheets
    {
        private XLWorkbook _book = new XLWorkbook();

        public Workbook(string[] names)
        {
            foreach (var name in names)
            {
                _book.AddWorksheet(name);
            }
        }

        public IWorksheets Worksheets => this;

        public IWorksheet this[string name] =>
            _book.TryGetWorksheet(name, out var sheet) ? new Worksheet(sheet) : null;

        public void SaveAs(Stream stream)
        {
            _book.SaveAs(stream);
        }

        public void Close()
        {
            _book?.Dispose();
            _book = null;
        }
    }

    internal class Worksheet : IWorksheet
    {
        private readonly IXLWorksheet _sheet;

        public Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public IRange UsedRange => new UsedCells(_sheet);

        public int ImportDataTable(DataTable dataTable, bool isFieldNameShown, int firstRow, int firstColumn)
        {
            var row = firstRow;
            if (isFieldNameShown)
            {
                for (var c = 0; c < dataTable.Columns.Count; c++)
                {
                    _sheet.Cell(row, firstColumn + c).Value = dataTable.Columns[c].ColumnName;
                }

                row++;
            }

            foreach (DataRow dataRow in dataTable.Rows)
            {
                for (var c = 0; c < dataTable.Columns.Count; c++)
                {
                    var value = dataRow[c];
                    if (value != null && value != DBNull.Value)
                    {
                        _sheet.Cell(row, firstColumn + c).Value = XLCellValue.FromObject(value, CultureInfo.InvariantCulture);
                    }
                }

                row++;
            }

            return dataTable.Rows.Count;
        }
    }

    internal class UsedCells : IRange
    {
        private readonly IXLWorksheet _sheet;

        public UsedCells(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public void AutofitColumns()
        {
            var used = _sheet.RangeUsed();
            if (used != null)
            {
                _sheet.Columns(used.RangeAddress.FirstAddress.ColumnNumber, used.RangeAddress.LastAddress.ColumnNumber).AdjustToContents();
            }
        }
    }
}
