// Lanravia CMS 的替身（stand-in）：后台页面与接口的基类、管理员（不重建登录，只有站点设置中的一位管理员）、操作日志，以及站点的启动和首页。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace Lanravia
{
    #region 站点
    public class WebInfo
    {
        public long ID { get; set; }
        public string Language { get; set; } = "zh-CN";
        public string ListSearchTranslate { get; }
        public string ListButtonTranslate { get; }
        public string ListGridTranslate { get; }
        public string AlertTranslate { get; }
        public string AddEditTranslate { get; }
    }
    public static class WebInfoManager
    {
        /// <summary>
        /// 只认站点设置中的 WebId
        /// </summary>
        public static WebInfo GetModelbyCacheId(long webId)
        {
            return webId.ToString() == MyExtensions.Setting("WebId") ? new WebInfo() { ID = webId } : null;
        }
        public static bool Check404(WebInfo model)
        {
            return model != null;
        }
    }

    public class ListModel
    {
        public ListModel(WebInfo web, string title, string keywords, string description)
        {
            Web = web;
            Title = title;
        }
        public WebInfo Web { get; }
        public string Title { get; }
        public IHtmlString Content { get; set; }
        public IHtmlString ScriptCss { get; set; }
        public string GetSysUrl(string page)
        {
            return "/Manager/" + page + "?webId=" + Web.ID;
        }
    }
    public class AddModel : ListModel
    {
        public AddModel(WebInfo web, string title, string keywords, string description) : base(web, title, keywords, description)
        {
        }
        public IHtmlString FormItemList { get; set; }
    }
    #endregion

    #region 请求参数
    public static class GetHelper
    {
        public static long GetLong(string name, long defaultValue)
        {
            return long.TryParse(HttpContext.Current.Request.QueryString[name], out long value) ? value : defaultValue;
        }
    }
    public static class PostHelper
    {
        static string Get(string name)
        {
            return HttpContext.Current.Request.Form[name];
        }
        public static int GetInt(string name, int defaultValue)
        {
            return int.TryParse(Get(name), out int value) ? value : defaultValue;
        }
        public static long GetLong(string name, long defaultValue)
        {
            return long.TryParse(Get(name), out long value) ? value : defaultValue;
        }
        public static bool GetBool(string name, bool defaultValue)
        {
            return bool.TryParse(Get(name), out bool value) ? value : defaultValue;
        }
        public static List<long> GetLongList(string name, char separator)
        {
            return (Get(name) ?? "").Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
        }
    }
    #endregion

    #region 管理员与权限
    public class AdminModel
    {
        public long ID { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
    }
    public class PermissionsAdmin
    {
        public AdminModel UserModel { get; set; }
    }
    public static class AuthorizeIHelper
    {
        /// <summary>
        /// 站点设置中的唯一管理员
        /// </summary>
        public static T GetPrincipal<T>() where T : PermissionsAdmin, new()
        {
            return new T() { UserModel = new AdminModel() { ID = long.Parse(MyExtensions.Setting("AdminId")), UserName = MyExtensions.Setting("AdminUserName"), Name = MyExtensions.Setting("AdminName") } };
        }
    }
    public static class AdminHelper
    {
        /// <summary>
        /// 唯一管理员拥有全部菜单
        /// </summary>
        public static ResultModel CheckMenus(AdminModel admin, string menu)
        {
            return new ResultModel(menu).Set(admin != null, 0, "");
        }
        internal static bool Allowed(string menu)
        {
            return CheckMenus(AuthorizeIHelper.GetPrincipal<PermissionsAdmin>().UserModel, menu).success;
        }
    }
    public class PageAdminValidateAttribute : System.Web.Mvc.ActionFilterAttribute
    {
        readonly string menu;
        public PageAdminValidateAttribute(string menu)
        {
            this.menu = menu;
        }
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (!AdminHelper.Allowed(menu))
            {
                filterContext.Result = new HttpStatusCodeResult(403);
            }
        }
    }
    public class ApiAdminValidateAttribute : System.Web.Http.Filters.ActionFilterAttribute
    {
        readonly string menu;
        public ApiAdminValidateAttribute(string menu)
        {
            this.menu = menu;
        }
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            if (!AdminHelper.Allowed(menu))
            {
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }
    }
    public abstract class ManagerDefaultController : Controller
    {
    }
    public abstract class MyApiController : ApiController
    {
    }

    public static class PermissionsLogManager
    {
        /// <summary>
        /// 各扩展以 IPermissionsLogType.RegistTo 登记的日志类型名称
        /// </summary>
        static readonly Lazy<Dictionary<string, string>> names = new Lazy<Dictionary<string, string>>(() => MyExtensions.BinInstances<IPermissionsLogType>().SelectMany(m => m.RegistTo()).ToDictionary(m => m.Key, m => m.Value));

        public static void Insert(System.Enum type, long adminId, string userName, string name, string message, object data)
        {
            LogHelper.Write("【" + names.Value[type.ToString()] + "】" + userName + "(" + name + ", ID:" + adminId + ") " + message + " " + data.ToJsonString());
        }
    }
    #endregion

    #region 站点启动与首页
    public class Global : HttpApplication
    {
        static List<IGlobalRegister> registers;

        protected void Application_Start(object sender, EventArgs e)
        {
            RouteTable.Routes.MapHttpRoute("api", "api/{controller}/{action}");
            RouteTable.Routes.MapRoute("default", "{controller}/{action}", new { controller = "Home", action = "Index" });
            registers = MyExtensions.BinInstances<IGlobalRegister>().ToList();
            registers.ForEach(m => m.Application_Start(sender, e));
        }
        protected void Application_End(object sender, EventArgs e)
        {
            registers.ForEach(m => m.Application_End(sender, e));
        }
    }

    public class HomeController : Controller
    {
        /// <summary>
        /// 设置 IPRedirectRouter 指定的跳转器
        /// </summary>
        static readonly Lazy<IIPRedirectRouter> router = new Lazy<IIPRedirectRouter>(() => MyExtensions.BinInstances<IIPRedirectRouter>().First(m => m.GetType().Name == MyExtensions.Setting("IPRedirectRouter")));

        public ActionResult Index()
        {
            return Redirect(router.Value.GetIPRedirectUrl());
        }
    }
    #endregion
}
