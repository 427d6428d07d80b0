/*
 * Data-access layer for redirect records. It maps the IPRedirectList model onto its table for
 * Entity Framework and lists its columns. It also wraps the inherited WriteContext and GetAllList
 * helpers in static insert, update, delete and lookup calls. ModelCreating overrides the base data
 * service's model setup, while the static methods are what callers use.
 */
using Lanravia.Models;
using Lanravia.MySystemData;
using System.Collections.Generic;
using System.Data.Entity;

namespace Lanravia.DAL
{
    public class IPRedirectListServices : MySystemDataServiceBase<Models.IPRedirectList>
    {
        /// <summary>
        /// The table name is the lowercased type name, "ipredirectlist", so renaming the model
        /// class renames the table it maps to.
        /// </summary>
        public static string TableName()
        {
            return typeof(Models.IPRedirectList).Name.ToLower();
        }
        public override void ModelCreating(DbModelBuilder builder)
        {
            builder.Entity<Models.IPRedirectList>().ToTable(TableName());
            builder.Entity<Models.IPRedirectList>().HasKey(m => m.ID);
            builder.Entity<Models.IPRedirectList>().Property(m => m.ID).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired();
            // Text columns are required and default to an empty string. Title and RedirectUrl
            // allow up to 200 characters, and AddIp and LastIp allow 50.
            builder.Entity<Models.IPRedirectList>().Property(m => m.Title).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasMaxLength(200).HasDefaultValue(string.Empty, ColumnType_LimitText);
            // The IsoCodes length limit comes from the business layer's MaxIsoCodeLength, so the
            // column width and that value stay in step.
            builder.Entity<Models.IPRedirectList>().Property(m => m.IsoCodes).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasMaxLength(BLL.IPRedirectListManager.MaxIsoCodeLength).HasDefaultValue(string.Empty, ColumnType_LimitText);
            builder.Entity<Models.IPRedirectList>().Property(m => m.RedirectUrl).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasMaxLength(200).HasDefaultValue(string.Empty, ColumnType_LimitText);
            builder.Entity<Models.IPRedirectList>().Property(m => m.Status).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasDefaultValue(false);
            // TimeHelper.Now is evaluated here, when the model is built, and that value is what
            // HasDefaultValue receives.
            builder.Entity<Models.IPRedirectList>().Property(m => m.SortTime).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasDefaultValue(TimeHelper.Now, ColumnType_DateTime);
            builder.Entity<Models.IPRedirectList>().Property(m => m.AddTime).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasDefaultValue(TimeHelper.Now, ColumnType_DateTime);
            builder.Entity<Models.IPRedirectList>().Property(m => m.AddIp).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasMaxLength(50).HasDefaultValue(string.Empty, ColumnType_LimitText);
            builder.Entity<Models.IPRedirectList>().Property(m => m.LastTime).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasDefaultValue(TimeHelper.Now, ColumnType_DateTime);
            builder.Entity<Models.IPRedirectList>().Property(m => m.LastIp).IsUnicode(MyDataHelperAbstract.IsUnicode).IsRequired().HasMaxLength(50).HasDefaultValue(string.Empty, ColumnType_LimitText);
            // SortTime is the only column given an index here besides the ID key.
            builder.Entity<Models.IPRedirectList>().HasIndex(x => x.SortTime);
        }
        public static Dictionary<string, bool> GetDataColumn()
        {
            // ID is the only column added with the flag set to true; the others use AddProperty's
            // default.
            return new Dictionary<string, bool>()
                .AddProperty<Models.IPRedirectList>(m => m.ID, true)
                .AddProperty<Models.IPRedirectList>(m => m.Title)
                .AddProperty<Models.IPRedirectList>(m => m.IsoCodes)
                .AddProperty<Models.IPRedirectList>(m => m.RedirectUrl)
                .AddProperty<Models.IPRedirectList>(m => m.Status)
                .AddProperty<Models.IPRedirectList>(m => m.SortTime)
                .AddProperty<Models.IPRedirectList>(m => m.AddTime)
                .AddProperty<Models.IPRedirectList>(m => m.AddIp)
                .AddProperty<Models.IPRedirectList>(m => m.LastTime)
                .AddProperty<Models.IPRedirectList>(m => m.LastIp);
        }
        /// <summary>
        /// Returns model.ID, read after InsertEntity succeeds, or -1 when the insert reports
        /// failure.
        /// </summary>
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
            return WriteContext.DeleteEntity(model => model.ID == id);
        }
        public static bool DeleteList(IList<long> idlist)
        {
            // The id list is used inside the predicate, so one delete call covers every row whose
            // ID is in the list.
            return WriteContext.DeleteEntity(model => idlist.Contains(model.ID));
        }
        public static Models.IPRedirectList GetModelbyId(long Id)
        {
            // Passes 1 with an ID filter and ID ordering to GetAllList, then returns the first
            // row, or null when the result is null or empty.
            IList<Models.IPRedirectList> dt = GetAllList(1, model => model.ID == Id, model => model.ID);
            if (dt != null && dt.Count > 0)
            {
                return dt[0];
            }
            return null;
        }
    }
}
