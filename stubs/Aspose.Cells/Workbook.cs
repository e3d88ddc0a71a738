// Stand-in for Aspose.Cells' Workbook, Worksheets and Worksheet (Aspose.Cells needs a paid
// licence and is not used): a new workbook with one sheet, saved as .xlsx through ClosedXML.
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public class Workbook
    {
        private readonly XLWorkbook _workbook = new XLWorkbook();

        /// <summary>
        /// A new workbook holding one empty sheet, "Sheet1".
        /// </summary>
        public Workbook()
        {
            Worksheets = new WorksheetCollection(_workbook);
            _workbook.AddWorksheet("Sheet1");
        }

        public WorksheetCollection Worksheets { get; }

        /// <summary>
        /// Writes the workbook to the file as .xlsx, replacing any file there.
        /// </summary>
        public void Save(string fileName)
        {
            _workbook.SaveAs(fileName);
        }
    }

    public class WorksheetCollection
    {
        private readonly XLWorkbook _workbook;

        internal WorksheetCollection(XLWorkbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>
        /// The sheet at a 0-based position.
        /// </summary>
        public Worksheet this[int index] => new Worksheet(_workbook.Worksheet(index + 1));
    }

    public class Worksheet
    {
        internal Worksheet(IXLWorksheet worksheet)
        {
            Cells = new Cells(worksheet);
        }

        public Cells Cells { get; }
    }
}
