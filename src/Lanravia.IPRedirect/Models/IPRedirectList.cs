using System;

namespace Lanravia.Models
{
    /// <summary>
    /// One redirect rule. IsoCodes holds comma-separated codes such as "CN,US". Matching is exact
    /// and case-sensitive, so "CN, US" never matches "US".
    /// </summary>
    [System.Serializable]
    public class IPRedirectList : Lanravia.IModels
    {
        public long ID { get; set; }
        ///<summary>
        /// 状态（Y/N）
        ///</summary>
        public bool Status { get; set; }
        ///<summary>
        /// 标题
        ///</summary>
        public string Title { get; set; } = string.Empty;
        ///<summary>
        /// ISO代码，为空时都进入跳转
        ///</summary>
        public string IsoCodes { get; set; } = string.Empty;
        ///<summary>
        /// 跳转URL
        ///</summary>
        public string RedirectUrl { get; set; } = string.Empty;
        ///<summary>
        /// 排序时间
        ///</summary>
        public DateTime SortTime { get; set; } = TimeHelper.Now;
        ///<summary>
        /// 添加时间
        ///</summary>
        public DateTime AddTime { get; set; } = TimeHelper.Now;
        ///<summary>
        /// 添加IP
        ///</summary>
        public string AddIp { get; set; } = string.Empty;
        ///<summary>
        /// 更新时间
        ///</summary>
        public DateTime LastTime { get; set; } = TimeHelper.Now;
        ///<summary>
        /// 更新IP
        ///</summary>
        public string LastIp { get; set; } = string.Empty;
    }
}
