/*
 * Serves the admin JSON API for IP redirect records. It lists records with paging and a title
 * filter, and it adds, edits, deletes, reorders, moves and switches the status of records. Each
 * action builds a ResultModel, reads its input from posted values, hands the work to
 * IPRedirectListManager and returns the result through SetCurrentPostLang. The list, move and
 * status actions also bind a body model that carries Title. Each write action that reaches the
 * manager then writes an audit entry through PermissionsLogManager, always with the same log
 * category, carrying the signed-in admin's ID, user name and name. The trace text tells the
 * actions apart and ends with the manager's showMessage on failure. The form pages in
 * IPRedirect_ManagerController post to the Edit and Add actions here.
 */
using Lanravia;
using Lanravia.BLL;
using Lanravia.Enum;
using Lanravia.Models;
using MaxMind.Db;
using MaxMind.GeoIP2;
using MaxMind.GeoIP2.Responses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Routing;

namespace Lanravia.Controllers
{
    public class IPRedirect_ApiManagerController : MyApiController
    {
        /// <summary>
        /// Body model for the list, move and status actions; only Title is read, and only the list
        /// and move actions use it, as a substring filter.
        /// </summary>
        public class GetIPRedirectListListModel
        {
            public string Title { get; set; }
        }
        #region IP跳转信息管理

        /// <summary>
        /// 获取全部IP跳转信息管理
        /// </summary>
        [HttpPost]
        [ApiAdminValidateAttribute("IPRedirectListList")]
        [Description("获取IP跳转信息管理列表")]
        public ResultModel IPRedirectListList(long webId, [FromBody] GetIPRedirectListListModel model)
        {
            ResultModel resultModel = new ResultModel("IPRedirectListList");

            // Page number and page size come from the posted page and rp values, defaulting to 1
            // and 23.
            int page = PostHelper.GetInt("page", 1);
            int pageSize = PostHelper.GetInt("rp", 23);

            // A page below 1 is raised to 1, so page=0 and page=-3 both ask for the first page.
            if (page < 1)
            {
                page = 1;
            }
            // An out-of-range size is reset to 20, not to the 23 default: rp=0 or rp=5000 give 20,
            // a missing rp gives 23, and rp=2000 stays 2000.
            if (pageSize < 1 || pageSize > 2000)
            {
                pageSize = 20;
            }
            // Filled by GetAllList through its out parameter and passed to the grid JSON as the
            // total row count.
            long totalCount = 0;
            // The filter starts from MyExtensions.True so optional conditions can be chained with
            // And; with a blank or whitespace Title no condition is added.
            System.Linq.Expressions.Expression<Func<IPRedirectList, bool>> wherelambda = MyExtensions.True<IPRedirectList>();
            if (!string.IsNullOrWhiteSpace(model.Title))
            {
                // The lambda captures model.Title, so rows match when their Title contains the
                // whole submitted text, e.g. "cn" matches "cn-mirror" and "to-cn".
                wherelambda = wherelambda.And(li => li.Title.Contains(model.Title));
            }
            //新方式
            var mlist = IPRedirectListManager.GetAllList(pageSize, page, out totalCount, new Dictionary<System.Linq.Expressions.Expression<Func<IPRedirectList, object>>, bool>() { { m => m.SortTime, false }, { m => m.ID, false } }, wherelambda);

            // The rows fetched above, requested with sort keys SortTime then ID (each passed with
            // false), are turned into grid JSON together with the grid definition, the page and
            // the total count.
            resultModel.Set(true, 0, "获取数据成功！", SystemUIHelper.ToResultJson<IPRedirectList>(IPRedirectListManager.GetGrid(), page, totalCount, mlist), false);
            return resultModel.SetCurrentPostLang();

        }
        /// <summary>
        /// 编辑IP跳转信息管理
        /// </summary>
        [HttpPost]
        [ApiAdminValidateAttribute("IPRedirectListEdit")]
        [Description("编辑IP跳转信息管理")]
        public ResultModel IPRedirectListEdit(long webId)
        {
            ResultModel resultModel = new ResultModel("IPRedirectListEditAPI");
            // The signed-in admin principal is read up front because both the success and the
            // failure audit entries need its user fields.
            var authorize = AuthorizeIHelper.GetPrincipal<PermissionsAdmin>();

            IPRedirectList model = new IPRedirectList();

            // The record ID comes from the posted id value (0 if absent) and is set before the
            // form fields are copied in; the trace text built next carries this value.
            model.ID = PostHelper.GetLong("id", 0);
            string TraceLogName = "修改IP跳转信息管理[ID:" + model.ID + "]";

            // Copies posted fields into the model using the manager's form validator list, which
            // is the same GetFormValidator the edit page uses to render its form.
            UI.GetPostValue(model, IPRedirectListManager.GetFormValidator().formValidatorArray);

            // The manager's result replaces the one created above, so its success flag and
            // showMessage decide which audit entry is written and what the caller sees.
            resultModel = IPRedirectListManager.Update(model);
            if (resultModel.success)
            {
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, "成功" + TraceLogName, model);
                // On success the content is set to the literal text location.
                resultModel.content = "location";
            }
            else
            {
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, TraceLogName + "失败:" + resultModel.showMessage, model);
            }

