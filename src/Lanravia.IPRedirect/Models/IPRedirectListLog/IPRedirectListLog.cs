/*
 * Registers one log type key, the string form of IPRedirectListLogType.IPRedirectListList, with
 * its display name for IP redirect management.
 */
using System;

namespace Lanravia.PermissionsLogType
{
    #region 日志详情类型

    /// <summary>
    /// IP跳转日志
    /// </summary>
    [Serializable]
    public class IPRedirectListLog : IPermissionsLogType
    {
        public MyDictionary<string, string> RegistTo()
        {
            var dic = new MyDictionary<string, string>();

            dic.Add(IPRedirectListLogType.IPRedirectListList.ToString(), "IP跳转管理");

            return dic;
        }
    }
    #endregion

}
