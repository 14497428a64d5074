// Stands in for the Excel interop enumerations (Excel is reached through COM, not rebuilt here),
// and for MsoTriState from the Office core library. Only the values the add-in uses, with Excel's numbers.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle { xlA1 = 1 }
    public enum XlBordersIndex { xlEdgeTop = 8, xlEdgeBottom = 9 }
    public enum XlSummaryRow { xlSummaryAbove = 0 }
    public enum XlFileFormat { xlOpenXMLTemplate = 54 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }
    public enum XlSaveConflictResolution { xlLocalSessionChanges = 2 }
}

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoFalse = 0, msoCTrue = 1 }
}
