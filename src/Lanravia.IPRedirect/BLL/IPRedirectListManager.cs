/*
 * Manages IP redirect rules, where each IPRedirectList row holds a title, a string of region ISO
 * codes, a redirect URL, an enabled flag and a sort time. GetGrid and GetFormValidator describe
 * the list page and the edit form. Insert and Update reuse the same form validator ("1") to check
 * a submitted model, then apply their own length and URL-prefix checks. Each successful write goes
 * through IPRedirectListServices and then calls RemoveCache, which clears the list that
 * GetCacheList caches. Display order is held only in SortTime: ResetOrder spaces rows one second
 * apart, and MoveOrderBy swaps or nudges a row against its nearest neighbour.
 */
using Lanravia.DAL;
using Lanravia.Models;
using System;
using static Lanravia.UIContextBase;
using System.Collections.Generic;
using System.Linq;
using Lanravia.Enum;


namespace Lanravia.BLL
{
    public class IPRedirectListManager
    {
        /// <summary>
        /// Shared prefix for grid action names, permission menu names such as Command + "Edit", and
        /// every cache key this class builds.
        /// </summary>
        private static string Command = "IPRedirectList";

        /// <summary>
        /// Limit on the length of the whole IsoCodes string, not on the number of codes. The form
        /// validator accepts any length, so Insert and Update enforce this limit themselves.
        /// </summary>
        public const int MaxIsoCodeLength = 1000;

        /// <summary>
        /// Builds the list grid. Data columns come first. The move buttons, edit button, add button
        /// and delete button are each added only when the current principal has the matching
        /// Command + "Edit"/"Add"/"Delete" menu right.
        /// </summary>
        public static FlexiGrid GetGrid() {

            var grid = SimpleGrid("IPRedirect_ApiManager", Command + "List")
                 .SetUsePager(true)
                .AddGridColumn(new GridColumn("ID", "ID", GridServiceFun.Creat<IPRedirectList>(m => m.ID), false, "left", 50))
                .AddGridColumn(new GridColumn("名称", "Title", GridServiceFun.Creat<IPRedirectList>(m => m.Title), false, "left", 200))
                .AddGridColumn(new GridColumn("ISO代码", "IsoCodes", GridServiceFun.Creat<IPRedirectList>(m => m.IsoCodes), false, "center", 200))
                .AddGridColumn(new GridColumn("跳转地址", "RedirectUrl", GridServiceFun.Creat<IPRedirectList>(m => m.RedirectUrl), false, "center", 150))
                .AddGridColumnSwitch(new GridColumnSwitch("IPRedirect_ApiManager", "状态", "Status", GridServiceFun.Creat<IPRedirectList>(m => m.Status), Command + "Status"))
                .AddGridColumn(new GridColumn("排序时间", "SortTime", GridServiceFun.Creat<IPRedirectList>(m => m.SortTime.FormatTime()), false, "center", 120));

            // ap may be null, for example with no signed-in admin. Every permission check below
            // tests ap and ap.UserModel first, so such callers get a read-only grid.
            var ap = AuthorizeIHelper.GetPrincipal<PermissionsAdmin>();


            if (ap != null && ap.UserModel != null && AdminHelper.CheckMenus(ap.UserModel, Command + "Edit").success)
            {
                // The value each row sends with this button is a constant: true for move-down and
                // false for move-up. This matches the move flag convention documented on
                // MoveOrderBy.
                grid.AddGridColumnButton(new GridColumnButton("IPRedirect_ApiManager", GridColumnButtonType.post, "下移", "Edit_moveDown", GridServiceFun.Creat<IPRedirectList>(m => true), "layui-btn-moveDown", Command + "Move", "", false, "center", 80));
                grid.AddGridColumnButton(new GridColumnButton("IPRedirect_ApiManager", GridColumnButtonType.post, "上移", "Edit_moveUp", GridServiceFun.Creat<IPRedirectList>(m => false), "layui-btn-moveUp", Command + "Move", "", false, "center", 80));
            }

            grid.AddGridColumn(new GridColumn("更新时间", "lastTime", GridServiceFun.Creat<IPRedirectList>(m => m.LastTime.FormatTime()), false, "center", 120))
                .AddGridColumn(new GridColumn("更新IP", "lastIp", GridServiceFun.Creat<IPRedirectList>(m => m.LastIp), false, "center", 100));



            if (ap != null && ap.UserModel != null)
            {
                if (AdminHelper.CheckMenus(ap.UserModel, Command + "Edit").success)
                {
                    grid.AddGridColumnButton(new GridColumnButton("IPRedirect_Manager", GridColumnButtonType.Edit, "修改", "Edit_ID", GridServiceFun.Creat<IPRedirectList>(m => m.ID), "edit", Command + "Edit?id={id}", "", false, "center", 60));
                }

                if (AdminHelper.CheckMenus(ap.UserModel, Command + "Add").success)
                {
                    grid.AddGridButton(new GridButton("IPRedirect_Manager", GridButtonType.Url, "Add", "添加", Command + "Add", "add"));
                }
                if (AdminHelper.CheckMenus(ap.UserModel, Command + "Delete").success)
                {
                    grid.AddGridButton(new GridButton("IPRedirect_ApiManager", GridButtonType.post, "Delete", "删除", Command + "Delete", "delete"));
                }
            }

            // Only Title is searchable from the grid.
            grid.AddGridSearch(new GridSearch(DoNetControl.text, false, "Title", "标题", "", 100));

            return grid;
        }

