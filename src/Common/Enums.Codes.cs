namespace Normetro.Frame.Common
{
    /// <summary>
    /// 表号（used as (int)CT.X）. Values with evidence in the code are explicit:
    /// MATRIXSQLSP 297 (MatrixRat builds the same style grid on table 297), RETAILLINE 708 (TMPRETAILDT,
    /// the POS line table of IsRetailDt/PosMain). The others have no literal in the tree and are left
    /// implicit (0..3, no real table), so their comparisons stay false until the ids are known.
    /// </summary>
    public enum CT
    {
        LOCLINE,
        LOCMAT,
        RETAIL,
        UPPER,
        MATRIXSQLSP = 297,
        RETAILLINE = 708,
    }

    /// <summary>
    /// 系统参数/状态编号（used as (int)CS.X）. IN 57 = 库存种类状态 (MatrixRat: FM.Statuses[57]);
    /// ORIGONLY 4080 / DESTONLY 4081 (MatrixRat/BusDtRefRat: GetSysInt(4080/4081));
    /// MATENTERMOVE 2012 (MatrixRat: Enter moves to the next cell when flag 2012 is set).
    /// ISSTYLEMODE has no literal in the tree and is left implicit (0).
    /// </summary>
    public enum CS
    {
        ISSTYLEMODE,
        IN = 57,
        MATENTERMOVE = 2012,
        ORIGONLY = 4080,
        DESTONLY = 4081,
    }

    /// <summary>
    /// 零售明细状态（TmpRetailDt.Status）. SALE 1 and LargessLog 16 (赠品, counted as one unit:
    /// decode(status,16,1,qty)) come from OffPosEdit/PosEdit and the SQL; STORE has no literal and is
    /// left implicit (2).
    /// </summary>
    public enum StatusType
    {
        SALE = 1,
        STORE,
        LargessLog = 16,
    }
}
