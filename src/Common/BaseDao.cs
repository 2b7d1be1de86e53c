/*
 * Generic Entity Framework data access for one entity type T. Every method opens its own
 * syvitiaEntities context in a using block, does one read or write, and disposes the context. No
 * state is shared between calls, so they can be made in any order. Reads come back detached or
 * untracked, so a caller can load an entity with GetById or GetEntityByQuery, change it, and pass
 * it to Update or Delete, which attach it to a fresh context. Writes return true when SaveChanges
 * or the SQL command affected at least one row.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// 通用数据访问类：每个方法用一个新的数据库上下文完成一次操作，
    /// 取出的实体不被跟踪，可以在别的上下文取出后再交给这里修改或删除。
    /// </summary>
    /// <typeparam name="T">实体类型（表名与类名相同，主键 id）</typeparam>
    public class BaseDao<T> where T : class, new()
    {
        #region 查询

        /// <summary>
        /// 按主键取一条记录，没有时返回 null
        /// </summary>
        public T GetById(int id)
        {
            using (var db = new syvitiaEntities())
            {
                // Find returns null when no row has this key; a brand-new context holds no cached
                // entities, so it always queries the database.
                T entity = db.Set<T>().Find(id);
                if (entity != null)
                {
                    // Detaching leaves the returned object with no change-tracking link to the
                    // context that is about to be disposed.
                    db.Entry(entity).State = EntityState.Detached;
                }
                return entity;
            }
        }

        /// <summary>
        /// 执行查询语句（select * ...）取实体列表
        /// </summary>
        public List<T> GetListBySql(string sql, params object[] parameters)
        {
            using (var db = new syvitiaEntities())
            {
                // ToList runs the query while the context is still open; a lazy sequence
                // enumerated by the caller would run against a disposed context. Result columns
                // map to properties by name.
                return db.Database.SqlQuery<T>(sql, parameters).ToList();
            }
        }

        /// <summary>
        /// 按条件实体取第一条记录：条件实体中不为 null、不为默认值的属性都要相等；没有时返回 null
        /// </summary>
        public T GetEntityByQuery(T query)
        {
            using (var db = new syvitiaEntities())
            {
                // Builds p => p.a == v1 && p.b == v2 … from the query entity. For example, { id =
                // 0, name = "a", state = 10 } gives p.name == "a" && p.state == 10, because id is
                // a non-nullable int still at its default 0.
                ParameterExpression p = Expression.Parameter(typeof(T), "p");
                Expression body = null;
                foreach (PropertyInfo pro in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!pro.CanRead || !pro.CanWrite || pro.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    object value = pro.GetValue(query);
                    if (value == null)
                    {
                        continue;
                    }
                    Type type = pro.PropertyType;
                    // A filter on 0, false or another default of a non-nullable value type cannot
                    // be expressed. A nullable property holding 0 is still used, because its type
                    // has an underlying type.
                    if (type.IsValueType && Nullable.GetUnderlyingType(type) == null && value.Equals(Activator.CreateInstance(type)))
                    {
                        continue;
                    }
                    Expression equal = Expression.Equal(Expression.Property(p, pro), Expression.Constant(value, type));
                    body = body == null ? equal : Expression.AndAlso(body, equal);
                }
                // If no property qualifies, body stays null and the first row of the table is
                // returned; with no ordering, the database decides which row that is.
                IQueryable<T> set = db.Set<T>().AsNoTracking();
                if (body != null)
                {
                    set = set.Where(Expression.Lambda<Func<T, bool>>(body, p));
                }
                return set.FirstOrDefault();
            }
        }

        #endregion

        #region 增删改

        /// <summary>
        /// 添加，成功后实体的 id 为新记录的 id
        /// </summary>
        public bool Insert(T entity)
        {
            using (var db = new syvitiaEntities())
            {
                db.Set<T>().Add(entity);
                bool flag = db.SaveChanges() > 0;
                // Detaching after the save lets the same object, now carrying its new id, be
                // passed straight to Update or Delete.
                db.Entry(entity).State = EntityState.Detached;
                return flag;
            }
        }

        /// <summary>
        /// 修改：按主键把实体的全部字段写回；实体为 null 时返回 false
        /// </summary>
        public bool Update(T entity)
        {
            if (entity == null)
            {
                return false;
            }
            using (var db = new syvitiaEntities())
            {
                db.Set<T>().Attach(entity);
                // Modified marks every property as changed, so the UPDATE writes all columns,
                // including ones left null or default. Pass a fully loaded entity, such as one
                // from GetById.
                db.Entry(entity).State = EntityState.Modified;
                bool flag = db.SaveChanges() > 0;
                db.Entry(entity).State = EntityState.Detached;
                return flag;
            }
        }

        /// <summary>
        /// 删除一条记录；实体为 null 时返回 false
        /// </summary>
        public bool Delete(T entity)
        {
            if (entity == null)
            {
                return false;
            }
            using (var db = new syvitiaEntities())
            {
                // Remove only accepts tracked entities, so the detached entity is attached first;
                // only its key matters for the DELETE.
                db.Set<T>().Attach(entity);
                db.Set<T>().Remove(entity);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// 批量删除：ids 为逗号分隔的主键，例如 "1,2,3"
        /// </summary>
        public bool DeleteRange(string ids)
        {
            // " 1, 2,,3 " gives [1, 2, 3]. A non-number throws FormatException from
            // Convert.ToInt32, and a value beyond the int range throws OverflowException.
            List<int> idList = (ids ?? "").Split(',').Select(x => x.Trim()).Where(x => x != "").Select(x => Convert.ToInt32(x)).ToList();
            if (idList.Count == 0)
            {
                return false;
            }
            using (var db = new syvitiaEntities())
            {
                ParameterExpression p = Expression.Parameter(typeof(T), "p");
                Expression id = Expression.Property(p, "id");
                if (id.Type != typeof(int))
                {
                    // A key of another type, such as long or int?, is cast so that
                    // List<int>.Contains receives an int.
                    id = Expression.Convert(id, typeof(int));
                }
                // Entity Framework translates Contains on a constant list into SQL IN (1, 2, 3).
                Expression contains = Expression.Call(Expression.Constant(idList), typeof(List<int>).GetMethod("Contains"), id);
                // The matching rows are loaded first and then removed one by one on SaveChanges.
                // Ids with no row are ignored; if none match, the result is false.
                List<T> list = db.Set<T>().Where(Expression.Lambda<Func<T, bool>>(contains, p)).ToList();
                db.Set<T>().RemoveRange(list);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// 执行删除语句（delete from ... where ...）
        /// </summary>
        public bool DeleteRangeSql(string sql, params object[] parameters)
        {
            using (var db = new syvitiaEntities())
            {
                return db.Database.ExecuteSqlCommand(sql, parameters) > 0;
            }
        }

        #endregion
    }
}
