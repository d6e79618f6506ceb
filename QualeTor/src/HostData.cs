/*
 * Models one hosts-file style redirect entry: an IP address, a space-separated list of wildcard
 * host patterns and an on/off flag. Setting Host compiles the patterns into one regex exposed as
 * HostReg. An entry is built from a DataRow or parsed from a hosts-file line, and ToString writes
 * it back in that line format, with a leading "# " when disabled.
 */
using System;
using System.Text;
using System.Data;
using System.Text.RegularExpressions;

using Fiddler;

namespace QualeTor {
    #region HostData
    class HostData {
        private bool m_Enabled = true;
        public bool Enabled {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        #region Host
        private string m_Host = "";
        public string Host {
            get { return m_Host; }
            set {
                m_Host = value;
                if (!string.IsNullOrEmpty(value)) {
                    StringBuilder hostReg = new StringBuilder();
                    string split = "";
                    foreach (string host in value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                        // Escapes dots, turns * into .* and ? into one character, and anchors each
                        // pattern to whitespace or the string ends; "*.a.com b.com" gives
                        // "(^|\s).*\.a\.com($|\s)|(^|\s)b\.com($|\s)".
                        hostReg.AppendFormat(@"{0}(^|\s){1}($|\s)", split, host.Replace(".", @"\.").Replace("*", ".*").Replace("?", "."));
                        split = "|";
                    }
                    // On a null or empty value this is skipped, so HostReg keeps its earlier
                    // regex, or null on a new entry.
                    m_HostReg = new Regex(hostReg.ToString());
                }
            }
        }
        #endregion

        #region IP
        private string m_IP = "";
        public string IP {
            get { return m_IP; }
            set { m_IP = value; }
        }
        #endregion

        #region HostReg
        private Regex m_HostReg = null;
        public Regex HostReg {
            get { return m_HostReg; }
        }
        #endregion

        public HostData() {
        }

        #region HostData(row)
        public HostData(DataRow row) {
            if (row != null) {
                m_Enabled = Convert.ToBoolean(row["Enabled"]);
                m_IP = row["IP"].ToString();
                // Assigned through the property rather than the field so that HostReg is built.
                this.Host = row["Name"].ToString();
            }
        }
        #endregion

        public override string ToString() {
            return string.Format("{0}{1} {2}", (m_Enabled ? "" : "# "), this.IP, this.Host);
        }

        #region Parse(value)
        public static HostData Parse(string value) {
            if (!string.IsNullOrEmpty(value)) {
                HostData hostData = new HostData();
                // A leading # marks the entry disabled; a later # starts a comment, which is
                // dropped.
                if (value.Trim().StartsWith("#")) { hostData.Enabled = false; }
                value = value.Trim().TrimStart('#');
                if (value.IndexOf('#') != -1) { value = value.Substring(0, value.IndexOf('#')); }
                value = value.Replace("\t", " ").Trim();
                Regex regex = new Regex(@"\s(?=\s)");
                value = regex.Replace(value, "");
                int index = value.IndexOf(" ");
                if (index != -1) { 
                    hostData.IP = value.Substring(0, index).Trim();
                    hostData.Host = value.Substring(index + 1).Trim();
                    return hostData;
                }
            }
            // Null for empty input or a line with no space, that is, an IP with no host.
            return null;
        }
        #endregion
    }
    #endregion
}
