using System.Collections.Generic;

namespace Lanravia
{
    /// <summary>
    /// 国家IP信息
    /// </summary>
    [System.Serializable()]
    public class CountryInfo
    {
        /// <summary>
        /// 依照语言代码分类的国家名称
        /// </summary>
        public Dictionary<string, string> Names { get; set; }
        /// <summary>
        /// 持有者的GeoNameId。 <see href="http://www.geonames.org/">GeoNames</see>和MaxMind是两个独立的实体， 但是它们有持续的合作关系，同时这也导致了两个实体的IDs是重叠的。
        /// </summary>
        public long? GeoNameId { get; set; }
        /// <summary>
        /// 依照push_locale(),选择的地区文本
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// ISO 3166-2的两个大写字母做区域码
        /// </summary>
        public string IsoCode { get; set; }
        /// <summary>
        /// 地理位置精确度
        /// </summary>
        public int? Confidence { get; internal set; }
        /// <summary>
        /// 当此国在欧盟时为真
        /// </summary>
        public bool IsInEuropeanUnion { get; set; }
    }
}
