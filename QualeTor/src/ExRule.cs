/*
 * One extension rule: the Match of an Extension row and its Action parsed into an ExActionList.
 */
using System;

namespace QualeTor {
    #region ExRule
    class ExRule {
        #region Match
        private string m_Match = string.Empty;
        public string Match {
            get { return m_Match; }
            set { m_Match = value; }
        }
        #endregion

        #region List
        private ExActionList m_List = null;
        public ExActionList List {
            get { return m_List; }
            set { m_List = value; }
        }
        #endregion
    }
    #endregion
}
