namespace Normetro.Frame.Common
{
    /// <summary>中台款号：GetStyle 下载的款号及其品牌。</summary>
    public class T_Style
    {
        public string Style_Code;
        public string Brand_Code;
    }

    /// <summary>中台出入库单据：编号与单据类型（WMSIN_GetID / WMSOUT_GetID 的参数）。</summary>
    public class T_InStock
    {
        public string Code;
        public int Mtype;
    }

    /// <summary>
    /// 中台预配单。Code 为单号；D_Date 为 "yyyy-MM-dd..." 文本，FYearPeriod 由其得出 "yyyyMM"；整个对象作为
    /// usp_T_PreAllocate 的参数传给服务器，服务器按单号到中台取其明细。
    /// </summary>
    public class T_PreAllocate
    {
        public string Code;
        public string D_Date;
        public string FYearPeriod;
    }
}