        /// <summary>
        /// Both Insert and Update pass "1", so the items defined here are both the validation rules
        /// and the field set that Update copies onto the stored row.
        /// </summary>
        public static FormValidator GetFormValidator(string groupName = "1")
        {
            return SimpleFormValidator("基本信息", Command + "GetFormValidator")
                    .SetGroup(groupName)

                    .AddFormValidatorItem(op => {
                        op.Creat("标题", "Title", DoNetControl.text).SetDefaultValue("")
                         .SetOnShow("请输入标题", "请输入标题", "请输入标题").SetInputValidator(
                            new InputValidator(FormValidType.choose, "1", "100", "标题请输入100字符以内", true, true));
                    })
                    .AddFormValidatorItem(op => {
                        op.Creat("包含区域", "IsoCodes", DoNetControl.CheckBoxList).SetDefaultValue("")
                        .SetParam(GetIsoCodeList())
                        .SetOnShow("请选择包含区域，访问者所在地域相同则执行本条", "请选择包含区域").SetInputValidator(
                            new InputValidator(FormValidType.choose, "0", int.MaxValue.ToString(), "请选择包含区域", true, true));
                    })
                    .AddFormValidatorItem(op => {
                        op.Creat("跳转地址", "RedirectUrl", DoNetControl.text).SetDefaultValue("")
                         .SetOnShow("请输入跳转地址，必须是绝对地址", "请输入跳转地址，必须是绝对地址", "请输入跳转地址，必须是绝对地址").SetInputValidator(
                            new InputValidator(FormValidType.choose, "2", "200", "跳转地址长度应在200字符之内", true, true));
                    })
                    .AddFormValidatorItem(op => {
                        op.Creat("状态", "Status", DoNetControl.Switch).SetDefaultValue("").SetOnShow("启用|关闭","请选择状态");
                    })
                    .AddFormValidatorItem(op => {
                        op.Creat("排序时间", "SortTime", DoNetControl.datetime).SetDefaultValue("")
                         .SetOnShow("请输入排序时间", "请输入排序时间", "请输入排序时间");
                    })

                    ;
        }

        /// <summary>
        /// Turns the country list into CountryCode → title pairs for the IsoCodes checkbox list. A
        /// null country dictionary gives an empty map, and ToDictionary throws if two entries share
        /// a CountryCode.
        /// </summary>
        public static Dictionary<string, string> GetIsoCodeList()
        {
            return CountryManager.GetDictionary()?.ToDictionary(m => m.CountryCode, m => m.title) ?? new Dictionary<string, string>();
        }

