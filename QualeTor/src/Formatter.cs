/*
 * Holds two formatting hooks, one for JavaScript and one for CSS, and each returns an empty
 * string.
 */
using System;
using Microsoft.JScript;

namespace QualeTor
{
    class Formatter
    {
        #region 格式化规则
        /// <summary>
        /// 格式化JS数据的方式1
        /// </summary>
        internal static String JavaScript()
        {
            return "";
        }

        internal static String CSS()
        {
            return "";
        }
        #endregion
    }
}
