/*
 * Runs the formatter scripts (Scripts\Willow\formatter\*.js) in Jint and calls their functions for
 * the sessions; one lock serves every caller, since a Jint engine takes one thread at a time.
 */
using System;
using System.IO;
using Jint;

namespace QualeTor
{
    class ScriptEngine
    {
        private readonly object m_Lock = new object();
        private Engine m_Engine = null;

        #region LoadJS
        /// <summary>
        /// 按文件名顺序加载格式化脚本（库文件 beautify*.js 在前，项目脚本 willow.js 在后）
        /// </summary>
        internal void LoadJS()
        {
            lock (m_Lock)
            {
                string[] files = Directory.GetFiles(Config.sFormatterPath, "*.js");
                Array.Sort(files, StringComparer.Ordinal);
                Engine engine = new Engine();
                engine.Execute("var window = this;");// 库文件把函数挂在 window 上
                foreach (string file in files)
                {
                    engine.Execute(File.ReadAllText(file));
                }
                m_Engine = engine;
            }
        }
        #endregion

        #region DoMethod
        /// <summary>
        /// 调用脚本函数 name（id 为会话号）；成功返回 true，result 为函数的返回值
        /// </summary>
        internal bool DoMethod(int id, string name, object[] args, out string result)
        {
            result = null;
            lock (m_Lock)
            {
                if (m_Engine == null)
                {
                    return false;
                }
                try
                {
                    result = m_Engine.Invoke(name, args).ToString();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        #endregion

        #region ClearScript
        internal void ClearScript()
        {
            lock (m_Lock)
            {
                m_Engine = null;
            }
        }
        #endregion
    }
}
