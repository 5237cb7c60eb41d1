// Stand-in for DevExpress.Spreadsheet (not served here), handing on to ClosedXML.
using ClosedXML.Excel;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat
    {
        Xlsx
    }

    public class Workbook
    {
        private XLWorkbook workbook;

        /// <summary>
        /// Worksheets stays null until LoadDocument here, while a new DevExpress Workbook already
        /// holds one worksheet.
        /// </summary>
        public List<Worksheet> Worksheets { get; private set; }

        public void LoadDocument(string fileName)
        {
            workbook = new XLWorkbook(fileName);
            Worksheets = workbook.Worksheets.Select(w => new Worksheet(w)).ToList();
        }

        /// <summary>
        /// The format argument is ignored here; ClosedXML writes xlsx either way.
        /// </summary>
        public void SaveDocument(Stream stream, DocumentFormat format)
        {
            workbook.SaveAs(stream);
        }
    }

    public class Worksheet
    {
        private IXLWorksheet worksheet;

        public Worksheet(IXLWorksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public CellCollection Cells => new CellCollection(worksheet);

        public CellRange GetUsedRange()
        {
            IXLRow lastRow = worksheet.LastRowUsed();
            return new CellRange { BottomRowIndex = lastRow == null ? -1 : lastRow.RowNumber() - 1 };
        }
    }

    public class CellRange
    {
        public int BottomRowIndex { get; set; }
    }

    public class CellCollection
    {
        private IXLWorksheet worksheet;

        public CellCollection(IXLWorksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public Cell this[int row, int column] => new Cell(worksheet.Cell(row + 1, column + 1));
    }

    public class Cell
    {
        private IXLCell cell;

        public Cell(IXLCell cell)
        {
            this.cell = cell;
        }

        public void SetValue(object value)
        {
            cell.Value = value;
        }
    }
}
