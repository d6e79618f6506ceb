/*
 * The folders Willow writes to: the image folder under TempPath (ImageOpt saves there) and the
 * current user's folder under NetPath (read when the user is not the local one).
 */
using System;
using System.IO;

namespace QualeTor
{
    class UserData
    {
        private static string m_ImagePath = string.Empty;
        /// <summary>
        /// 图片优化时保存图片的目录（不带结尾的 \）
        /// </summary>
        public static string ImagePath
        {
            get { return m_ImagePath; }
        }

        /// <summary>
        /// 按 TempPath 建好要写入的目录
        /// </summary>
        internal static void InitPath()
        {
            m_ImagePath = string.Format(@"{0}Image", Config.GetPath("TempPath"));
            if (!Directory.Exists(m_ImagePath))
            {
                Directory.CreateDirectory(m_ImagePath);
            }
        }

        /// <summary>
        /// 当前用户在 NetPath 下的目录，带结尾的 \
        /// </summary>
        internal static string GetUserPath()
        {
            return string.Format(@"{0}{1}\", Config.GetPath("NetPath"), DataHandle.CurUserName);
        }

        /// <summary>
        /// 当前用户的 data.xml 所在目录
        /// </summary>
        internal static string GetUserDataPath()
        {
            return GetUserPath();
        }
    }
}