            return resultModel.SetCurrentPostLang();

        }

        /// <summary>
        /// 添加IP跳转信息管理
        /// </summary>
        [HttpPost]
        [ApiAdminValidateAttribute("IPRedirectListAdd")]
        [Description("添加IP跳转信息管理")]
        public ResultModel IPRedirectListAdd(long webId)
        {
            ResultModel resultModel = new ResultModel("IPRedirectListAddAPI");
            var authorize = AuthorizeIHelper.GetPrincipal<PermissionsAdmin>();

            IPRedirectList model = new IPRedirectList();

            // Form values are copied before the trace text is built, so the trace can include the
            // submitted Title.
            UI.GetPostValue(model, IPRedirectListManager.GetFormValidator().formValidatorArray);

            string TraceLogName = "添加IP跳转信息管理[" + model.Title + "]";


            resultModel = IPRedirectListManager.Insert(model);
            if (resultModel.success)
            {
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, "成功" + TraceLogName, model);
                // Content becomes the fixed text ?lid= with nothing after the equals sign.
                resultModel.content = "?lid=" + "";//  添加成功指定URL
            }
            else
            {
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, TraceLogName + "失败:" + resultModel.showMessage, model);
            }

            return resultModel.SetCurrentPostLang();
        }

        /// <summary>
        /// 删除IP跳转信息管理
        /// </summary>
        [HttpPost]
        [ApiAdminValidateAttribute("IPRedirectListDelete")]
        [Description("删除IP跳转信息管理")]
        public ResultModel IPRedirectListDelete(long webId)
        {
            ResultModel resultModel = new ResultModel("IPRedirectListDeleteAPI");
            var authorize = AuthorizeIHelper.GetPrincipal<PermissionsAdmin>();

            // IDs are parsed from the comma-separated id value, e.g. id=3,7,9 gives [3, 7, 9].
            List<long> listId = PostHelper.GetLongList("id", ',');//一定包含ID，可以添加其他删除条件

            // A null or empty list stops here with code 10000, before the manager is called and
            // without an audit entry.
            if (listId == null || listId.Count == 0)
            {
                resultModel.Set(false, 10000, "请选择要操作的信息", null);
                return resultModel.SetCurrentPostLang();
            }

            string TraceLogName = "删除IP跳转信息管理[ID:" + listId.ToJsonString() + "]资料";

            resultModel = IPRedirectListManager.DeleteList(listId);
            if (resultModel.success)
            {
                // Both delete audit entries carry the ID list itself as payload rather than a
                // model.
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, "成功" + TraceLogName, listId);
                resultModel.content = "";
            }
            else
            {
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, TraceLogName + "失败:" + resultModel.showMessage, listId);
            }
            return resultModel.SetCurrentPostLang();
        }

        /// <summary>
        ///重置IP跳转信息排序
        /// </summary>
        [HttpPost]
        [ApiAdminValidateAttribute("IPRedirectListAdd")]
        [Description("重置IP跳转信息排序")]
        public ResultModel IPRedirectListResetOrder(long webId)
        {
            ResultModel resultModel = new ResultModel("IPRedirectListResetOrderAPI");
            var authorize = AuthorizeIHelper.GetPrincipal<PermissionsAdmin>();

            // The posted IDs go to ResetOrder as given; an empty selection returns code 10000 with
            // its own message and writes no audit entry.
            List<long> listId = PostHelper.GetLongList("id", ',');

            if (listId == null || listId.Count == 0)
            {
                resultModel.Set(false, 10000, "请选择要操作的IP跳转信息", null);
                return resultModel.SetCurrentPostLang();
            }

            string TraceLogName = "重置IP跳转信息排序[ID:" + listId.ToJsonString() + "]资料";

            resultModel = IPRedirectListManager.ResetOrder(listId);
            if (resultModel.success)
            {
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, "成功" + TraceLogName, listId);
                resultModel.content = "";
            }
            else
            {
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, TraceLogName + "失败:" + resultModel.showMessage, listId);
            }
            return resultModel.SetCurrentPostLang();
        }

        #region 跳转排序和切换状态

        /// <summary>
        /// 编辑IP跳转信息排序
        /// </summary>
        [HttpPost]
        [ApiAdminValidateAttribute("IPRedirectListEdit")]
        [Description("编辑IP跳转信息排序")]
        public ResultModel IPRedirectListMove(long webId, [FromBody] GetIPRedirectListListModel model)
        {
            ResultModel resultModel = new ResultModel("IPRedirectListEditAPI");
            var authorize = AuthorizeIHelper.GetPrincipal<PermissionsAdmin>();

            // Reads the record id (0 if absent) and the move flag, which is true when not posted.
            long id = PostHelper.GetLong("id", 0);
            bool move = PostHelper.GetBool("move", true);

            string TraceLogName = "修改IP跳转信息排序[ID:" + id + "]";

            // Builds the same optional Title filter as the list action and gives it to MoveOrderBy
            // along with the id and the flag.
            System.Linq.Expressions.Expression<Func<IPRedirectList, bool>> wherelambda = MyExtensions.True<IPRedirectList>();
            if (!string.IsNullOrWhiteSpace(model.Title))
            {
                wherelambda = wherelambda.And(li => li.Title.Contains(model.Title));
            }

            resultModel = IPRedirectListManager.MoveOrderBy(id, move, wherelambda);
            if (resultModel.success)
            {
                // Both audit entries carry the bound body model as payload; the id appears only in
                // the trace text.
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, "成功" + TraceLogName, model);
                resultModel.content = null;
            }
            else
            {
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, TraceLogName + "失败:" + resultModel.showMessage, model);
            }
            return resultModel.SetCurrentPostLang();

        }
        /// <summary>
        /// 编辑IP跳转信息状态
        /// </summary>
        [HttpPost]
        [ApiAdminValidateAttribute("IPRedirectListEdit")]
        [Description("编辑IP跳转信息状态")]
        public ResultModel IPRedirectListStatus(long webId, [FromBody] GetIPRedirectListListModel model)
        {
            ResultModel resultModel = new ResultModel("IPRedirectListEditAPI");
            var authorize = AuthorizeIHelper.GetPrincipal<PermissionsAdmin>();

            // The id defaults to 0, and the status value read below defaults to false, so a
            // request without status passes false to Status.
            long id = PostHelper.GetLong("id", 0);

            string TraceLogName = "修改IP跳转信息状态[ID:" + id + "]";

            resultModel = IPRedirectListManager.Status(id, PostHelper.GetBool("status", false));

            if (resultModel.success)
            {
                // The body model serves here only as the audit payload; its Title is not used by
                // this action.
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, "成功" + TraceLogName, model);
                resultModel.content = null;
            }
            else
            {
                PermissionsLogManager.Insert(PermissionsLogType.IPRedirectListLogType.IPRedirectListList, authorize.UserModel.ID, authorize.UserModel.UserName, authorize.UserModel.Name, TraceLogName + "失败:" + resultModel.showMessage, model);
            }
            return resultModel.SetCurrentPostLang();

        }
        #endregion

        #endregion

    }
}
