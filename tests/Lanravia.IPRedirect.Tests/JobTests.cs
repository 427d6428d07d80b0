// 每个工作一个测试，经启动的站点：后台页面与接口，以及访客跳转。
using System.Net;
using System.Text.Json;

namespace Lanravia.IPRedirect.Tests
{
    /// <summary>
    /// Every test shares the fixture's two started sites, so each test tags its rules with a fresh
    /// title prefix and reads back only rows whose title matches it.
    /// </summary>
    public class JobTests : IClassFixture<Sites>
    {
        readonly Sites sites;
        readonly Site site;

        public JobTests(Sites sites)
        {
            this.sites = sites;
            site = sites.Data;
        }

        /// <summary>
        /// Returns "t" plus the first 10 hex digits of a new Guid, 11 characters in all, so one
        /// test's rules stay out of another test's filtered lists.
        /// </summary>
        static string Unique()
        {
            return "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// A refusal is a JSON reply whose success is false and whose showMessage equals the
        /// expected text exactly.
        /// </summary>
        static void AssertRefused(JsonElement re, string message)
        {
            Assert.False(re.GetProperty("success").GetBoolean());
            Assert.Equal(message, re.GetProperty("showMessage").GetString());
        }

        /// <summary>
        /// JsonElement.ToString gives a string's value, a number's raw text, and "True" or "False"
        /// for booleans, so cells compare as text whatever JSON kind the server sent.
        /// </summary>
        static string Text(JsonElement cell, string name)
        {
            return cell.GetProperty(name).ToString();
        }

        #region 后台
        [Fact]
        public void ListPage_ShowsTheGrid_UnknownWebIdIs404()
        {
            string html = site.Html("/IPRedirect_Manager/IPRedirectListList?webId=1");
            foreach (string text in new[] { ">名称<", ">ISO代码<", ">跳转地址<", ">状态<", ">上移<", ">下移<", ">修改<", ">添加<", ">删除<", "name=\"Title\"", "/Scripts/manager.js" })
            {
                Assert.Contains(text, html);
            }
            // Only webId 1 exists on the stub site; any other webId must give 404 rather than an
            // empty grid.
            Assert.Equal(HttpStatusCode.NotFound, site.Get("/IPRedirect_Manager/IPRedirectListList?webId=2").StatusCode);
        }

        [Fact]
        public void ListApi_MatchesTheTitle_OldestFirst_WithTheTotalOfAllMatches()
        {
            string t = Unique();
            // The rules are added out of time order, and a is disabled, so the assertions show the
            // list is sorted by SortTime rather than by insertion.
            site.Add(t + "c", "", "/c", sortTime: "2020-01-03 00:00:00");
            long a = site.Add(t + "a", "", "/a", false, "2020-01-01 00:00:00");
            site.Add(t + "b", "", "/b", sortTime: "2020-01-02 00:00:00");

            // Page 1 holds 2 rows; total still counts all 3 matches, and page 2 holds the one
            // remaining row.
            var first = site.List(t, 1, 2);
            Assert.Equal(3, first.GetProperty("total").GetInt64());
            var rows = first.GetProperty("rows").EnumerateArray().Select(r => r.GetProperty("cell")).ToList();
            Assert.Equal(new[] { t + "a", t + "b" }, rows.Select(c => Text(c, "Title")));
            Assert.Equal(new[] { t + "c" }, site.List(t, 2, 2).GetProperty("rows").EnumerateArray().Select(r => Text(r.GetProperty("cell"), "Title")));
            //每格由列的 GridServiceFun 算出
            Assert.Equal(a.ToString(), Text(rows[0], "Edit_ID"));
            Assert.Equal("False", Text(rows[0], "Status"));
            Assert.Equal("2020-01-01 00:00:00", Text(rows[0], "SortTime"));
            // As the oldest row of the filtered list, a can move down but not up.
            Assert.Equal("True", Text(rows[0], "Edit_moveDown"));
            Assert.Equal("False", Text(rows[0], "Edit_moveUp"));
        }

        [Fact]
        public void AddPageAndApi_StoreTheRule_AndLogTheOperation()
        {
            string html = site.Html("/IPRedirect_Manager/IPRedirectListAdd?webId=1");
            foreach (string text in new[] { "/api/IPRedirect_ApiManager/IPRedirectListAdd", "name=\"Title\"", "name=\"IsoCodes\" value=\"US\"", "name=\"IsoCodes\" value=\"CN\"", "name=\"RedirectUrl\"", "name=\"Status\"", "name=\"SortTime\"" })
            {
                Assert.Contains(text, html);
            }

            string t = Unique();
            // IsoCodes is sent twice, and the X-Forwarded-For address given here is what lastIp
            // must record.
            var re = site.PostFrom("203.0.113.9", "IPRedirectListAdd", ("Title", t), ("IsoCodes", "US"), ("IsoCodes", "CN"), ("RedirectUrl", "https://us.example/"), ("Status", "true"), ("SortTime", "2021-05-06 07:08:09"));
            Assert.True(re.GetProperty("success").GetBoolean(), re.ToString());
            var cell = site.Rows(t).Single();
            // The repeated IsoCodes values are stored joined by a comma, in the order posted.
            Assert.Equal("US,CN", Text(cell, "IsoCodes"));
            Assert.Equal("https://us.example/", Text(cell, "RedirectUrl"));
            Assert.Equal("True", Text(cell, "Status"));
            Assert.Equal("2021-05-06 07:08:09", Text(cell, "SortTime"));
            Assert.Equal("203.0.113.9", Text(cell, "lastIp"));

            // The operation log is a text file in the stub site's App_Data, and exactly one line
            // must name this title.
            string line = File.ReadAllLines(Site.LogFile).Single(l => l.Contains("成功添加IP跳转信息管理[" + t + "]"));
            Assert.Contains("【IP跳转管理】admin(管理员", line);
        }

        [Fact]
        public void AddApi_RefusesBadFields_WithTheCodesOwnMessages()
        {
            string t = Unique();
            // An empty title and one of 11 + 100 = 111 characters both give the same length
            // message.
            AssertRefused(site.Post("IPRedirectListAdd", ("Title", ""), ("RedirectUrl", "/a")), "标题请输入100字符以内");
            AssertRefused(site.Post("IPRedirectListAdd", ("Title", t + new string('x', 100)), ("RedirectUrl", "/a")), "标题请输入100字符以内");
            AssertRefused(site.Post("IPRedirectListAdd", ("Title", t), ("RedirectUrl", "www.example.com")), "跳转地址必须是绝对地址！");
            // 334 two-letter codes joined by 333 commas make 668 + 333 = 1001 characters, one over
            // the limit.
            AssertRefused(site.Post("IPRedirectListAdd", ("Title", t), ("IsoCodes", string.Join(",", Enumerable.Repeat("US", 334))), ("RedirectUrl", "/a")), "单条信息选择的区域总长度不能超过1000字符！");
            // Filter t also matches the over-long title, so an empty result shows that none of the
            // four posts stored a rule.
            Assert.Empty(site.Rows(t));
        }

        [Fact]
        public void EditPageAndApi_ChangeTheRule_UnknownIdIsRefused()
        {
            string t = Unique();
            long id = site.Add(t, "GB", "/gb");
            string html = site.Html("/IPRedirect_Manager/IPRedirectListEdit?webId=1&id=" + id);
            foreach (string text in new[] { "/api/IPRedirect_ApiManager/IPRedirectListEdit", "name=\"id\" value=\"" + id + "\"", "value=\"" + t + "\"", "value=\"GB\" checked", "value=\"/gb\"" })
            {
                Assert.Contains(text, html);
            }
            // Id 0 matches no rule, and the page answers with a script alert instead of a form.
            Assert.Contains("Alert('未找到该信息！'", site.Html("/IPRedirect_Manager/IPRedirectListEdit?webId=1&id=0"));

            // Status is left out, as with an unchecked box, and the rule is expected to end up
            // disabled.
            var re = site.Post("IPRedirectListEdit", ("id", id.ToString()), ("Title", t + "x"), ("IsoCodes", "FR"), ("RedirectUrl", "/fr"));
            Assert.True(re.GetProperty("success").GetBoolean(), re.ToString());
            var cell = site.Rows(t).Single();
            Assert.Equal(t + "x", Text(cell, "Title"));
            Assert.Equal("FR", Text(cell, "IsoCodes"));
            Assert.Equal("/fr", Text(cell, "RedirectUrl"));
            Assert.Equal("False", Text(cell, "Status"));

            AssertRefused(site.Post("IPRedirectListEdit", ("id", "987654"), ("Title", t), ("RedirectUrl", "/x")), "未找到该信息！");
        }

        [Fact]
        public void DeleteApi_RemovesTheChosenRules_NoIdIsRefused()
        {
            string t = Unique();
            long a = site.Add(t + "a", "", "/a"), b = site.Add(t + "b", "", "/b");
            site.Add(t + "c", "", "/c");
            // Ids go as one comma-separated value; only a and b are named, so c must remain.
            Assert.True(site.Post("IPRedirectListDelete", ("id", a + "," + b)).GetProperty("success").GetBoolean());
            Assert.Equal(new[] { t + "c" }, site.Rows(t).Select(c => Text(c, "Title")));
            AssertRefused(site.Post("IPRedirectListDelete", ("id", "")), "请选择要操作的信息");
        }

        [Fact]
        public void StatusApi_SwitchesTheRule()
        {
            string t = Unique();
            long id = site.Add(t, "", "/a");
            Assert.True(site.Post("IPRedirectListStatus", ("id", id.ToString()), ("status", "false")).GetProperty("success").GetBoolean());
            Assert.Equal("False", Text(site.Rows(t).Single(), "Status"));
        }

        [Fact]
        public void MoveApi_SwapsWithTheNeighbourOfTheFilteredList()
        {
            string t = Unique();
            long a = site.Add(t + "a", "", "/a", sortTime: "2020-01-01 00:00:00");
            // This rule lies between a and b by time but under another title, so the filtered move
            // must skip it.
            site.Add(Unique(), "", "/other", sortTime: "2020-01-01 12:00:00");
            site.Add(t + "b", "", "/b", sortTime: "2020-01-02 00:00:00");
            long c = site.Add(t + "c", "", "/c", sortTime: "2020-01-03 00:00:00");
            // Each row becomes its title suffix plus the day of its SortTime: Substring(8, 2) of
            // "2020-01-02 00:00:00" is "02", so "b02" means rule b on day 2.
            Func<string[]> order = () => site.Rows(t).Select(m => Text(m, "Title").Substring(t.Length) + Text(m, "SortTime").Substring(8, 2)).ToArray();

            // Move true sends a later: a and b swap sort times, giving b01, a02, c03.
            site.Post("IPRedirectListMove", ("id", a.ToString()), ("move", "true"), ("Title", t));
            Assert.Equal(new[] { "b01", "a02", "c03" }, order());
            //已在末尾：不变
            site.Post("IPRedirectListMove", ("id", c.ToString()), ("move", "true"), ("Title", t));
            Assert.Equal(new[] { "b01", "a02", "c03" }, order());
            // Move false sends c earlier, swapping times with its filtered neighbour a.
            site.Post("IPRedirectListMove", ("id", c.ToString()), ("move", "false"), ("Title", t));
            Assert.Equal(new[] { "b01", "c02", "a03" }, order());

            //排序时间相同：移一秒
            string u = Unique();
            // d and e share one SortTime, so swapping times would change nothing; d is expected to
            // land one second later instead.
            long d = site.Add(u + "d", "", "/d", sortTime: "2020-02-01 00:00:00");
            site.Add(u + "e", "", "/e", sortTime: "2020-02-01 00:00:00");
            site.Post("IPRedirectListMove", ("id", d.ToString()), ("move", "true"), ("Title", u));
            Assert.Equal(new[] { "2020-02-01 00:00:00", "2020-02-01 00:00:01" }, site.Rows(u).Select(m => Text(m, "SortTime")));
            // Rows come oldest first, so d at index 1 means it now follows e.
            Assert.Equal(u + "d", Text(site.Rows(u)[1], "Title"));
        }

        [Fact]
        public void ResetOrderApi_SpacesTheChosenRulesOneSecondApart_GoneIdsAreRefused()
        {
            string t = Unique();
            long a = site.Add(t + "a", "", "/a", sortTime: "2020-01-01 00:00:00");
            long b = site.Add(t + "b", "", "/b", sortTime: "2020-01-01 00:00:00");
            long c = site.Add(t + "c", "", "/c", sortTime: "2020-03-01 00:00:00");
            // Ids are posted as c, a, b, yet the expected order is a, b, c, so the posted order
            // does not set the new order.
            var re = site.Post("IPRedirectListResetOrder", ("id", c + "," + a + "," + b));
            Assert.True(re.GetProperty("success").GetBoolean(), re.ToString());
            var rows = site.Rows(t);
            Assert.Equal(new[] { t + "a", t + "b", t + "c" }, rows.Select(m => Text(m, "Title")));
            var times = rows.Select(m => DateTime.Parse(Text(m, "SortTime"))).ToList();
            Assert.Equal(TimeSpan.FromSeconds(1), times[1] - times[0]);
            Assert.Equal(TimeSpan.FromSeconds(1), times[2] - times[1]);

            // A single id that no longer exists makes the whole request fail.
            AssertRefused(site.Post("IPRedirectListResetOrder", ("id", a + ",987654")), "部分信息已更改，请刷新后再试！");
        }
        #endregion

        #region 访客跳转
        [Theory]
        [InlineData("DataIPRedirectRouter")]
        [InlineData("APIIPRedirectRouter")]
        public void HomePage_SendsTheVisitorWhereTheRouterSays(string router)
        {
            // Each router runs in its own site, so the theory checks both routers against the same
            // rules.
            var visited = router == "DataIPRedirectRouter" ? sites.Data : sites.Api;
            // Clear removes every rule of that site; with none left, the visitor goes to
            // /default.html.
            visited.Clear();
            Assert.Equal("/default.html", visited.Visit("8.8.8.8"));

            // The rule all names no region, us names CA and US, us-later names only US with a
            // later time, and gb starts disabled.
            visited.Add("all", "", "/all", sortTime: "2020-01-01 00:00:00");
            visited.Add("us", "CA,US", "/us", sortTime: "2020-01-02 00:00:00");
            visited.Add("us-later", "US", "/us-later", sortTime: "2020-01-03 00:00:00");
            long gb = visited.Add("gb", "GB", "/gb", false, "2020-01-01 00:00:00");

            // The expected rule is us, not all, even though all sorts earlier, and not us-later,
            // which sorts later.
            Assert.Equal("/us", visited.Visit("8.8.8.8"));
            // For an address whose region no rule names, the rule with no region applies.
            Assert.Equal("/all", visited.Visit("114.114.114.114"));
            Assert.Equal("/all", visited.Visit("81.2.69.142"));
            //后台的改动立即生效
            visited.Post("IPRedirectListStatus", ("id", gb.ToString()), ("status", "true"));
            // Once enabled, gb applies to the same address that fell back to all before.
            Assert.Equal("/gb", visited.Visit("81.2.69.142"));
        }
        #endregion
    }
}
