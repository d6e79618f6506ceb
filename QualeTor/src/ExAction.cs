/*
 * Holds one key=value option, built from a "key=value" string or from two separate strings, and
 * reports whether its value counts as set.
 */
using System;

namespace QualeTor {
    #region ExAction
    class ExAction {
        private static char[] m_ActionSeparator = new char[] { '|' };
        private static char[] m_ValueSeparator = new char[] { '=' };

        #region Key
        private string m_key = string.Empty;
        public string Key {
            get { return m_key; }
            set { m_key = value; }
        }
        #endregion

        #region Value
        private string m_value = string.Empty;
        public string Value {
            get { return m_value; }
            set { m_value = value; }
        }
        #endregion

        #region ExAction(key)
        public ExAction(string key) {
            if (key != null && key.Length > 0) {
                // The key is always the first part, but the value is taken only when there are
                // exactly two parts, so "a=b=c" yields key "a" with an empty value.
                string[] keys = key.Split(m_ValueSeparator);
                m_key = keys[0];
                if (keys.Length == 2) {
                    m_value = keys[1];
                }
            }
        }
        #endregion

        public ExAction(string key, string value) {
            m_key = key;
            m_value = value; 
        }

        #region ToString()
        public override string ToString() {
            // Returns an empty string unless both key and value are non-empty.
            if (m_key == string.Empty || m_value == string.Empty) {
                return string.Empty;
            } else {
                return string.Format("{0}={1}", m_key, m_value);
            }
        }
        #endregion

        #region IsEmpty()
        public bool IsEmpty() {
            // A value of "0" counts as empty, as does null or "".
            if (string.IsNullOrEmpty(m_value) || m_value == "0") {
                return true;
            }
            return false;
        }
        #endregion
    }
    #endregion
}
