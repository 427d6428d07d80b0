// Lanravia CMS 的替身（stand-in）：表格、表单、校验与接口结果。页面上的行为由站点的 Scripts/manager.js 完成。
using Lanravia.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace Lanravia.Enum
{
    public enum DoNetControl { text, CheckBoxList, Switch, datetime }
    public enum FormValidType { choose }
    public enum GridColumnButtonType { post, Edit }
    public enum GridButtonType { Url, post }
}

namespace Lanravia
{
    public class ResultModel
    {
        public ResultModel(string command)
        {
            this.command = command;
        }
        public string command { get; set; }
        public bool success { get; set; }
        public int code { get; set; }
        public string showMessage { get; set; }
        public object content { get; set; }

        public ResultModel Set(string command)
        {
            this.command = command;
            return this;
        }
        public ResultModel Set(bool success, int code, string showMessage, object content = null, bool translate = true)
        {
            this.success = success;
            this.code = code;
            this.showMessage = showMessage;
            this.content = content;
            return this;
        }
        /// <summary>
        /// 替身只有一种语言
        /// </summary>
        public ResultModel SetCurrentPostLang()
        {
            return this;
        }
    }

    #region 表格
    public class GridServiceFun
    {
        public Func<object, object> Fun { get; private set; }
        public static GridServiceFun Creat<T>(Func<T, object> fun)
        {
            return new GridServiceFun() { Fun = m => fun((T)m) };
        }
    }

    public class GridColumn
    {
        public GridColumn(string title, string name, GridServiceFun fun, bool sortable, string align, int width)
        {
            Title = title;
            Name = name;
            Fun = fun;
            Style = "text-align:" + align + ";width:" + width + "px";
        }
        public string Title, Name, Style, Type = "text", Controller, Action, Css;
        public GridServiceFun Fun;
    }
    public class GridColumnSwitch : GridColumn
    {
        public GridColumnSwitch(string controller, string title, string name, GridServiceFun fun, string action) : base(title, name, fun, false, "center", 60)
        {
            Type = "Switch";
            Controller = "api/" + controller;
            Action = action;
        }
    }
    public class GridColumnButton : GridColumn
    {
        public GridColumnButton(string controller, GridColumnButtonType type, string title, string name, GridServiceFun fun, string css, string action, string tip, bool sortable, string align, int width) : base(title, name, fun, sortable, align, width)
        {
            Type = type.ToString();
            Controller = type == GridColumnButtonType.post ? "api/" + controller : controller;
            Action = action;
            Css = css;
        }
    }
    public class GridButton
    {
        public GridButton(string controller, GridButtonType type, string name, string title, string action, string css)
        {
            Type = type.ToString();
            Url = "/" + (type == GridButtonType.post ? "api/" : "") + controller + "/" + action;
            Title = title;
        }
        public string Type, Url, Title;
    }
    public class GridSearch
    {
        public GridSearch(DoNetControl control, bool required, string name, string title, string defaultValue, int width)
        {
            Name = name;
            Title = title;
            DefaultValue = defaultValue;
            Width = width;
        }
        public string Name, Title, DefaultValue;
        public int Width;
    }

    public class FlexiGrid
    {
        public string Url, Language;
        public bool UsePager;
        public List<GridColumn> Columns = new List<GridColumn>();
        public List<GridButton> Buttons = new List<GridButton>();
        public List<GridSearch> Searches = new List<GridSearch>();

        public FlexiGrid SetUsePager(bool usePager)
        {
            UsePager = usePager;
            return this;
        }
        public FlexiGrid AddGridColumn(GridColumn column)
        {
            Columns.Add(column);
            return this;
        }
        public FlexiGrid AddGridColumnSwitch(GridColumnSwitch column)
        {
            return AddGridColumn(column);
        }
        public FlexiGrid AddGridColumnButton(GridColumnButton column)
        {
            return AddGridColumn(column);
        }
        public FlexiGrid AddGridButton(GridButton button)
        {
            Buttons.Add(button);
            return this;
        }
        public FlexiGrid AddGridSearch(GridSearch search)
        {
            Searches.Add(search);
            return this;
        }
        public FlexiGrid SetLanguage(string language, params string[] translate)
        {
            Language = language;
            return this;
        }
    }
    #endregion

