using System;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 列表批量动作(删除/还原/提交/取消提交/启用)的执行者：把选中的 ids 作为 :p1 传给
    /// Builder.DoBatch 生成的 PL/SQL 块，块的 :r_out 返回各单据的失败信息。
    /// Exec 在 UserWait 的后台线程中运行；有失败信息时抛出，由 UserWait 显示。
    /// </summary>
    public class BatchMerge
    {
        /// <summary>逗号分隔的单据ID</summary>
        public string ids;
        /// <summary>PL/SQL 块，:p1 为 ids，:r_out 为失败信息</summary>
        public string sql;
        /// <summary>超时(分钟)，0 用连接的默认超时（如月结）</summary>
        public int timeout;
        /// <summary>执行后的失败信息，全部成功时为空</summary>
        public string Result;

        private readonly IDataProvider db;

        public BatchMerge()
            : this(Func.UI == null ? null : Func.UI.DB)
        {
        }

        public BatchMerge(IDataProvider db)
        {
            this.db = db;
        }

        public void Exec()
        {
            if (db == null) Func.ThrowExp("没有数据连接");
            if (timeout > 0 && db is HttpProvider)
                Result = db.PostHttp("ExecuteScalarSql", timeout * 60, sql, ids).scale;
            else
                Result = db.ExecuteScalarSql(sql, ids);
            if (!Func.IsNull(Result))
                throw new Exception(Result);
        }
    }
}
