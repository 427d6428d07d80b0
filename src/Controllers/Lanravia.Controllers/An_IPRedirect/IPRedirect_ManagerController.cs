/*
 * Renders the admin HTML pages for IP redirect records: the list grid, the edit form and the add
 * form. Each action first loads the site's WebInfo by webId through the cached lookup and returns
 * an HTTP 404 when Check404 rejects it. It then fills a view model with translated markup and a
 * script block. That block starts with the GetInIframeScript output for the main URL and adds the
 * required scripts merged with those the grid or form asks for. The edit and add forms are set to
 * post to the matching actions of IPRedirect_ApiManager.
 */
using Lanravia.BLL;
using Lanravia.Enum;
using Lanravia.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Lanravia.Controllers
{
    public class IPRedirect_ManagerController : ManagerDefaultController
    {
        #region IP跳转信息管理
        /// <summary>
        /// 显示IP跳转信息管理
        /// </summary>
        [HttpGet]
        [PageAdminValidateAttribute("IPRedirectListList")]
        [Description("IP跳转信息管理列表")]
        public ActionResult IPRedirectListList(long webId)
        {
            // An ID whose site record fails Check404 gets a 404 before any view model is built.
            WebInfo model = WebInfoManager.GetModelbyCacheId(webId);
            if (!WebInfoManager.Check404(model))
            {
                return new HttpNotFoundResult();
            }

            ListModel viewModel = new ListModel(model, "IP跳转信息管理列表", "", "");

            // ToHtml returns a pair: Value is the grid markup placed in Content, and Key is the
            // grid's script list used on the next lines.
            var gridScript = SystemUIHelper.ToHtml(IPRedirectListManager.GetGrid().SetLanguage(model.Language, model.ListSearchTranslate, model.ListButtonTranslate, model.ListGridTranslate, model.AlertTranslate));
            viewModel.Content = new HtmlString(gridScript.Value);
            StringBuilder sb = new StringBuilder();
            sb.Append(Lanravia.ScriptHelper.GetInIframeScript(viewModel.GetSysUrl("main")));
            // AddRangeOrCover merges the grid's scripts into the required list, and GetScriptPath
            // turns the result into the script block appended after the iframe script.
            sb.Append(Lanravia.ScriptHelper.GetScriptPath(SystemUIHelper.GetRequiredScriptList(true).Lanravia_AddRangeOrCover(gridScript.Key)));

            viewModel.ScriptCss = new HtmlString(sb.ToString());

            // The list grid renders through the shared manager List view, with its markup and
            // scripts carried on the view model.
            return View("~/Views/Manager/List.cshtml", viewModel);

        }
        /// <summary>
        /// 编辑IP跳转信息管理
        /// </summary>
        [HttpGet]
        [PageAdminValidateAttribute("IPRedirectListEdit")]
        [Description("编辑IP跳转信息管理")]
        public ActionResult IPRedirectListEdit(long webId)
        {
            WebInfo model = WebInfoManager.GetModelbyCacheId(webId);
            if (!WebInfoManager.Check404(model))
            {
                return new HttpNotFoundResult();
            }

            AddModel viewModel = new AddModel(model, "编辑IP跳转信息管理", "", "");
            StringBuilder sb = new StringBuilder();

            sb.Append(Lanravia.ScriptHelper.GetInIframeScript(viewModel.GetSysUrl("main")));

            // The record is looked up by the id query value (0 if absent); the branches below
            // differ only in the bound model and the alert.
            IPRedirectList pm = IPRedirectListManager.GetModelbyId(GetHelper.GetLong("id", 0));
            if (pm != null)
            {
                long _lid = GetHelper.GetLong("lid", 0);
                // The form is bound to the found record and set to post to IPRedirect_ApiManager's
                // IPRedirectListEdit action with its translated labels.
                var _itemHtml = SystemUIHelper.ToSetHtml(IPRedirectListManager.GetFormValidator().SetPostFormValidator("IPRedirect_ApiManager", "IPRedirectListEdit", "", "", "", false).SetLanguage(model.Language, model.AddEditTranslate), pm);

                viewModel.FormItemList = new HtmlString(_itemHtml.Value);
                sb.Append(Lanravia.ScriptHelper.GetScriptPath(SystemUIHelper.GetRequiredScriptList(true).Lanravia_AddRangeOrCover(_itemHtml.Key)));
            }
            else
            {
                // When no record matches, an empty record still renders the same edit form.
                pm = new IPRedirectList();
                var _itemHtml = SystemUIHelper.ToSetHtml(IPRedirectListManager.GetFormValidator().SetPostFormValidator("IPRedirect_ApiManager", "IPRedirectListEdit", "", "", "", false).SetLanguage(model.Language, model.AddEditTranslate), pm);
                viewModel.FormItemList = new HtmlString(_itemHtml.Value);
                sb.Append(Lanravia.ScriptHelper.GetScriptPath(SystemUIHelper.GetRequiredScriptList(true).Lanravia_AddRangeOrCover(_itemHtml.Key)));

                // The error alert script is appended last, after the form scripts, followed by a
                // newline.
                sb.Append(ScriptHelper.GetJqueryScript("Alert('未找到该信息！',3,'back',false,'error',true);")+Environment.NewLine);

            }
            viewModel.ScriptCss = new HtmlString(sb.ToString());
            return View("~/Views/Manager/Add.cshtml", viewModel);

        }

        /// <summary>
        /// 添加IP跳转信息管理
        /// </summary>
        [HttpGet]
        [PageAdminValidateAttribute("IPRedirectListAdd")]
        [Description("添加IP跳转信息管理")]
        public ActionResult IPRedirectListAdd(long webId)
        {
            WebInfo model = WebInfoManager.GetModelbyCacheId(webId);
            if (!WebInfoManager.Check404(model))
            {
                return new HttpNotFoundResult();
            }

            AddModel viewModel = new AddModel(model, "添加IP跳转信息管理", "", "");
            StringBuilder sb = new StringBuilder();

            sb.Append(Lanravia.ScriptHelper.GetInIframeScript(viewModel.GetSysUrl("main")));

            long _lid = GetHelper.GetLong("lid", 0);

            // A new empty record yields the blank form, which posts to IPRedirectListAdd.
            IPRedirectList pm = new IPRedirectList();

            var _itemHtml = SystemUIHelper.ToSetHtml(IPRedirectListManager.GetFormValidator().SetPostFormValidator("IPRedirect_ApiManager", "IPRedirectListAdd", "", "", "", false).SetLanguage(model.Language, model.AddEditTranslate), pm);

            viewModel.FormItemList = new HtmlString(_itemHtml.Value);
            sb.Append(Lanravia.ScriptHelper.GetScriptPath(SystemUIHelper.GetRequiredScriptList(true).Lanravia_AddRangeOrCover(_itemHtml.Key)));


            viewModel.ScriptCss = new HtmlString(sb.ToString());
            // Add and edit pages share the manager Add view; only the bound model and the posting
            // action differ.
            return View("~/Views/Manager/Add.cshtml", viewModel);



        }
        #endregion
    }
}
