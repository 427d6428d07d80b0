/*
 * At application start, copies every embedded resource named under Lanravia.IPRedirect.App_Data
 * and ending in .mmdb out to the App_Data folder beside the application. Application_End does
 * nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;


//IP跳转扩展安装时注入事件
namespace Lanravia
{
    public class IPRedirectGlobalRegister : IGlobalRegister
    {
        public void Application_Start(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // App_Data is resolved from the app domain's base directory, and
                    // CreateDirectory leaves an existing folder as it is.
                    string baseDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
                    //创建目录
                    Directory.CreateDirectory(baseDirectory);
                    //读取内嵌资源文件
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    var resouceList = assembly.GetManifestResourceNames().Where(name => name.StartsWith("Lanravia.IPRedirect.App_Data.") && name.EndsWith(".mmdb"));
                    foreach (string item in resouceList)
                    {
                        //删除命名空间前缀和文件后缀.mmdb
                        string path = item.Substring("Lanravia.IPRedirect.App_Data.".Length).Replace(".mmdb", "");
                        //将文件名的“.”替换成“\”得到相对路径
                        string fileName = Path.Combine(baseDirectory, path.Replace(".", @"\") + ".mmdb");
                        //确认父目录存在
                        FileHelper.EnsureParentDirectory(fileName);
                        //读出字节流并写文件
                        using (Stream stream = assembly.GetManifestResourceStream(item))
                        {
                            if (stream != null)
                            {
                                // WriteAllBytes replaces any file already at the path, so the
                                // extracted copy is rewritten on each start.
                                File.WriteAllBytes(fileName, stream.Lanravia_ToBytes());
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                LogHelper.Write("导出IP数据库失败：" + ex.Message);
                LogHelper.Write(ex.StackTrace);
            }
        }
        public void Application_End(object sender, EventArgs e)
        {
        }
    }
}
