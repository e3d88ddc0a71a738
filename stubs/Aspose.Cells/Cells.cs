// Stand-in for Aspose.Cells' Cells and Cell (Aspose.Cells needs a paid licence and is not used):
// 0-based cell access, values, column widths, row heights and cell styles, kept in a ClosedXML
// worksheet.
using System;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public class Cells
    {
        private readonly IXLWorksheet _worksheet;

        internal Cells(IXLWorksheet worksheet)
        {
            _worksheet = worksheet;
        }

        /// <summary>
        /// The cell at a 0-based row and column.
        /// </summary>
        public Cell this[int row, int column] => new Cell(_worksheet.Cell(row + 1, column + 1));

        /// <summary>
        /// Column width in characters.
        /// </summary>
        public void SetColumnWidth(int column, double width)
        {
            _worksheet.Column(column + 1).Width = width;
        }

        /// <summary>
        /// Row height in points.
        /// </summary>
        public void SetRowHeight(int row, double height)
        {
            _worksheet.Row(row + 1).Height = height;
        }
    }

    public class Cell
    {
        private readonly IXLCell _cell;

        internal Cell(IXLCell cell)
        {
            _cell = cell;
        }

        /// <summary>
        /// Writes text, a number, a boolean or a date to the cell; null empties it. A number of any
        /// .NET type is stored as an Excel number, any other object as its text.
        /// </summary>
        public object Value
        {
            set
            {
                switch (value)
                {
                    case null: _cell.Value = Blank.Value; break;
                    case string text: _cell.Value = text; break;
                    case bool flag: _cell.Value = flag; break;
                    case DateTime date: _cell.Value = date; break;
                    case byte _:
                    case sbyte _:
                    case short _:
                    case ushort _:
                    case int _:
                    case uint _:
                    case long _:
                    case ulong _:
                    case float _:
                    case double _:
                    case decimal _:
                        _cell.Value = Convert.ToDouble(value);
                        break;
                    default: _cell.Value = value.ToString(); break;
                }
            }
        }

        public void PutValue(object value)
        {
            Value = value;
        }

        /// <summary>
        /// Applies the style's alignment, font size and, when it has one, its background fill.
        /// </summary>
        public void SetStyle(Style style)
        {
            IXLStyle target = _cell.Style;
            target.Alignment.Horizontal = style.HorizontalAlignment == TextAlignmentType.Center ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.General;
            target.Font.FontSize = style.Font.Size;
            if (!style.BackgroundColor.IsEmpty)
            {
                target.Fill.BackgroundColor = XLColor.FromColor(style.BackgroundColor);
            }
        }
    }
}
