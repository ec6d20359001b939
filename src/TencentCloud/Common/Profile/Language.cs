namespace TencentCloud.Common.Profile
{
    /// <summary>
    /// 接口支持的语言
    /// 默认为 Language.DEFAULT
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// 中文
        /// </summary>
        DEFAULT = 0,
        
        /// <summary>
        /// 英文
        /// </summary>
        EN_US,

        /// <summary>
        /// 中文（一般情况下与默认模式一致）
        /// </summary>
        ZH_CN,
    }
}