        #region 增删改
        #region 缓存清理

        /// <summary>
        /// 清理所有相关缓存
        /// </summary>
        /// <param name="Id">主键</param>
        public static void RemoveCache(long Id)
        {
            // Clears the key for this single ID and then calls RemoveStart with the Command + "_"
            // prefix. Bulk operations pass 0 because they have no single ID.
            CacheHelper.Remove(Command + "_" + Id);
            CacheHelper.RemoveStart(Command + "_");
        }

        #endregion

        #region Insert

        /// <summary>
        /// 执行添加
        /// </summary>
        /// <param name="model">数据</param>
        /// <returns></returns>
        public static ResultModel Insert(IPRedirectList model)
        {
            var re = new ResultModel(Command);

            if (model == null)
            {
                re.Set(false, 1000, "获取信息失败！");
                return re;
            }

            // The validator's Check returns its own ResultModel, which replaces re. The next line
            // gives that result Command again, as the constructor did for the original.
            re = GetFormValidator("1").Check(model);

            if (!re.success)
            {
                return re;
            }
            re.Set(Command);

            // Null IsoCodes makes the lifted comparison false, so an empty selection passes. For
            // example, a 1001-character code string is rejected with code 1000.
            if (model.IsoCodes?.Length > MaxIsoCodeLength)
            {
                re.Set(false, 1000, "单条信息选择的区域总长度不能超过" + MaxIsoCodeLength + "字符！");
            } else if (!model.RedirectUrl.StartsWith("/") && !model.RedirectUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !model.RedirectUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
                re.Set(false, 1001, "跳转地址必须是绝对地址！");
            }
            else
            {
                // Add and last-change stamps start equal, so a new row shows the same time and IP
                // in both.
                model.AddTime = TimeHelper.Now;
                model.AddIp = IPUrlHelper.GetIP();
                model.LastTime = model.AddTime;
                model.LastIp = model.AddIp;


                model.ID = IPRedirectListServices.Insert(model);

                // The services Insert returns the new key, and a value of 0 or less is taken as
                // failure.
                if (model.ID > 0)
                {
                    RemoveCache(model.ID);
                    re.Set(true, 1002, "操作成功！", model);
                }
                else
                {
                    re.Set(false, 1003, "操作失败！");
                }
            }


            return re;
        }

        #endregion

        #region Update

        /// <summary>
        /// 执行修改
        /// </summary>
        /// <param name="model">数据</param>
        /// <returns></returns>
        public static ResultModel Update(IPRedirectList model)
        {
            var re = new ResultModel(Command);

            if (model == null)
            {
                re.Set(false, 2000, "获取信息失败！");
                return re;
            }

            // Same validation and checks as Insert, but the error codes for missing input and for
            // a missing row come from the 2000 range.
            re = GetFormValidator("1").Check(model);

            if (!re.success)
            {
                return re;
            }
            re.Set(Command);

            if (model.IsoCodes?.Length > MaxIsoCodeLength)
            {
                re.Set(false, 1000, "单条信息选择的区域总长度不能超过" + MaxIsoCodeLength + "字符！");
            } else if (!model.RedirectUrl.StartsWith("/") && !model.RedirectUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !model.RedirectUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
                re.Set(false, 1001, "跳转地址必须是绝对地址！");
            }
            else
            {

                // The stored row is loaded and then saved, instead of the submitted model. Fields
                // the form does not cover, such as AddTime and AddIp, therefore keep their stored
                // values.
                var data = GetModelbyId(model.ID);
                if (data == null)
                {
                    re.Set(false, 2002, "未找到该信息！");
                    return re;
                }
                // Copies the submitted values onto the stored row, using the same form item array
                // that validated them.
                UI.SetChangeValue(data, model, GetFormValidator("1").GetFormValidatorItemArray());
                data.LastTime = TimeHelper.Now;
                data.LastIp = IPUrlHelper.GetIP();

                if (IPRedirectListServices.Update(data))
                {
                    RemoveCache(data.ID);
                    re.Set(true, 2003, "操作成功！", data);
                }
                else
                {
                    re.Set(false, 2004, "操作失败！");
                }
            }




            return re;
        }

