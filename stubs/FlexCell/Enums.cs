// Stand-in for FlexCell.NET's enums (commercial grid control, no package): only the values callers in src/ use,
// in both their .NET names and their older flex* names (the flex* names are aliases of the same values).
namespace FlexCell
{
    /// <summary>Horizontal part * 4 + vertical part; horizontal 0 general, 1 left, 2 center, 3 right,
    /// vertical 0 general, 1 top, 2 center, 3 bottom. Callers cast plain numbers (6, 10, 14) to this enum.</summary>
    public enum AlignmentEnum : short
    {
        GeneralGeneral = 0,
        LeftCenter = 6,
        CenterGeneral = 8,
        CenterCenter = 10,
        RightGeneral = 12,
        RightCenter = 14,
        /// <summary>Text kept to the left.</summary>
        GeneralLeft = 16,
        /// <summary>Cell text always treated as text: left.</summary>
        GeneralText = 17,
        /// <summary>Cell text treated as a number: right.</summary>
        GeneralNumber = 18,
        /// <summary>Centred vertically, right horizontally.</summary>
        CenterRight = 19,
    }

    public enum SelectionModeEnum
    {
        Default = 0,
        FreeCell = 1,
        FreeSelection = 2,
        ByRow = 3,
        RowsScrolling = 4,
        flexSelectionFree = FreeSelection,
        flexSelectionByRow = ByRow,
    }

    /// <summary>0 is no mask.</summary>
    public enum MaskEnum
    {
        Numeric = 1,
        PositiveNumeric = 2,
        SignedInteger = 3,
        Double = 4,
        CurrentMask = 5,
        BigDecimal1 = 6,
        flexMaskNumeric = Numeric,
    }

    public enum CellTypeEnum
    {
        /// <summary>Plain text box (the default).</summary>
        flexCTEdit = 0,
        CheckBox = 1,
        ComboBox = 2,
        Button = 3,
        Calendar = 4,
        flexCellCheckBox = CheckBox,
    }

    /// <summary>0 is no resizing; bit 1 columns, bit 2 rows.</summary>
    public enum ResizeEnum
    {
        Both = 3,
        flexResizeBoth = Both,
    }

    /// <summary>0 is no indicator.</summary>
    public enum SortIndicatorEnum
    {
        Ascending = 1,
        Descending = 2,
    }

    /// <summary>0 is no scroll bars; bit 1 horizontal, bit 2 vertical.</summary>
    public enum ScrollBarsEnum
    {
        Both = 3,
    }

    /// <summary>0 is normal drawing; OwnerDraw also raises Grid.OwnerDrawCell for every cell drawn.</summary>
    public enum DrawModeEnum
    {
        OwnerDraw = 1,
    }
}
