/*
 * Holds the current rule rows, host entries and extension rules in static fields, and InitData
 * replaces all three together. Host rows are wrapped as HostData objects. Extension rows become
 * ExRule objects built from their Match and Action columns. IsEmptyChecked reports whether all
 * three collections are empty.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace QualeTor
{
    public class WillowData
    {
        /// <summary>
        /// All three start as empty collections, so readers never see null before InitData runs.
        /// </summary>
        private static DataRow[] m_RuleRow = new DataRow[0];
        public static DataRow[] RuleRow
        {
            get { return WillowData.m_RuleRow; }
        }

        private static List<HostData> m_HostList = new List<HostData>();
        internal static List<HostData> HostList
        {
            get { return WillowData.m_HostList; }
        }
        private static ExRule[] m_ExRuleList = new ExRule[0];
        internal static ExRule[] ExRuleList {
            get { return WillowData.m_ExRuleList; }
        }

        public static void InitData(DataRow[] ruleList, DataRow[] hostList,DataRow[] extenRow) {

            // Null inputs are treated as empty. The rule array is then stored as given, not
            // copied.
            if (ruleList == null) {
                ruleList = new DataRow[0];
            }
            if (hostList == null) {
                hostList = new DataRow[0];
            }


            WillowData.m_RuleRow = ruleList;
            // A new list is created on each call, so a list obtained earlier from HostList keeps
            // the old hosts.
            WillowData.m_HostList = new List<HostData>();
            for (int i = 0; i < hostList.Length; i++) {
                WillowData.m_HostList.Add(new HostData(hostList[i]));
            }

            if (extenRow == null || extenRow.Length == 0) {
                WillowData.m_ExRuleList = new ExRule[0];
            } else {
                WillowData.m_ExRuleList = new ExRule[extenRow.Length];
                for (int i = 0; i < extenRow.Length; i++) {
                    ExRule exRule = new ExRule();
                    exRule.Match = extenRow[i]["Match"].ToString();
                    // Match is kept as plain text, while the Action text is turned into an action
                    // list by ExActionList.Parse.
                    exRule.List = ExActionList.Parse(extenRow[i]["Action"].ToString());
                    WillowData.m_ExRuleList[i] =exRule;
                }
            }
        }

        /// <summary>
        /// True only when rules, hosts and extension rules are all empty; one entry in any of them
        /// gives false.
        /// </summary>
        public static bool IsEmptyChecked() {
            if (WillowData.m_RuleRow.Length == 0 &&
            WillowData.m_HostList.Count == 0&&
            WillowData.m_ExRuleList.Length == 0) {
                return true;
            }
            return false;
        }

    }
}