    #region 表单
    public class InputValidator
    {
        public InputValidator(FormValidType type, string min, string max, string message, bool required, bool trim)
        {
            Min = long.Parse(min);
            Max = long.Parse(max);
            Message = message;
        }
        public long Min, Max;
        public string Message;
    }

    public class FormValidatorItem
    {
        public string Title, Name, DefaultValue, Tip = "";
        public DoNetControl Control;
        public Dictionary<string, string> Param = new Dictionary<string, string>();
        public InputValidator Validator;

        public FormValidatorItem Creat(string title, string name, DoNetControl control)
        {
            Title = title;
            Name = name;
            Control = control;
            return this;
        }
        public FormValidatorItem SetDefaultValue(string value)
        {
            DefaultValue = value;
            return this;
        }
        public FormValidatorItem SetOnShow(params string[] tips)
        {
            Tip = tips[0];
            return this;
        }
        public FormValidatorItem SetParam(Dictionary<string, string> param)
        {
            Param = param;
            return this;
        }
        public FormValidatorItem SetInputValidator(InputValidator validator)
        {
            Validator = validator;
            return this;
        }
    }

    public class FormValidator
    {
        public string Title, Name, Group, PostUrl, Language;
        public List<FormValidatorItem> formValidatorArray = new List<FormValidatorItem>();

        public FormValidator SetGroup(string group)
        {
            Group = group;
            return this;
        }
        public FormValidator AddFormValidatorItem(Action<FormValidatorItem> op)
        {
            var item = new FormValidatorItem();
            op(item);
            formValidatorArray.Add(item);
            return this;
        }
        public List<FormValidatorItem> GetFormValidatorItemArray()
        {
            return formValidatorArray;
        }
        public FormValidator SetPostFormValidator(string controller, string action, string a, string b, string c, bool d)
        {
            PostUrl = "/api/" + controller + "/" + action;
            return this;
        }
        public FormValidator SetLanguage(string language, params string[] translate)
        {
            Language = language;
            return this;
        }

        /// <summary>
        /// 按各项的校验规则检查：文本看长度，多选看选中个数
        /// </summary>
        public ResultModel Check(object model)
        {
            var re = new ResultModel(Name);
            foreach (var item in formValidatorArray.Where(m => m.Validator != null))
            {
                string value = Convert.ToString(model.GetType().GetProperty(item.Name).GetValue(model)) ?? "";
                long size = item.Control == DoNetControl.CheckBoxList ? value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length : value.Length;
                if (size < item.Validator.Min || size > item.Validator.Max)
                {
                    return re.Set(false, 9000, item.Validator.Message);
                }
            }
            return re.Set(true, 0, "");
        }
    }
    #endregion

    public class UIContextBase
    {
        public static FlexiGrid SimpleGrid(string controller, string action)
        {
            return new FlexiGrid() { Url = "/api/" + controller + "/" + action };
        }
        public static FormValidator SimpleFormValidator(string title, string name)
        {
            return new FormValidator() { Title = title, Name = name };
        }
    }

