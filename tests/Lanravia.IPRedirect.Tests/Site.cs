// 用 README 的启动脚本 stubs/start 在空闲端口启动替身站点，测试结束后停止；测试只经 HTTP。
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Lanravia.IPRedirect.Tests
{
    /// <summary>
    /// Runs one stub site as a child process on a free port and talks to it only over HTTP;
    /// construction blocks until the list page answers.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Found by walking up from the test binaries until a directory holds stubs/start.
        /// </summary>
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);
        public static string LogFile => Path.Combine(Root, "stubs", "Site", "App_Data", "log.txt");

        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        readonly HttpClient client;

        static string FindRoot(string dir)
        {
            // TrimEnd removes the base directory's trailing slash, so each GetDirectoryName call
            // drops a whole directory.
            return File.Exists(Path.Combine(dir, "stubs", "start")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        public Site(string router)
        {
            // Port 0 lets the system pick a free port; the listener stops at once so the site can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var start = new ProcessStartInfo(Path.Combine(Root, "stubs", "start"), port.ToString()) { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["IPRedirectRouter"] = router;
            process = Process.Start(start);
            // Output events arrive on other threads, hence the lock; the text is used only in the
            // startup error.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Redirects are not followed, so Visit can read the Found status and its Location
            // header.
            client = new HttpClient(new HttpClientHandler() { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:" + port) };
            var timer = Stopwatch.StartNew();
            // Get gives null while nothing listens yet; polling throws if the process exits or 5
            // minutes pass.
            while (Get("/IPRedirect_Manager/IPRedirectListList?webId=1")?.StatusCode != HttpStatusCode.OK)
            {
                if (process.HasExited || timer.Elapsed > TimeSpan.FromMinutes(5))
                {
                    throw new Exception("site did not start:\n" + output);
                }
                Thread.Sleep(500);
            }
        }

        public HttpResponseMessage Get(string path, string ip = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (ip != null)
            {
                request.Headers.Add("X-Forwarded-For", ip);
            }
            try
            {
                return client.Send(request);
            }
            catch (HttpRequestException)
            {
                // Only HttpRequestException, such as a refused connection, becomes null, which the
                // startup poll relies on.
                return null;
            }
        }

        public string Html(string path)
        {
            return Get(path).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// 访客打开首页，返回跳转到的路径
        /// </summary>
        public string Visit(string ip)
        {
            var response = Get("/", ip);
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // Location may be relative; resolving it against BaseAddress and taking AbsolutePath
            // returns only the path.
            return new Uri(client.BaseAddress, response.Headers.Location).AbsolutePath;
        }

        public JsonElement Post(string action, params (string, string)[] fields)
        {
            return PostFrom("127.0.0.1", action, fields);
        }

        public JsonElement PostFrom(string ip, string action, params (string, string)[] fields)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/IPRedirect_ApiManager/" + action + "?webId=1")
            {
                Content = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))
            };
            request.Headers.Add("X-Forwarded-For", ip);
            return JsonDocument.Parse(client.Send(request).Content.ReadAsStringAsync().Result).RootElement;
        }

        public JsonElement List(string title, int page = 1, int rp = 2000)
        {
            var re = Post("IPRedirectListList", ("page", page.ToString()), ("rp", rp.ToString()), ("Title", title));
            Assert.True(re.GetProperty("success").GetBoolean());
            // Content holds the grid as a JSON string, so it is parsed a second time to reach
            // total and rows.
            return JsonDocument.Parse(re.GetProperty("content").GetString()).RootElement;
        }

        public List<JsonElement> Rows(string title)
        {
            return List(title).GetProperty("rows").EnumerateArray().Select(r => r.GetProperty("cell")).ToList();
        }

        public long Add(string title, string isoCodes, string url, bool status = true, string sortTime = "2020-01-01 00:00:00")
        {
            var re = Post("IPRedirectListAdd", ("Title", title), ("IsoCodes", isoCodes), ("RedirectUrl", url), ("Status", status.ToString()), ("SortTime", sortTime));
            Assert.True(re.GetProperty("success").GetBoolean(), re.ToString());
            // The ID is looked up by title, so the title filter must match exactly one row, or
            // Single throws.
            return Rows(title).Single().GetProperty("ID").GetInt64();
        }

        public void Clear()
        {
            // An empty title filter lists every rule; with none, an empty id list is posted, and
            // the reply is not checked.
            Post("IPRedirectListDelete", ("id", string.Join(",", Rows("").Select(r => r.GetProperty("ID").GetInt64()))));
        }

        public void Dispose()
        {
            // Kill with no signal option sends SIGTERM, and the test then waits up to 30 seconds
            // for the stub to end.
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit(30000);
        }
    }

    /// <summary>
    /// 两个站点，各用一种跳转器
    /// </summary>
    public class Sites : IDisposable
    {
        /// <summary>
        /// Both sites start when the fixture is built and are shared by every test of the class
        /// using it.
        /// </summary>
        public readonly Site Data = new Site("DataIPRedirectRouter");
        public readonly Site Api = new Site("APIIPRedirectRouter");

        public void Dispose()
        {
            Data.Dispose();
            Api.Dispose();
        }
    }
}
