// Lanravia CMS 的替身（stand-in）：通用帮助类、接口与访客端（IP、地理位置、站点设置）。
using MaxMind.Db;
using MaxMind.GeoIP2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;

namespace Lanravia
{
    #region 接口
    public interface IModels
    {
    }
    public interface IIPRedirectRouter
    {
        string Title { get; }
        string GetIPRedirectUrl();
    }
    public interface IGlobalRegister
    {
        void Application_Start(object sender, EventArgs e);
        void Application_End(object sender, EventArgs e);
    }
    public interface IPermissionsLogType
    {
        MyDictionary<string, string> RegistTo();
    }
    public class MyDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
    #endregion

    #region 帮助类
    public static class TimeHelper
    {
        public static DateTime Now => DateTime.Now;
    }

    public static class CacheHelper
    {
        static readonly ConcurrentDictionary<string, object> cache = new ConcurrentDictionary<string, object>();
        public static T GetOrSet<T>(string key, Func<T> get)
        {
            return (T)cache.GetOrAdd(key, k => get());
        }
        public static void Remove(string key)
        {
            cache.TryRemove(key, out _);
        }
        public static void RemoveStart(string start)
        {
            foreach (string key in cache.Keys.Where(k => k.StartsWith(start)))
            {
                Remove(key);
            }
        }
    }

    public static class FileHelper
    {
        public static void EnsureParentDirectory(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
        }
    }

    public static class LogHelper
    {
        /// <summary>
        /// 日志写入站点的 App_Data/log.txt
        /// </summary>
        public static void Write(string message)
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "log.txt");
            lock (typeof(LogHelper))
            {
                FileHelper.EnsureParentDirectory(fileName);
                File.AppendAllText(fileName, TimeHelper.Now.FormatTime() + " " + message + Environment.NewLine);
            }
        }
    }

    public static class MyExtensions
    {
        public static Expression<Func<T, bool>> True<T>()
        {
            return m => true;
        }
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, Expression.Invoke(right, left.Parameters)), left.Parameters);
        }
        public static Dictionary<string, bool> AddProperty<T>(this Dictionary<string, bool> dic, Expression<Func<T, object>> property, bool isKey = false)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            dic.Add(((MemberExpression)body).Member.Name, isKey);
            return dic;
        }
        public static byte[] Lanravia_ToBytes(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
        public static string FormatTime(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }
        public static string ToJsonString(this object data)
        {
            return new JavaScriptSerializer().Serialize(data);
        }
        public static List<string> Lanravia_AddRangeOrCover(this List<string> list, IEnumerable<string> items)
        {
            list.AddRange(items.Except(list).ToList());
            return list;
        }

        /// <summary>
        /// bin 目录中各程序集里实现 T 的类的实例
        /// </summary>
        internal static IEnumerable<T> BinInstances<T>()
        {
            return Directory.GetFiles(HttpRuntime.BinDirectory, "*.dll")
                .Select(file => Assembly.Load(AssemblyName.GetAssemblyName(file)))
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(T).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t))
                .Select(t => (T)Activator.CreateInstance(t));
        }
        internal static string Setting(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? ConfigurationManager.AppSettings[name];
        }
    }
    #endregion

    #region 访客端
    public static class IPUrlHelper
    {
        public static string GetIP()
        {
            var request = HttpContext.Current.Request;
            string forwarded = request.Headers["X-Forwarded-For"];
            return string.IsNullOrWhiteSpace(forwarded) ? request.UserHostAddress : forwarded.Split(',')[0].Trim();
        }
    }

    public class QueryIPAddressResult
    {
        public string CountryCode { get; set; } = string.Empty;
    }

    /// <summary>
    /// 代替外部的IP地理位置服务：在站点的 App_Data/Country.mmdb 中查国家
    /// </summary>
    public static class IPAddressHelper
    {
        static readonly Lazy<DatabaseReader> reader = new Lazy<DatabaseReader>(() => new DatabaseReader(HttpContext.Current.Server.MapPath("~/App_Data/Country.mmdb"), FileAccessMode.MemoryMapped));

        public static QueryIPAddressResult GetAddressDataFromIP(string ip)
        {
            var result = new QueryIPAddressResult();
            if (reader.Value.TryCountry(ip, out var country))
            {
                result.CountryCode = country.Country.IsoCode ?? string.Empty;
            }
            return result;
        }
        public static Tuple<string> GetServiceIP()
        {
            var address = NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(a));
            return Tuple.Create(address?.ToString() ?? "127.0.0.1");
        }
    }

    public class WebConfig
    {
        public string DefaultPage { get; set; }
    }
    public static class WebConfigManager
    {
        public static WebConfig GetConfigByCache()
        {
            return CacheHelper.GetOrSet("WebConfig_", () => new WebConfig() { DefaultPage = MyExtensions.Setting("DefaultPage") });
        }
    }

    public class CountryModel
    {
        public string CountryCode { get; set; }
        public string title { get; set; }
    }
    public static class CountryManager
    {
        public static List<CountryModel> GetDictionary()
        {
            return CacheHelper.GetOrSet("CountryManager_", () => CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new RegionInfo(c.Name)).Where(r => r.TwoLetterISORegionName.Length == 2)
                .GroupBy(r => r.TwoLetterISORegionName).OrderBy(g => g.Key)
                .Select(g => new CountryModel() { CountryCode = g.Key, title = g.First().DisplayName }).ToList());
        }
    }
    #endregion
}
