/*
 * Fills an xlsx layout with report data. LoadLayout must run before LoadData, because LoadData
 * writes into the first worksheet of the workbook that LoadLayout loaded, then saves the whole
 * workbook to a new stream.
 */
using DevExpress.Spreadsheet;
using DevExpress.Xpo;
using System.IO;

namespace ReportEngine
{
    public class SpreadsheetDocument : ReportDocument
    {
        private Workbook workbook = new Workbook();

        public override string FileExtension
        {
            get { return "xlsx"; }
        }

        public override void LoadLayout(string fileName)
        {
            workbook.LoadDocument(fileName);
        }

        /// <summary>
        /// Writes the column names and the rows of the DataSource below the layout's used rows of the first worksheet.
        /// </summary>
        public override MemoryStream LoadData()
        {
            Worksheet worksheet = workbook.Worksheets[0];
            // The header goes one row below the last used row. For example, a layout using
            // zero-based rows 0 to 3 gets its header at row 4 and its first record at row 5.
            int rowIndex = worksheet.GetUsedRange().BottomRowIndex + 1;
            int columnIndex = 0;
            foreach (DataViewProperty property in DataSource.Properties)
                worksheet.Cells[rowIndex, columnIndex++].SetValue(property.Name);

            foreach (DataViewRecord record in DataSource)
            {
                rowIndex++;
                columnIndex = 0;
                foreach (DataViewProperty property in DataSource.Properties)
                    worksheet.Cells[rowIndex, columnIndex++].SetValue(record[property.Name]);
            }

            // After saving, the stream's position is at its end, so a reader must seek back to 0
            // before reading.
            MemoryStream stream = new MemoryStream();
            workbook.SaveDocument(stream, DocumentFormat.Xlsx);
            return stream;
        }
    }
}
