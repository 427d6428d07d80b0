/*
 * Looks up a visitor's country in the local MaxMind GeoIP2 country database and copies the result
 * into the app's own CountryInfo model. Any lookup failure yields an empty CountryInfo instead of
 * an exception.
 */
using MaxMind.Db;
using MaxMind.GeoIP2;
using MaxMind.GeoIP2.Model;
using System;
using System.Linq;
using System.Web;

namespace Lanravia
{
    public class IPDataHelper
    {
        /// <summary>
        /// One memory-mapped reader is opened when the class is first used and is shared by all
        /// calls. Its path resolves through HttpContext.Current, so first use must happen during a
        /// request.
        /// </summary>
        static DatabaseReader reader = new DatabaseReader(HttpContext.Current.Server.MapPath("~/App_Data/Country.mmdb"), FileAccessMode.MemoryMapped);
        /// <summary>
        /// 将IP转换为国家地区信息
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static CountryInfo IPToCountry(string ip)
        {
            //获取请求者的国家
            try
            {
                Country country = reader.Country(ip)?.Country;
                if (country != null)
                {
                    return new CountryInfo()
                    {
                        Name = country.Name,
                        Names = country.Names.ToDictionary(x => x.Key, x => x.Value),
                        GeoNameId = country.GeoNameId,
                        IsoCode = country.IsoCode,
                        Confidence = country.Confidence,
                        IsInEuropeanUnion = country.IsInEuropeanUnion
                    };
                }
            }
            catch
            {
            }
            return new CountryInfo();
        }
    }
}
