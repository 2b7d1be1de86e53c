/*
 * Records administrator operations in the database; every public overload funnels into Save. Save
 * inserts one Sys_OperLog row, then one Sys_OperLogDtl row for the single model pair and one for
 * each item of the batch list, each holding JSON snapshots. The header must be saved first so that
 * its generated id can link the detail rows. Any failure inside Save is written to log4net and
 * swallowed, so the caller carries on.
 */
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Common.Define
{
    /// <summary>
    /// 操作日志：每次操作写一条 Sys_OperLog，涉及的数据各写一条 Sys_OperLogDtl（操作前后的 JSON）
    /// </summary>
    public class SetLog
    {
        /// <summary>
        /// 写操作日志（不涉及数据）
        /// </summary>
        /// <param name="operLog">页面或接口基类建立的日志（已有操作人 operatorId）</param>
        /// <param name="page">页面文件名</param>
        /// <param name="pageName">页面名称</param>
        /// <param name="type">操作类型（Configure.OperatorType）</param>
        public static void SetOperLog(Sys_OperLog operLog, string page, string pageName, int type)
        {
            // With no table name and no data, Save writes only the header row.
            Save<object>(operLog, null, page, pageName, type, null, null, null);
        }

        /// <summary>
        /// 写操作日志并注明操作的表
        /// </summary>
        public static void SetOperLog(Sys_OperLog operLog, string tableName, string page, string pageName, int type)
        {
            // Only the table name is recorded, and no detail rows are written.
            Save<object>(operLog, tableName, page, pageName, type, null, null, null);
        }

        /// <summary>
        /// 写操作日志和日志详情
        /// </summary>
        /// <param name="model">添加、删除的数据或修改后的数据</param>
        /// <param name="oldModel">修改前的数据</param>
        /// <param name="liEntity">批量操作的数据</param>
        public static void SetOperLog<T>(Sys_OperLog operLog, string page, string pageName, int type, T model = null, T oldModel = null, List<T> liEntity = null) where T : class
        {
            // The table name is the entity type's name, e.g. Goods_Goods for
            // SetOperLog<Goods_Goods>.
            Save(operLog, typeof(T).Name, page, pageName, type, model, oldModel, liEntity);
        }

        private static void Save<T>(Sys_OperLog operLog, string tableName, string page, string pageName, int type, T model, T oldModel, List<T> liEntity) where T : class
        {
            //没有登录的管理员时不记录
            if (operLog == null)
            {
                return;
            }
            try
            {
                using (var db = new syvitiaEntities())
                {
                    operLog.id = 0;
                    operLog.page = page;
                    operLog.pageName = pageName;
                    operLog.tableName = tableName;
                    operLog.type = type;
                    operLog.operatorDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    db.Sys_OperLog.Add(operLog);
                    // This is saved first so operLog.id holds the generated key before the detail
                    // rows reference it.
                    db.SaveChanges();

                    //删除的数据记为操作前的数据
                    bool isDelete = type == (int)Configure.OperatorType.delete;
                    // A delete logs whichever of model or oldModel is given as the old JSON.
                    // Otherwise both sides are stored, so an add has only newJson and an update
                    // has both.
                    if (model != null || oldModel != null)
                    {
                        Sys_OperLogDtl dtl = new Sys_OperLogDtl();
                        dtl.operLogId = operLog.id;
                        if (isDelete)
                        {
                            // When both are given, model wins over oldModel.
                            dtl.oldJson = ToJson(model ?? oldModel);
                        }
                        else
                        {
                            dtl.newJson = ToJson(model);
                            dtl.oldJson = ToJson(oldModel);
                        }
                        db.Sys_OperLogDtl.Add(dtl);
                    }
                    // Each batch item gets its own detail row; a delete stores it as oldJson,
                    // anything else as newJson.
                    if (liEntity != null)
                    {
                        foreach (T item in liEntity)
                        {
                            Sys_OperLogDtl dtl = new Sys_OperLogDtl();
                            dtl.operLogId = operLog.id;
                            if (isDelete)
                            {
                                dtl.oldJson = ToJson(item);
                            }
                            else
                            {
                                dtl.newJson = ToJson(item);
                            }
                            db.Sys_OperLogDtl.Add(dtl);
                        }
                    }
                    // The second save commits all the detail rows together.
                    db.SaveChanges();
                    db.Entry(operLog).State = System.Data.Entity.EntityState.Detached;
                }
            }
            catch (Exception ex)
            {
                //日志写入失败不影响已完成的操作
                LogHelper.ErrorLog(typeof(SetLog), ex);
            }
        }

        private static string ToJson(object obj)
        {
            // Null stays null, so an absent side leaves its column null.
            return obj == null ? null : JsonConvert.SerializeObject(obj);
        }
    }
}
