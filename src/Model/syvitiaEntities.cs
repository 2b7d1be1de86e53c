/*
 * Entity Framework 6 context for the shop database, connecting through the config connection
 * string syvitiaEntities. Each DbSet property maps one table named after its class, with the id
 * column as key. OnModelCreating finds the context's own DbSet properties by reflection, so adding
 * a DbSet is enough to map a new table. Classes in the assembly that derive from one of those
 * entity types stay out of the model. The static constructor runs once, before the first instance,
 * and switches off database initialization for every context of this type.
 */
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Model
{
    /// <summary>
    /// 数据库上下文：每张表一个 DbSet，表名与类名相同，主键 id（自增）
    /// </summary>
    public class syvitiaEntities : DbContext
    {
        static syvitiaEntities()
        {
            //数据库由 App_Data/schema.sql 建立，不做初始化和迁移检查
            Database.SetInitializer<syvitiaEntities>(null);
        }

        /// <summary>
        /// The name= form makes EF take the connection string only from the application config, and
        /// throw if no entry of that name exists, instead of building a database name by
        /// convention.
        /// </summary>
        public syvitiaEntities()
            : base("name=syvitiaEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            //表名即类名，不加复数
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            modelBuilder.Types().Configure(t => t.HasKey("id"));
            //继承实体的查询结果类（如 orderResult : Order_Order）不是表，不映射
            var tables = GetType().GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(p => p.PropertyType.GetGenericArguments()[0]).ToList();
            // Example: a class deriving from Order_Order is assignable to Order_Order but is not
            // itself a DbSet type, so it is ignored, while Order_Order stays mapped.
            modelBuilder.Ignore(GetType().Assembly.GetTypes().Where(t => !tables.Contains(t) && tables.Any(e => e.IsAssignableFrom(t))));
            base.OnModelCreating(modelBuilder);
        }

        public virtual DbSet<Goods_Goods> Goods_Goods { get; set; }
        public virtual DbSet<Goods_ShoppingCart> Goods_ShoppingCart { get; set; }
        public virtual DbSet<Like_Goods> Like_Goods { get; set; }
        public virtual DbSet<Order_Order> Order_Order { get; set; }
        public virtual DbSet<Pay_InOutDetail> Pay_InOutDetail { get; set; }
        public virtual DbSet<Pay_With> Pay_With { get; set; }
        public virtual DbSet<Sys_Admin> Sys_Admin { get; set; }
        public virtual DbSet<Sys_Banner> Sys_Banner { get; set; }
        public virtual DbSet<Sys_BaseSet> Sys_BaseSet { get; set; }
        public virtual DbSet<Sys_Menu> Sys_Menu { get; set; }
        public virtual DbSet<Sys_OperLog> Sys_OperLog { get; set; }
        public virtual DbSet<Sys_OperLogDtl> Sys_OperLogDtl { get; set; }
        public virtual DbSet<Sys_Permission> Sys_Permission { get; set; }
        public virtual DbSet<Sys_Role> Sys_Role { get; set; }
        public virtual DbSet<Sys_Users> Sys_Users { get; set; }
        public virtual DbSet<Sys_VerificationCode> Sys_VerificationCode { get; set; }
        public virtual DbSet<User_DeliveryAddress> User_DeliveryAddress { get; set; }
        public virtual DbSet<User_Rela> User_Rela { get; set; }
    }
}
