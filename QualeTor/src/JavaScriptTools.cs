/*
 * Text tools for script-like files: RemoveComment strips line (//) and block comments from a .qzmin
 * file so that it parses as JSON, and keeps whatever stands inside a quoted string.
 */
using System;
using System.Text;

namespace QualeTor
{
    class JavaScriptTools
    {
        #region RemoveComment
        internal static string RemoveComment(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            char quote = '\0';// 当前字符串的引号，'\0' 表示不在字符串中
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                char next = i + 1 < text.Length ? text[i + 1] : '\0';
                if (quote != '\0')
                {
                    sb.Append(c);
                    if (c == '\\' && next != '\0')
                    {
                        sb.Append(next);
                        i++;
                    }
                    else if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '/' && next == '/')
                {
                    while (i < text.Length && text[i] != '\n' && text[i] != '\r')
                    {
                        i++;
                    }
                    i--;// 保留换行
                }
                else if (c == '/' && next == '*')
                {
                    int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? text.Length : end + 1;
                    sb.Append(' ');
                }
                else
                {
                    if (c == '"' || c == '\'')
                    {
                        quote = c;
                    }
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
        #endregion
    }
}