        #endregion

        #region DeletebyId

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns></returns>
        public static ResultModel DeletebyId(long id)
        {
            // Deleting an ID that no longer exists is reported as success (3000) with data 0, so a
            // repeated delete request does not fail.
            var re = new ResultModel(Command);
            
            var data = GetModelbyId(id);
            if (data == null)
            {
                re.Set(true, 3000, "操作成功！", 0);
            }
            else if (IPRedirectListServices.DeletebyId(id))
            {
                RemoveCache(data.ID);
                re.Set(true, 3002, "操作成功！");
            }
            else
            {
                re.Set(false, 3003, "操作失败！");
            }

            return re;
        }
        #endregion

        #region DeleteList

        /// <summary>
        /// 批量删除操作
        /// </summary>
        /// <param name="idlist">ID集合</param>
        /// <returns></returns>
        public static ResultModel DeleteList(IList<long> idlist)
        {
            var re = new ResultModel(Command);

            
            if (idlist == null || idlist.Count == 0)
            {
                re.Set(false, 4000, "请选择要删除的信息！");
                return re;
            }

            // Loads the selected rows only to confirm at least one still exists. The delete itself
            // is then sent with the full idlist.
            var model = GetAllList(0, li => idlist.Contains(li.ID));

            if (model == null || model.Count == 0)
            {
                re.Set(false, 4001, "操作成功！");
            }
            else if (IPRedirectListServices.DeleteList(idlist))
            {
                // 0 is passed because several IDs are involved; the prefix removal inside
                // RemoveCache clears the shared cached list.
                RemoveCache(0);
                re.Set(true, 4004, "操作成功！");
            }
            else
            {
                re.Set(false, 4005, "操作失败！");
            }
            return re;
        }
        #endregion
        #endregion

        #region 单表查询

        #region GetModelbyId

        /// <summary>
        /// 根据ID查询
        /// </summary>
        /// <param name="ID">编号</param>
        /// <returns></returns>
        public static IPRedirectList GetModelbyId(long ID)
        {
            return IPRedirectListServices.GetModelbyId(ID);
        }
        #endregion

        #endregion

        #region 其他方法


        /// <summary>
        /// 更改状态
        /// </summary>
        /// <param name="Id">主键</param>
        /// <param name="status">状态</param>
        /// <returns></returns>
        public static ResultModel Status(long Id, bool status)
        {
            var re = new ResultModel(Command);

            IPRedirectList data = GetModelbyId(Id);

            if (data == null)
            {
                re.Set(false, 6000, "获取信息失败！");
            }
            else
            {
                data.Status = status;
                if (IPRedirectListServices.Update(data))
                {
                    RemoveCache(data.ID);
                    re.Set(true, 6001, "操作成功！");
                }
                else
                {
                    re.Set(false, 6002, "操作失败！");
                }
            }

            return re;
        }

