// Stand-in for the FarPoint Spread spreadsheet control, which can't be had here: a small working
// replacement, written from BridgeDraw's calls only, that hands the work to ClosedXML (xlsx files,
// computed formulas, defined names). Rows and columns are 0-based, as BridgeDraw counts them.
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FarPoint.Win.Spread
{
    public enum SaveXMLOptions
    {
        None
    }

    public class FpSpread : IDisposable
    {
        XLWorkbook _workbook;

        public SheetViewCollection Sheets { get; } = new SheetViewCollection();

        /// <summary>
        /// Loads the workbook (xlsx content, whatever the extension); true when loaded.
        /// </summary>
        public bool Open(string fileName)
        {
            try
            {
                // ClosedXML reads from its stream again when it saves, so the stream stays with the workbook.
                _workbook = new XLWorkbook(new MemoryStream(File.ReadAllBytes(fileName)));
            }
            catch (Exception)
            {
                return false;
            }
            Sheets.Clear();
            Sheets.AddRange(_workbook.Worksheets.Select(ws => new SheetView(ws)));
            return true;
        }

        public void Save(string fileName, SaveXMLOptions options)
        {
            using (FileStream stream = File.Create(fileName))
            {
                _workbook.SaveAs(stream);
            }
        }

        public void Dispose()
        {
            _workbook?.Dispose();
        }
    }

    public class SheetViewCollection : List<SheetView>
    {
        public SheetView Find(string name)
        {
            return this.FirstOrDefault(sv => sv.SheetName == name);
        }
    }

    public class SheetView
    {
        readonly IXLWorksheet _sheet;

        internal SheetView(IXLWorksheet sheet)
        {
            _sheet = sheet;
            Cells = new Cells(sheet);
        }

        internal string SheetName { get { return _sheet.Name; } }

        public Cells Cells { get; }

        /// <summary>
        /// Rows up to the last used one.
        /// </summary>
        public int RowCount { get { return _sheet.LastRowUsed()?.RowNumber() ?? 0; } }

        public Axis Rows { get { return new Axis(RowCount); } }

        public Axis Columns { get { return new Axis(_sheet.LastColumnUsed()?.ColumnNumber() ?? 0); } }

        public bool Protect
        {
            get { return _sheet.IsProtected; }
            set
            {
                if (value)
                {
                    _sheet.Protect();
                }
                else
                {
                    _sheet.Unprotect();
                }
            }
        }
    }

    /// <summary>
    /// The rows or the columns of a sheet, counted up to the last used one.
    /// </summary>
    public class Axis
    {
        internal Axis(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }

    public class Cells
    {
        readonly IXLWorksheet _sheet;

        internal Cells(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public Cell this[int row, int column]
        {
            get { return new Cell(_sheet.Cell(row + 1, column + 1)); }
        }

        /// <summary>
        /// The cell of a defined name (the sheet's own, else the workbook's), or null when there is none.
        /// </summary>
        public Cell this[string name]
        {
            get
            {
                if (_sheet.DefinedNames.TryGetValue(name, out IXLDefinedName definedName)
                    || _sheet.Workbook.DefinedNames.TryGetValue(name, out definedName))
                {
                    return new Cell(definedName.Ranges.First().FirstCell());
                }
                return null;
            }
        }
    }

    public class Cell
    {
        readonly IXLCell _cell;

        internal Cell(IXLCell cell)
        {
            _cell = cell;
        }

        public Row Row { get { return new Row(_cell.Address.RowNumber - 1); } }

        /// <summary>
        /// A number as double, text as string, a bool, or null when empty; a formula gives its computed value.
        /// Setting null empties the cell.
        /// </summary>
        public object Value
        {
            get
            {
                XLCellValue value = _cell.Value;
                switch (value.Type)
                {
                    case XLDataType.Blank:
                        return null;
                    case XLDataType.Number:
                        return value.GetNumber();
                    case XLDataType.Text:
                        return value.GetText();
                    case XLDataType.Boolean:
                        return value.GetBoolean();
                    default:
                        return value.ToString();
                }
            }
            set
            {
                if (value == null)
                {
                    _cell.Value = Blank.Value;
                }
                else if (value is string text)
                {
                    _cell.Value = text;
                }
                else if (value is bool flag)
                {
                    _cell.Value = flag;
                }
                else
                {
                    _cell.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
            }
        }
    }

    public class Row
    {
        internal Row(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}
