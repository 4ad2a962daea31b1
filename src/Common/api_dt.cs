namespace Normetro.Frame.Common
{
	/// <summary>
	/// Detail lines of the api_* documents (the dts, outdts and indts arrays). Field names are the JSON keys.
	/// Sales, returns and purchases: sku with quantity, price and amount.
	/// </summary>
	public class api_dt
	{
		public string sku;
		public int qty;
		public decimal price;
		public decimal amount;
		public string remark;
	}
	/// <summary>
	/// Adjustment and transfer lines: quantities only.
	/// </summary>
	public class api_dt2
	{
		public string sku;
		public int qty;
		public string remark;
	}
	/// <summary>
	/// Stock-count lines: the counted quantity.
	/// </summary>
	public class api_dt3
	{
		public string sku;
		public int qty;
		public string remark;
	}
	/// <summary>
	/// Retail lines, as in the retail bill's detail table (BUSRETAILDT).
	/// </summary>
	public class api_retaildt
	{
		public string sku;
		public int qty;
		public decimal dprice;
		public decimal fprice;
		public decimal damount;
		public decimal famount;
	}
	/// <summary>
	/// Out and in lines of a transfer: the quantity sent and the quantity received.
	/// </summary>
	public class api_outdt
	{
		public string sku;
		public int qty;
	}
	public class api_indt
	{
		public string sku;
		public int qty;
	}
}