    public static class UI
    {
        /// <summary>
        /// 按类型读入提交的表单项；未提交的开关为 false
        /// </summary>
        public static void GetPostValue(object model, List<FormValidatorItem> items)
        {
            foreach (var item in items)
            {
                var property = model.GetType().GetProperty(item.Name);
                string value = HttpContext.Current.Request.Form[item.Name];
                if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(model, bool.TryParse(value, out bool on) && on);
                }
                else if (value != null && (value != "" || property.PropertyType == typeof(string)))
                {
                    property.SetValue(model, Convert.ChangeType(value, property.PropertyType));
                }
            }
        }
        public static void SetChangeValue(object data, object model, List<FormValidatorItem> items)
        {
            foreach (var item in items)
            {
                var property = model.GetType().GetProperty(item.Name);
                property.SetValue(data, property.GetValue(model));
            }
        }
    }

    public static class SystemUIHelper
    {
        static string E(object value)
        {
            return HttpUtility.HtmlAttributeEncode(Convert.ToString(value));
        }

        public static List<string> GetRequiredScriptList(bool admin)
        {
            return new List<string>() { "/Scripts/manager.js" };
        }

        public static KeyValuePair<List<string>, string> ToHtml(FlexiGrid grid)
        {
            var sb = new StringBuilder("<div class=\"grid\" lang=\"" + E(grid.Language) + "\" data-url=\"" + E(grid.Url) + "\" data-pager=\"" + grid.UsePager.ToString().ToLower() + "\">");
            sb.Append("<form class=\"search\">");
            foreach (var search in grid.Searches)
            {
                sb.Append(E(search.Title) + " <input type=\"text\" name=\"" + E(search.Name) + "\" value=\"" + E(search.DefaultValue) + "\" style=\"width:" + search.Width + "px\"> ");
            }
            sb.Append("<button>搜索</button></form><div class=\"toolbar\">");
            foreach (var button in grid.Buttons)
            {
                sb.Append("<button type=\"button\" data-type=\"" + button.Type + "\" data-url=\"" + E(button.Url) + "\">" + E(button.Title) + "</button>");
            }
            sb.Append("</div><table><thead><tr><th><input type=\"checkbox\"></th>");
            foreach (var column in grid.Columns)
            {
                sb.Append("<th data-name=\"" + E(column.Name) + "\" data-type=\"" + column.Type + "\" data-url=\"" + E(column.Action == null ? "" : "/" + column.Controller + "/" + column.Action) + "\" class=\"" + E(column.Css) + "\" style=\"" + column.Style + "\">" + E(column.Title) + "</th>");
            }
            sb.Append("</tr></thead><tbody></tbody></table><div class=\"pager\"></div></div>");
            return new KeyValuePair<List<string>, string>(new List<string>(), sb.ToString());
        }

        /// <summary>
        /// 表格数据：每格由该列的 GridServiceFun 算出
        /// </summary>
        public static string ToResultJson<T>(FlexiGrid grid, int page, long total, IList<T> list)
        {
            var id = typeof(T).GetProperty("ID");
            return new
            {
                page,
                total,
                rows = list.Select(m => new { id = id.GetValue(m), cell = grid.Columns.ToDictionary(c => c.Name, c => c.Fun.Fun(m)) })
            }.ToJsonString();
        }

        public static KeyValuePair<List<string>, string> ToSetHtml(FormValidator form, object model)
        {
            var type = model.GetType();
            var sb = new StringBuilder("<form class=\"form\" lang=\"" + E(form.Language) + "\" data-url=\"" + E(form.PostUrl) + "\" data-group=\"" + E(form.Group) + "\"><h2>" + E(form.Title) + "</h2>");
            sb.Append("<input type=\"hidden\" name=\"id\" value=\"" + E(type.GetProperty("ID")?.GetValue(model)) + "\">");
            foreach (var item in form.formValidatorArray)
            {
                object value = type.GetProperty(item.Name).GetValue(model) ?? item.DefaultValue;
                string name = " name=\"" + E(item.Name) + "\"";
                sb.Append("<div class=\"item\"><label>" + E(item.Title) + "</label> ");
                switch (item.Control)
                {
                    case DoNetControl.CheckBoxList:
                        var chosen = Convert.ToString(value).Split(',');
                        foreach (var option in item.Param)
                        {
                            sb.Append("<label><input type=\"checkbox\"" + name + " value=\"" + E(option.Key) + "\"" + (chosen.Contains(option.Key) ? " checked" : "") + ">" + E(option.Value) + "</label> ");
                        }
                        break;
                    case DoNetControl.Switch:
                        sb.Append("<input type=\"checkbox\"" + name + " value=\"true\"" + (true.Equals(value) ? " checked" : "") + ">");
                        break;
                    default:
                        sb.Append("<input type=\"text\"" + name + " value=\"" + E(value is DateTime time ? time.FormatTime() : value) + "\">");
                        break;
                }
                sb.Append(" <small>" + E(item.Tip) + "</small></div>");
            }
            sb.Append("<button>提交</button></form>");
            return new KeyValuePair<List<string>, string>(new List<string>(), sb.ToString());
        }
    }

    public static class ScriptHelper
    {
        /// <summary>
        /// 替身没有后台框架页，页面直接打开
        /// </summary>
        public static string GetInIframeScript(string mainUrl)
        {
            return string.Empty;
        }
        public static string GetScriptPath(List<string> scripts)
        {
            return string.Concat(scripts.Select(s => "<script src=\"" + s + "\"></script>"));
        }
        public static string GetJqueryScript(string script)
        {
            return "<script>window.addEventListener('load',function(){" + script + "});</script>";
        }
    }
}
