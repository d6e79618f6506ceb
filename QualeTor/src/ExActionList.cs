/*
 * The options of an extension rule, parsed from "key=value|key2=value2".
 */
using System;
using System.Collections.Generic;

namespace QualeTor {
    #region ExActionList
    class ExActionList {
        private static char[] m_ActionSeparator = new char[] { '|' };

        #region Actions
        private List<ExAction> m_Actions = new List<ExAction>();
        public List<ExAction> Actions {
            get { return m_Actions; }
        }
        #endregion

        #region Parse(value)
        public static ExActionList Parse(string value) {
            ExActionList list = new ExActionList();
            if (!string.IsNullOrEmpty(value)) {
                foreach (string item in value.Split(m_ActionSeparator, StringSplitOptions.RemoveEmptyEntries)) {
                    ExAction action = new ExAction(item.Trim());
                    // 没有值（或值为0）的项不生效
                    if (action.Key != string.Empty && !action.IsEmpty()) {
                        list.m_Actions.Add(action);
                    }
                }
            }
            return list;
        }
        #endregion
    }
    #endregion
}
