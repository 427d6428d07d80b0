using Lanravia.Models;
using Lanravia.MySystemData;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Expressions;

namespace Lanravia.DAL
{
    public class IPRedirectListServices : MySystemDataServiceBase<Models.IPRedirectList>
    {
        public static string TableName()
        {
            return typeof(Models.IPRedirectList).Name.ToLower();
        }
        public override void ModelCreating(DbModelBuilder builder)
        {
            builder.Entity<Models.IPRedirectList>().ToTable(TableName());
            builder.Entity<Models.IPRedirectList>().HasKey(m => m.ID);
            builder.Entity<Models.IPRedirectList>().Property(m => m.ID).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired();
            builder.Entity<Models.IPRedirectList>().Property(m => m.Title).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasMaxLength(200).HasDefaultValue(string.Empty, ColumnType_LimitText);
            builder.Entity<Models.IPRedirectList>().Property(m => m.IsoCodes).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasMaxLength(1000).HasDefaultValue(string.Empty, ColumnType_LimitText);
            builder.Entity<Models.IPRedirectList>().Property(m => m.RedirectUrl).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasMaxLength(200).HasDefaultValue(string.Empty, ColumnType_LimitText);
            builder.Entity<Models.IPRedirectList>().Property(m => m.Status).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasDefaultValue(false);
            builder.Entity<Models.IPRedirectList>().Property(m => m.SortTime).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasDefaultValue(TimeHelper.Now, ColumnType_DateTime);
            builder.Entity<Models.IPRedirectList>().Property(m => m.AddTime).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasDefaultValue(TimeHelper.Now, ColumnType_DateTime);
            builder.Entity<Models.IPRedirectList>().Property(m => m.AddIp).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasMaxLength(50).HasDefaultValue(string.Empty, ColumnType_LimitText);
            builder.Entity<Models.IPRedirectList>().Property(m => m.LastTime).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasDefaultValue(TimeHelper.Now, ColumnType_DateTime);
            builder.Entity<Models.IPRedirectList>().Property(m => m.LastIp).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasMaxLength(50).HasDefaultValue(string.Empty, ColumnType_LimitText);
            builder.Entity<Models.IPRedirectList>().HasIndex(x => x.SortTime);
        }
        public static Dictionary<string, bool> GetDataColumn()
        {
            return new Dictionary<string, bool>()
                .AddProperty((Expression<Func<Models.IPRedirectList, object>>)(m => m.ID), true)
                .AddProperty((Expression<Func<Models.IPRedirectList, object>>)(m => m.Title))
                .AddProperty((Expression<Func<Models.IPRedirectList, object>>)(m => m.IsoCodes))
                .AddProperty((Expression<Func<Models.IPRedirectList, object>>)(m => m.RedirectUrl))
                .AddProperty((Expression<Func<Models.IPRedirectList, object>>)(m => m.Status))
                .AddProperty((Expression<Func<Models.IPRedirectList, object>>)(m => m.SortTime))
                .AddProperty((Expression<Func<Models.IPRedirectList, object>>)(m => m.AddTime))
                .AddProperty((Expression<Func<Models.IPRedirectList, object>>)(m => m.AddIp))
                .AddProperty((Expression<Func<Models.IPRedirectList, object>>)(m => m.LastTime))
                .AddProperty((Expression<Func<Models.IPRedirectList, object>>)(m => m.LastIp));
        }
        public static long Insert(Models.IPRedirectList model)
        {
            if (WriteContext.InsertEntity(model))
            {
                return model.ID;
            }
            else
            {
                return -1;
            }
        }
        public static bool InsertList(IList<Models.IPRedirectList> list)
        {
            return WriteContext.InsertListEntity(list);
        }

        public static bool Update(Models.IPRedirectList model)
        {
            return WriteContext.UpdateEntity(model);
        }
        public static bool UpdateList(IList<Models.IPRedirectList> list)
        {
            return WriteContext.UpdateListEntity(list);
        }

        public static bool DeletebyId(long id)
        {
            return WriteContext.DeleteEntity((Expression<Func<Models.IPRedirectList, bool>>)(model => model.ID == id));
        }
        public static bool DeleteList(IList<long> idlist)
        {
            return WriteContext.DeleteEntity((Expression<Func<Models.IPRedirectList, bool>>)(model => idlist.Contains(model.ID)));
        }
        public static Models.IPRedirectList GetModelbyId(long Id)
        {
            IList<Models.IPRedirectList> dt = GetAllList(1, (Expression<Func<Models.IPRedirectList, bool>>)(model => model.ID == Id), (Expression<Func<Models.IPRedirectList, object>>)(model => model.ID));
            if (dt != null && dt.Count > 0)
            {
                return dt[0];
            }
            return null;
        }
    }
}
