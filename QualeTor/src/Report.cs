/*
 * Collects image optimization results for the report. InitDataSet loads the report file with its
 * schema, adds an Image row to the Report table and keeps its Report_Id. The AddImage methods then
 * append rows to the Data table linked by that id. ImageOpt calls these methods, so InitDataSet
 * has to run before any image is processed, or m_data is still null.
 */
using System;
using System.Data;
using Fiddler;

namespace QualeTor {
    class Report {
        /// <summary>
        /// 报表文件记录集，与Willow/report.xml相同
        /// </summary>
        static DataSet m_ds = null;
        /// <summary>
        /// Assigning a new DataSet here does not update m_data or m_imgID, so later rows still go
        /// to the table loaded by InitDataSet.
        /// </summary>
        public static DataSet DS {
            get { return m_ds; }
            set { m_ds = value; }
        }
        /// <summary>
        /// 图片记录ID
        /// </summary>
        static int m_imgID;
        static DataTable m_data = null;

        /// <summary>
        /// 初始化报表数据
        /// </summary>
        internal static void InitDataSet() {
            m_ds = new DataSet();
            m_ds.ReadXml(Config.sReportFile, XmlReadMode.ReadSchema);

            DataTable dt = m_ds.Tables["Report"];
            DataRow dr = dt.NewRow();
            // Taken from the new row before it is added, so the value comes from the schema's
            // default or auto-increment for Report_Id.
            m_imgID =Convert.ToInt32(dr["Report_Id"]);
            dr["Name"] = "Image";
            dt.Rows.Add(dr);


            m_data = m_ds.Tables["Data"];
        }

        /// <summary>
        /// 增加优化统计数据
        /// </summary>
        internal static DataRow AddImageData() {
            DataRow dr = m_data.NewRow();

            dr["Report_Id"] = m_imgID;
            m_data.Rows.Add(dr);
            return dr;
        }

        /// <summary>
        /// 增加优化统计数据
        /// </summary>
        /// <param name="URL">URL</param>
        /// <param name="OldFile">原始文件</param>
        /// <param name="NewFile">优化后文件</param>
        /// <param name="Result">是否成功</param>
        /// <param name="Reason">原因</param>
        internal static void AddImageData(string URL, string OldFile, string NewFile, string Result, string Reason, string Soft) {
            DataRow dr = m_data.NewRow();

            dr["Report_Id"] = m_imgID;
            dr["URL"] = URL;
            dr["OldFile"] = OldFile;
            dr["NewFile"] = NewFile;
            dr["Result"] = Result;
            dr["Reason"] = Reason;
            dr["Soft"] = Soft;
            m_data.Rows.Add(dr);
        }
        internal static void AddImageErrorData(string URL, string OldFile, string Reason, string Soft) {
            // An error row has no optimized file, so NewFile is empty and Result is "Error";
            // ImageOpt passes the saved path as OldFile.
            AddImageData(URL, OldFile, "", "Error", Reason, Soft);
        }
    }
}
