using System.Text;
using System.IO;

namespace QualeTor
{
    public enum AddRuleType
    {
        /// <summary>
        /// 增加URL
        /// </summary>
        URL = 0,
        /// <summary>
        /// 增加文件目录
        /// </summary>
        File = 1
    }

    public enum MenuActionType
    {
        None = 0,
        /// <summary>
        /// 编辑路径信息
        /// </summary>
        EditProject = 1,
        /// <summary>
        /// 删除路径信息
        /// </summary>
        DeleteProject = 2,
        /// <summary>
        /// 增加路径信息
        /// </summary>
        AddProject = 3,
        /// <summary>
        /// 复制路径数据
        /// </summary>
        CopyProject = 4,
        /// <summary>
        /// 粘贴路径数据
        /// </summary>
        PasteProject = 5,
        /// <summary>
        /// 导出资源列表
        /// </summary>
        ExportProject = 6,
        /// <summary>
        /// 编辑资源信息
        /// </summary>
        EditRule = 7,
        /// <summary>
        /// 删除资源操作
        /// </summary>
        DeleteRule = 8,
        /// <summary>
        /// 增加资源操作
        /// </summary>
        AddRule = 9,
        /// <summary>
        /// 复制资源信息
        /// </summary>
        CopyRule = 10,
        /// <summary>
        /// 粘贴资源信息
        /// </summary>

        PasteRule = 11,
        /// <summary>
        /// 编辑资源信息
        /// </summary>
        EditHost = 12,
        /// <summary>
        /// 删除资源操作
        /// </summary>
        DeleteHost = 13,
        /// <summary>
        /// 增加资源操作
        /// </summary>
        AddHost = 14,
        /// <summary>
        /// 复制资源信息
        /// </summary>
        CopyHost = 15,
        /// <summary>
        /// 粘贴资源信息
        /// </summary>
        PasteHost = 16,
        /// <summary>
        /// 增加资源操作
        /// </summary>
        ManHost = 17,
        /// <summary>
        /// 编辑资源信息
        /// </summary>
        EditExten = 18,
        /// <summary>
        /// 删除资源操作
        /// </summary>
        DeleteExten = 19,
        /// <summary>
        /// 增加资源操作
        /// </summary>
        AddExten = 20,
        /// <summary>
        /// 复制资源信息
        /// </summary>
        CopyExten = 21,
        /// <summary>
        /// 粘贴资源信息
        /// </summary>
        PasteExten = 22,

        /// <summary>
        /// 弹出配置界面
        /// </summary>
        Config = 23,
        /// <summary>
        /// 显示关于
        /// </summary>
        About = 24
    }

    public enum DDType
    {
        #region 数据交换对象,注意参数顺序
        None = 0,
        DDProject = 1,//数据格式1
        DDRule = 2,//数据格式2
        DDHost = 3,//数据格式2
        DDExten = 4//数据格式2
        #endregion        
    }

    public enum ConfigKeyType
    {
        MinName = 0,
        FormatName = 1,
        Encoder = 2
    }
    public enum LevelRelationType
    {
        ResponseRule = 0,
        OverrideHost = 1,
        Extension = 2,
        Project = 3
    }

    internal enum FilterAnd
    {
        OR = 0,
        AND = 1
    }

    internal enum FilterMatch
    {
        MATCH = 0,
        NOMATCH = 1
    }

    internal enum FilterShow
    {
        HIDE = 0,
        HIGHLIGHT = 1,
        DISCARD = 2
    }
}
