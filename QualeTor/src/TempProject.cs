/*
 * Records saved sessions: AddProject starts a project, and each session saved afterwards becomes an
 * enabled response rule of it that replies with the saved file.
 */
using System;
using System.Data;

namespace QualeTor
{
    class TempProject
    {
        // 正在录制的 Project
        private static DataRow m_Project = null;

        /// <summary>
        /// 新建一个录制用的 Project（不弹出编辑窗口）
        /// </summary>
        internal static void AddProject()
        {
            KeyControl.NeedChangedEvent = false;
            try
            {
                m_Project = KeyControl.AddProject();
                m_Project["Name"] = string.Format("Saved {0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            }
            finally
            {
                KeyControl.NeedChangedEvent = true;
            }
        }

        /// <summary>
        /// 在录制的 Project 中加一条规则：url 回应为 file
        /// </summary>
        internal static void AddRule(string url, string file)
        {
            if (m_Project == null || m_Project.RowState == DataRowState.Detached || m_Project.RowState == DataRowState.Deleted)
            {
                return;
            }
            DataTable table = DataHandle.DataDS.Tables[LevelRelationType.ResponseRule.ToString()];
            DataRow row = table.NewRow();
            row["Project_Id"] = m_Project["Project_Id"];
            row["Enabled"] = true;
            row["Match"] = string.Format("EXACT:{0}", url);
            row["Action"] = file;
            KeyControl.NeedChangedEvent = false;
            try
            {
                table.Rows.Add(row);
            }
            finally
            {
                KeyControl.NeedChangedEvent = true;
            }
        }
    }
}
