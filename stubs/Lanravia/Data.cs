// Lanravia CMS 的替身（stand-in）：数据层。表放在内存中，表名与主键由服务自己的 ModelCreating 建出的 EF6 模型给出。
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Lanravia.MySystemData
{
    public abstract class MyDataHelperAbstract
    {
        public static bool IsUnicode { get; set; } = true;
    }

    public static class MyDataExtensions
    {
        /// <summary>
        /// Unicode 只对字符串列有意义（字符串列用 EF 自带的 IsUnicode）
        /// </summary>
        public static PrimitivePropertyConfiguration IsUnicode(this PrimitivePropertyConfiguration property, bool unicode)
        {
            return property;
        }
        public static PrimitivePropertyConfiguration HasDefaultValue(this PrimitivePropertyConfiguration property, object value, string columnType = null)
        {
            return property.HasColumnAnnotation("DefaultValue", value);
        }
    }

    public abstract class MySystemDataServiceBase<T> where T : class
    {
        protected const string ColumnType_LimitText = "nvarchar";
        protected const string ColumnType_DateTime = "datetime";

        public abstract void ModelCreating(DbModelBuilder builder);

        #region 内存表
        static readonly List<T> table = new List<T>();
        static readonly PropertyInfo key;
        static long lastKey;
        static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);

        static MySystemDataServiceBase()
        {
            var serviceType = typeof(T).Assembly.GetTypes().First(t => !t.IsAbstract && typeof(MySystemDataServiceBase<T>).IsAssignableFrom(t));
            var builder = new DbModelBuilder();
            ((MySystemDataServiceBase<T>)Activator.CreateInstance(serviceType)).ModelCreating(builder);
            var set = builder.Build(new DbProviderInfo("System.Data.SqlClient", "2008")).StoreModel.Container.EntitySets.Single();
            key = typeof(T).GetProperty(set.ElementType.KeyMembers.Single().Name);
            LogHelper.Write("建立内存表 " + set.Table + "，主键 " + key.Name);
        }

        static T Copy(T model)
        {
            return (T)clone.Invoke(model, null);
        }

        static bool SameKey(T a, T b)
        {
            return key.GetValue(a).Equals(key.GetValue(b));
        }

        static List<T> Query(Expression<Func<T, bool>> linqWhere, Dictionary<Expression<Func<T, object>>, bool> linqOrder)
        {
            List<T> rows;
            lock (table)
            {
                rows = table.Where(linqWhere == null ? (m => true) : linqWhere.Compile()).Select(Copy).ToList();
            }
            IOrderedEnumerable<T> sorted = null;
            foreach (var order in linqOrder ?? new Dictionary<Expression<Func<T, object>>, bool>())
            {
                var fun = order.Key.Compile();
                //值为 true 时倒序
                sorted = sorted == null
                    ? (order.Value ? rows.OrderByDescending(fun) : rows.OrderBy(fun))
                    : (order.Value ? sorted.ThenByDescending(fun) : sorted.ThenBy(fun));
            }
            return sorted?.ToList() ?? rows;
        }

        static Dictionary<Expression<Func<T, object>>, bool> Order(Expression<Func<T, object>> linqOrder, bool isDesc)
        {
            return linqOrder == null ? null : new Dictionary<Expression<Func<T, object>>, bool>() { { linqOrder, isDesc } };
        }
        #endregion

        #region 写入
        public static DataContext WriteContext { get; } = new DataContext();

        public class DataContext
        {
            public bool InsertEntity(T model)
            {
                lock (table)
                {
                    key.SetValue(model, Convert.ChangeType(++lastKey, key.PropertyType));
                    table.Add(Copy(model));
                }
                return true;
            }
            public bool InsertListEntity(IList<T> list)
            {
                return list.All(InsertEntity);
            }
            public bool UpdateEntity(T model)
            {
                return UpdateListEntity(new List<T>() { model });
            }
            public bool UpdateListEntity(IList<T> list)
            {
                lock (table)
                {
                    if (!list.All(m => table.Exists(r => SameKey(r, m))))
                    {
                        return false;
                    }
                    foreach (T model in list)
                    {
                        table[table.FindIndex(r => SameKey(r, model))] = Copy(model);
                    }
                }
                return true;
            }
            public bool DeleteEntity(Expression<Func<T, bool>> linqWhere)
            {
                lock (table)
                {
                    return table.RemoveAll(new Predicate<T>(linqWhere.Compile())) > 0;
                }
            }
        }
        #endregion

        #region 查询
        public static IList<T> GetAllList(int pageSize, int pageIndex, out long doCount, Expression<Func<T, object>> linqOrder = null, bool isDesc = false, Expression<Func<T, bool>> linqWhere = null)
        {
            return GetAllList(pageSize, pageIndex, out doCount, Order(linqOrder, isDesc), linqWhere);
        }
        public static IList<T> GetAllList(int pageSize, int pageIndex, out long doCount, Dictionary<Expression<Func<T, object>>, bool> linqOrder, Expression<Func<T, bool>> linqWhere = null)
        {
            var rows = Query(linqWhere, linqOrder);
            doCount = rows.Count;
            return rows.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }
        public static IList<T> GetAllList(int count = 0, Expression<Func<T, bool>> linqWhere = null, Expression<Func<T, object>> linqOrder = null, bool isDesc = false)
        {
            return GetAllList(count, linqWhere, Order(linqOrder, isDesc));
        }
        public static IList<T> GetAllList(int count, Expression<Func<T, bool>> linqWhere, Dictionary<Expression<Func<T, object>>, bool> linqOrder)
        {
            var rows = Query(linqWhere, linqOrder);
            return count > 0 ? rows.Take(count).ToList() : rows;
        }
        public static long GetCount(Expression<Func<T, bool>> linqWhere = null)
        {
            return Query(linqWhere, null).Count;
        }
        #endregion
    }
}
