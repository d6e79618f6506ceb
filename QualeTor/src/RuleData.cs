/*
 * A response rule built from an AddRule row: the Match (URL) for a file, or the Action (file) for a URL.
 */
using System;

namespace QualeTor {
    #region RuleData
    class RuleData {
        #region Match
        private string m_Match = string.Empty;
        public string Match {
            get { return m_Match; }
            set { m_Match = value; }
        }
        #endregion

        #region Action
        private string m_Action = string.Empty;
        public string Action {
            get { return m_Action; }
            set { m_Action = value; }
        }
        #endregion
    }
    #endregion
}