        /// <summary>
        /// 重置排序时间
        /// </summary>
        /// <param name="idlist"></param>
        /// <returns></returns>
        public static ResultModel ResetOrder(IList<long> idlist)
        {
            var re = new ResultModel(Command);

            if (idlist == null || idlist.Count == 0)
            {
                re.Set(false, 7000, "请选择要重置排序的信息！");
                return re;
            }

            var model = GetAllList(0, li => idlist.Contains(li.ID));

            // Every ID must still exist, so the row count must equal idlist.Count. A duplicate ID
            // in idlist also makes the counts differ and ends here with 7001.
            if (model == null || model.Count != idlist.Count)
            {
                re.Set(false, 7001, "部分信息已更改，请刷新后再试！");
                return re;
            }

            // The rows are fetched a second time, ordered by SortTime and then ID, so the loop
            // below assigns times in that order.
            model = GetAllList(0, li => idlist.Contains(li.ID), new Dictionary<System.Linq.Expressions.Expression<Func<IPRedirectList, object>>, bool>() {
                { m=>m.SortTime,false },{ m=>m.ID,false }
            });
            if (model == null || model.Count == 0)
            {
                re.Set(false, 7000, "请选择要重置排序的信息！");
                return re;
            }
            #region 组合排序

            var ti = TimeHelper.Now;

            // Walks from the last row to the first. With three rows and now = T, model[2] gets T,
            // model[1] gets T-1s and model[0] gets T-2s.
            for (int i = model.Count; i > 0; i--)
            {
                model[i - 1].SortTime = ti;
                ti = ti.AddSeconds(-1);
            }

            if (IPRedirectListServices.UpdateList(model))
            {
                RemoveCache(0);
                re.Set(true, 7002, "操作成功！");
            }
            else
            {
                re.Set(false, 7003, "操作失败！");
            }

            #endregion

            return re;
        }

        /// <summary>
        /// 单条移动排序信息
        /// </summary>
        /// <param name="Id">要移动的主键</param>
        /// <param name="move">true：下移，false：上移</param>
        /// <param name="exp">筛选条件</param>
        /// <returns></returns>
        public static ResultModel MoveOrderBy(long Id, bool move, System.Linq.Expressions.Expression<Func<IPRedirectList, bool>> exp)
        {
            var re = new ResultModel(Command);

            var model = GetModelbyId(Id);

            if (model == null)
            {
                re.Set(false, 6000, "获取信息失败！");
                return re;
            }

            if (exp == null)
            {
                // No filter means the neighbour is searched among all rows.
                exp = li => true;
            }
            // The original SortTime is captured before any change. It is used both in the
            // neighbour query and as the value given to the neighbour on a swap.
            var now = model.SortTime;
            IList<IPRedirectList> list = null;
            if (move)
            {
                // Rows with an equal SortTime are included, and the row itself is excluded by ID,
                // so tied rows can still be found as neighbours.
                exp = exp.And(li => li.SortTime >= now);
                exp = exp.And(li => li.ID != Id);

                // A count of 1 fetches at most one row, which is the neighbour at the front of the
                // given order.
                list = GetAllList(1, exp, new Dictionary<System.Linq.Expressions.Expression<Func<IPRedirectList, object>>, bool>() {
                { m=>m.SortTime,false },{ m=>m.ID,false }
            });

            }
            else
            {
                exp = exp.And(li => li.SortTime <= now);
                exp = exp.And(li => li.ID != Id);
                list = GetAllList(1, exp, new Dictionary<System.Linq.Expressions.Expression<Func<IPRedirectList, object>>, bool>() {
                { m=>m.SortTime,true },{ m=>m.ID,true }
            });
            }



            if (list != null && list.Count > 0)
            {
                // On a tie, swapping would change nothing, so only the moved row is shifted. For
                // example, both at 10:00:05 with move true puts the moved row at 10:00:06.
                if (model.SortTime == list[0].SortTime)
                {
                    model.SortTime = model.SortTime.AddSeconds(move ? 1 : -1);
                }
                else
                {
                    // Swap: the moved row at 10:00:05 and a neighbour at 10:00:08 end at 10:00:08
                    // and 10:00:05.
                    model.SortTime = list[0].SortTime;
                    list[0].SortTime = now;
                }


                // Both rows are saved together, including the unchanged neighbour in the tie case.
                if (IPRedirectListServices.UpdateList(new List<IPRedirectList>() { model, list[0] }))
                {
                    RemoveCache(0);
                    re.Set(true, 6001, "操作成功！");
                }
                else
                {
                    re.Set(false, 6002, "操作失败！");
                }
            }
            else
            {
                // With no neighbour, the row is already at the end of its side; this is reported
                // as success without any write.
                re.Set(true, 6001, "操作成功！");
            }

            return re;
        }
        #endregion
        #region 结果查询

