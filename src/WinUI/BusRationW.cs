/*
 * Extends the BusRation grid with three weight columns. Loaded data fills them, and editing any of
 * them recomputes the row's quantity. Saving writes the detail rows to busrationdt in one PL/SQL
 * block. GetString swaps the data procedure, and ShowFour becomes a no-op.
 */
using System;
using System.Data;
using FlexCell;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.WinUI
{
	public class BusRationW : BusRation, ISubItem
	{
		public BusRationW()
		{
		}

		protected override void GetString()
		{
			base.GetString ();
			PROC = "BusRationW_Get";
		}

		protected override void ShowFour(bool showFour)
		{
		}

		protected override void AfterFillData(int row, DataRow dr)
		{
			if(!dr.Table.Columns.Contains("W1"))return;
			// The three columns are appended only once, detected by checking the text of the last
			// header cell. Each data row is then written at grid row row + 2.
			if(!grid.Cell(0, grid.Cols - 1).Text.Equals("数量"))
			{
				int j = grid.Cols;
				grid.Cols += 3;
				for(int i = 0; i < 3; ++i)
				{
					grid.Column(j + i).Alignment = AlignmentEnum.RightCenter;
					grid.Column(j + i).DecimalLength = 1;
					grid.Cell(0, j + i).Mask = MaskEnum.BigDecimal1;
				}
				grid.Cell(0, j).Text = "毛重";
				grid.Cell(0, j + 1).Text = "皮重";
				grid.Cell(0, j + 2).Text = "数量";
			}
			grid.Cell(row + 2, grid.Cols - 3).Text = dr["w1"].ToString();
			grid.Cell(row + 2, grid.Cols - 2).Text = dr["w2"].ToString();
			grid.Cell(row + 2, grid.Cols - 1).Text = dr["q1"].ToString();
		}

		protected override void grid_CellChange(object Sender, FlexCell.Grid.CellChangeEventArgs e)
		{
			// Handles edits to one of the last three columns in a non-header row while the grid is
			// redrawing.
			if(grid.AutoRedraw && e.Col >= grid.Cols - 3 && e.Row > 0)
			{
				int f = e.Row;
				decimal w1 = Func.ConvertMoney(grid.Cell(f, grid.Cols - 3).Text);
				decimal w2 = Func.ConvertMoney(grid.Cell(f, grid.Cols - 2).Text);
				decimal q1 = Func.ConvertMoney(grid.Cell(f, grid.Cols - 1).Text);
				// qty = w1 − (w2 × q1) by operator precedence: w1 10, w2 0.5 and q1 4 give 8. The
				// result goes to the column seven from the end, and the base handler then
				// processes that cell.
				decimal qty = Func.Round(w1 - w2 * q1, DecimalLength);
				Cell cell = grid.Cell(f, grid.Cols - 7);
				cell.Text = qty.ToString();
				cell.SetFocus();
				base.grid_CellChange(Sender, new FlexCell.Grid.CellChangeEventArgs(cell.Row, cell.Col));

				// The quantity cell's Tag holds "skuId,bespeakId", which finds the matching
				// document row so the typed values are stored back into dtTable.
				string[] tag = cell.Tag.Split(',');
				string skuId = tag[0];
				int bespeakId = Func.ConvertInt(tag[1]);
				DataRow[] drs = dtTable.Select("IsDoc='1' and SkuId=" + skuId);
				DataRow dr = null;
				foreach(DataRow d in drs)
					if(Func.ConvertInt(d["BespeakId"]) == bespeakId)
					{dr = d;break;}
				if(dr == null)return;
				DataTable table = dr.Table;
				dr["w1"] = w1;
				dr["w2"] = w2;
				dr["q1"] = q1;
				dr["qty"] = qty;
			}
			else if(!Func.IsNull(grid.ActiveCell.Tag))
				base.grid_CellChange(Sender, e);
		}

		public override bool OnSave()
		{
			if(Func.ConvertFlg(btSearch.Tag))return false;
			if(dtTable == null || !Form.ShowQuestion("是否保存" + theme + "量？"))return false;
			try
			{
				if(dtTable.Rows.Count > 0)
				{
					System.Text.StringBuilder v_sql = new System.Text.StringBuilder();
					v_sql.AppendLine("v_id := :p1;");
					// When no style row has a null Load, every detail of this master is deleted.
					// Otherwise only details whose SKU belongs to a style present in dtTable are
					// deleted.
					if(Func.ConvertInt(dtStyle.Compute("Count(Style)", "Load is null")) == 0)
					{
						v_sql.AppendLine("delete busrationdt a where a.masterid=v_id;");
					}
					else
					{
						System.Collections.Generic.List<int> ids = new System.Collections.Generic.List<int>();
						foreach(DataRow dr in dtTable.DefaultView.ToTable(true, "StyleId").Rows)
						{
							ids.Add(Func.ConvertInt(dr["StyleId"]));
							// Style ids are sent in batches of 1000, since Oracle rejects longer
							// IN lists; 2500 distinct styles give three delete statements.
							if(ids.Count == 1000)
							{
								v_sql.AppendLine(String.Format("delete busrationdt a where a.masterid=v_id and exists (select 1 from defsku b where b.styleid in({0}) and a.skuid=b.id);", Func.Join(ids)));
								ids.Clear();
							}
						}
						if(ids.Count > 0)
							v_sql.AppendLine(String.Format("delete busrationdt a where a.masterid=v_id and exists (select 1 from defsku b where b.styleid in({0}) and a.skuid=b.id);", Func.Join(ids)));
					}
					foreach(DataRow dr in dtTable.Select("IsDoc='1' and Qty<>0"))
					{
						// Text values have single quotes doubled before being placed inside the
						// quoted literals.
						v_sql.AppendFormat(@"insert into busrationdt(id,cid,masterid,bespeakid,skuid,qty,w1,w2,q1)
values(get_seq('busrationdt'),'{0}',v_id,'{1}','{2}','{3}','{4}','{5}','{6}');
", Func.ConvertStr(User.CID).Replace("'", "''"), Func.ConvertStr(dr["bespeakid"]).Replace("'", "''"), Func.ConvertStr(dr["skuid"]).Replace("'", "''"), Func.ConvertMoney(dr["qty"]), Func.ConvertMoney(dr["w1"]), Func.ConvertMoney(dr["w2"]), Func.ConvertMoney(dr["q1"]));
					}
					v_sql.AppendLine(this.GetType().Name + "_Save(v_id,0);");
					// :p1 binds v_id to DataEdit.ItemId, and the block ends by calling a procedure
					// named after this class with that id. With no rows nothing is sent and true
					// is still returned.
					Form.DB.ExecuteNonQueryStr(
						String.Format(@"DECLARE
{0}
BEGIN
{1}
END;", @"v_id number(10);", v_sql.ToString()), DataEdit.ItemId);
				}
				return true;
			}
			catch(Exception err)
			{
				Form.ShowWarning(err);
				return false;
			}
		}
	}
}