        /// <summary>
        /// 获取List带分组
        /// </summary>
        /// <param name="pageSize">页面条数</param>
        /// <param name="pageIndex">当前页数</param>
        /// <param name="doCount">总行数（输出）</param>
        /// <param name="linqOrder">排序表达式</param>
        /// <param name="linqWhere">查询表达式</param>
        /// <returns></returns>
        public static IList<IPRedirectList> GetAllList(int pageSize, int pageIndex, out long doCount, System.Linq.Expressions.Expression<Func<IPRedirectList, object>> linqOrder = null, bool isDesc = false, System.Linq.Expressions.Expression<Func<IPRedirectList, bool>> linqWhere = null)
        {
            return MySystemData.MySystemDataServiceBase<IPRedirectList>.GetAllList(pageSize, pageIndex, out doCount, linqOrder, isDesc, linqWhere);
        }

        /// <summary>
        /// 获取List带分组（可自定义排序）
        /// </summary>
        /// <param name="pageSize">页面条数</param>
        /// <param name="pageIndex">当前页数</param>
        /// <param name="doCount">总行数（输出）</param>
        /// <param name="linqOrder">排序表达式</param>
        /// <param name="linqWhere">查询表达式</param>
        /// <returns></returns>
        public static IList<IPRedirectList> GetAllList(int pageSize, int pageIndex, out long doCount, Dictionary<System.Linq.Expressions.Expression< Func<IPRedirectList, object>>,bool> linqOrder, System.Linq.Expressions.Expression<Func<IPRedirectList, bool>> linqWhere = null)
        {
            return MySystemData.MySystemDataServiceBase<IPRedirectList>.GetAllList(pageSize, pageIndex, out doCount,linqOrder, linqWhere);
        }

        /// <summary>
        /// 获取全部数据List
        /// </summary>
        /// <param name="count">获取条数，默认为0，获取所有</param>
        /// <param name="linqWhere">查询表达式</param>
        /// <param name="linqOrder">排序表达式</param>
        /// <returns></returns>
        public static IList<IPRedirectList> GetAllList(int count = 0, System.Linq.Expressions.Expression<Func<IPRedirectList, bool>> linqWhere = null, System.Linq.Expressions.Expression<Func<IPRedirectList, object>> linqOrder = null, bool isDesc = false)
        {
            return MySystemData.MySystemDataServiceBase<IPRedirectList>.GetAllList(count, linqWhere, linqOrder, isDesc);
        }


        /// <summary>
        /// 获取全部数据List（可自定义排序）
        /// </summary>
        /// <param name="count">获取条数，默认为0，获取所有</param>
        /// <param name="linqWhere">查询表达式</param>
        /// <param name="linqOrder">排序表达式</param>
        /// <returns></returns>
        public static IList<IPRedirectList> GetAllList(int count, System.Linq.Expressions.Expression<Func<IPRedirectList, bool>> linqWhere, Dictionary<System.Linq.Expressions.Expression<Func<IPRedirectList, object>>, bool> linqOrder)
        {
            return MySystemData.MySystemDataServiceBase<IPRedirectList>.GetAllList(count, linqWhere, linqOrder);
        }

        /// <summary>
        /// 获取条数
        /// </summary>
        /// <param name="linqWhere">查询表达式</param>
        /// <returns></returns>
        public static long GetCount(System.Linq.Expressions.Expression<Func<IPRedirectList, bool>> linqWhere = null)
        {
            return MySystemData.MySystemDataServiceBase<IPRedirectList>.GetCount(linqWhere);
        }

        /// <summary>
        /// 获取字典缓存
        /// </summary>
        /// <returns></returns>
        public static IList<IPRedirectList> GetCacheList()
        {
            return CacheHelper.GetOrSet(Command + "_GetDictionaryList_",()=> GetAllList(0, m => m.Status, m=>m.SortTime));
        }
        #endregion
    }
}
