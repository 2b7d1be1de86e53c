/*
 * Handles the admin menu grid through three actions chosen by the act parameter. getList returns a
 * sorted slice of menu rows. del removes a menu after a permission check and a child-menu check.
 * edit copies posted form fields onto the stored menu by reflection and then updates it. del and
 * edit both reply through a ResultData whose status and message are set in a finally block and
 * serialized afterwards, so they answer with JSON even after an exception. getList rows map to
 * MenuResult, which adds readable button names and the parent menu's name.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
namespace syvitia.admin.page.ashx.menu
{
    public class menu : BaseHandle
    {
        /// <summary>
        /// Also gates del and edit: when true, permission.buttonIds must contain the numeric delete
        /// or edit operator id as a string, or the action answers NoAuthorize.
        /// </summary>
        private bool isCheck = true;     //是否验证权限,即验证该操作是否需要判断账户权限

        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_Menu> dao_Menu = new BaseDao<Sys_Menu>();

            context.Response.ContentType = "text/plain";

            string act = context.Request.Params["act"];

            CheckRole(isCheck);

            #region 获取菜单列表

            // Unlike the other list handlers, this writes a bare JSON array with no total, and the
            // outer query has no TOP, so every row after the offset is returned.
            if (act == "getList")
            {
                try
                {
                    //获得页面参数
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);   // 页数
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);       // 行数
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    string menuName = context.Request.Params["menuName"].Trim();

                    // sortName is spliced into ORDER BY, so a value containing anything but
                    // letters, digits, underscores and dots is dropped and s.sort is used instead;
                    // for example menuName is kept, but "menuName desc" is discarded.
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z0-9_\.]+$"))
                    {
                        sortName = null;
                    }
                    // Only asc or desc in any letter case survive; anything else, including null,
                    // becomes empty so the database's default ascending order applies.
                    if (!string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase))
                    {
                        sortOrder = "";
                    }

                    //2.构建查询列表的sql 根据rownumber进行分页
                    string sql = "";
                    sql += "SELECT * FROM  ";  //根据页面列表大小 进行分页
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + ((string.IsNullOrEmpty(sortName)) ? "s.sort" : sortName) + " " + sortOrder + " ) AS rownumber,s.*";
                    sql += " from [Sys_Menu] s where 1=1 ";
                    // The LIKE clause is added only for a non-empty name, but @menuName is passed
                    // to the query either way and is simply unused without it.
                    if (!string.IsNullOrEmpty(menuName))
                    {
                        sql += " and s.menuName like @menuName";
                    }
                    // Offset example: pageNumber 1 gives rownumber > 0, so all rows; pageNumber 2
                    // with pageSize 10 skips the first 10 and returns the rest.
                    sql += ")A where rownumber > " + (pageSize * (pageNumber - 1));

                    List<MenuResult> dataList = db.Database.SqlQuery<MenuResult>(sql, new SqlParameter("@menuName", "%" + menuName + "%")).ToList();

                    //4.序列化json数据
                    string dataResult = JsonConvert.SerializeObject(dataList);

                    //5.返回给前台页面数据
                    context.Response.Write(dataResult);

                    //设置操作日志参数

                    SetLog.SetOperLog(operLog,
                        "Sys_Menu",
                        context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(),
                        "菜单列表页面",
                        (int)Configure.OperatorType.varied
                        );
                }
                catch (Exception ex)
                {
                    // Only logged; when the failure comes before the Write, the response stays
                    // empty.
                    LogHelper.ErrorLog(GetType(), ex);
                }
            }
            #endregion

            #region 删除菜单
            if (act == "del")
            {
                //返回给前台的结果
                ResultData rm = new ResultData();
                int status = (int)StatusCodeEnum.Success;
                string content = EnumExtension.GetEnumText(StatusCodeEnum.Success);

                try
                {
                    // The short-circuit means permission is read only when isCheck is true; the
                    // required operator id is the enum value formatted as a decimal string.
                    if (isCheck == false || permission.buttonIds.Contains(((int)Configure.OperatorType.delete).ToString()))
                    {
                        // The id is read from the posted form only, not from the query string.
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        Sys_Menu menuModel = dao_Menu.GetById(id);
                        // A menu with an empty parentSn is treated as top level. It is deleted
                        // only when no other menu has its menuSn as parentSn; a menu that has a
                        // parentSn is deleted directly.
                        if (string.IsNullOrEmpty(menuModel.parentSn))
                        {
                            //判断是否有子菜单
                            Sys_Menu menu = db.Sys_Menu.FirstOrDefault(b => b.parentSn == menuModel.menuSn);
                            if (menu == null)
                            {
                                dao_Menu.Delete(menuModel);    //调用数据访问层方法        

                                //设置日志参数
                                SetLog.SetOperLog(operLog,
                                    context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(),
                                     "菜单列表页面",
                                    (int)Configure.OperatorType.delete,
                                    menuModel,
                                    null,
                                    null);
                            }
                            else
                            {
                                // The delete is refused and nothing is removed; the message tells
                                // the user to delete the submenus first.
                                status = (int)StatusCodeEnum.DeleteError;
                                content = "请先删除该菜单下的子菜单";
                            }
                        }
                        else
                        {
                            dao_Menu.Delete(menuModel);    //调用数据访问层方法        

                            //设置日志参数
                            SetLog.SetOperLog(operLog,
                                context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(),
                                 "菜单列表页面",
                                (int)Configure.OperatorType.delete,
                                menuModel,
                                null,
                                null);
                        }

                    }
                    else
                    {
                        status = (int)StatusCodeEnum.NoAuthorize;
                        content = EnumExtension.GetEnumText(StatusCodeEnum.NoAuthorize);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a failed id conversion or a failed lookup, ends as
                    // ServerError with the generic text, and the detail goes only to the error
                    // log.
                    status = (int)StatusCodeEnum.ServerError;
                    content = EnumExtension.GetEnumText(StatusCodeEnum.ServerError);
                    LogHelper.ErrorLog(GetType(), ex);
                }
                finally
                {
                    // Runs on every path, so the success, refusal and error outcomes all end up in
                    // rm before it is serialized below.
                    rm.statusCode = status;
                    rm.info = content;
                }
                context.Response.Write(JsonConvert.SerializeObject(rm));
            }
            #endregion

            #region 修改菜单
            if (act == "edit")
            {
                //返回给前台的结果
                ResultData rm = new ResultData();
                int status = (int)StatusCodeEnum.Success;
                string content = EnumExtension.GetEnumText(StatusCodeEnum.Success);

                try
                {
                    if (isCheck == false || permission.buttonIds.Contains(((int)Configure.OperatorType.edit).ToString()))
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);

                        // The clone is taken before any property is changed, so the operation log
                        // can receive both the new and the original values.
                        Sys_Menu menuModel = dao_Menu.GetById(id);  //调用数据访问层方法

                        //深度克隆 保留修改前的原始数据
                        Sys_Menu oldMenu = Common.Define.BindHelper.CloneV2<Sys_Menu, Sys_Menu>.Trans(menuModel);

                        Type dtType = typeof(Sys_Menu);     //获取编辑对象类型
                        System.Reflection.PropertyInfo[] pifArr = dtType.GetProperties();           // 找到属性的集合
                        // Each public property of Sys_Menu is looked up in the posted form by its
                        // exact name. An absent or empty field leaves the stored value unchanged,
                        // so this action cannot clear a field. int and decimal fields, nullable or
                        // not, are converted (sort=5 becomes int 5); every other property receives
                        // the raw form string.
                        foreach (var pif in pifArr)                         //遍历 属性集合
                        {
                            string column = pif.Name;                       // 得到此时属性的 数据库表中的列名
                            object value = context.Request.Form[column];    // 根据列名 得到request请求中的相应结果 
                            if (value != null && !value.ToString().Equals(""))
                            {
                                if (pif.PropertyType == typeof(int) || pif.PropertyType == typeof(int?))
                                {
                                    pif.SetValue(menuModel, Convert.ToInt32(value));
                                }
                                else if (pif.PropertyType == typeof(decimal) || pif.PropertyType == typeof(decimal?))
                                {
                                    pif.SetValue(menuModel, Convert.ToDecimal(value));
                                }
                                else
                                {
                                    pif.SetValue(menuModel, value);
                                }
                            }
                        }

                        // Saves every property of the loaded entity, whether or not it was posted.
                        dao_Menu.Update(menuModel);

                        //设置操作日志参数
                        SetLog.SetOperLog(operLog,
                            context.Request.UrlReferrer.ToString().Split('/').Last().Split('?').First(),
                            "菜单列表页面",
                            (int)Configure.OperatorType.edit,
                            menuModel,
                            oldMenu,
                            null
                            );

                    }
                    else
                    {
                        status = (int)StatusCodeEnum.NoAuthorize;
                        content = EnumExtension.GetEnumText(StatusCodeEnum.NoAuthorize);
                    }
                }
                catch (Exception ex)
                {
                    status = (int)StatusCodeEnum.ServerError;
                    content = EnumExtension.GetEnumText(StatusCodeEnum.ServerError);
                    LogHelper.ErrorLog(GetType(), ex);
                }
                finally
                {
                    rm.statusCode = status;
                    rm.info = content;
                }
                context.Response.Write(JsonConvert.SerializeObject(rm));
            }
            #endregion
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// sqlQuery字段映射类  @@@ 固定写法 必须继承实体对象类 @@@
        /// </summary>
        public class MenuResult : Sys_Menu
        {
            public string buttonNames
            {
                get
                {
                    string buttonNames = "";
                    // Turns a comma list such as "10,30" into the OperatorType names, each followed
                    // by a space; a non-numeric id throws.
                    if (buttonIds != null)
                    {
                        // RemoveEmptyEntries drops the blanks from inputs such as "10,,30," so
                        // only real ids are looked up.
                        String[] ids = buttonIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (ids.Length == 0)
                        {
                            buttonNames = "";
                        }
                        else
                        {
                            for (int i = 0; i < ids.Length; i++)
                            {
                                // An id with no OperatorType member makes GetName return null,
                                // which concatenates as empty, so only the trailing space is added
                                // for it.
                                buttonNames += Enum.GetName(typeof(Configure.OperatorType), Convert.ToInt32(ids[i])) + " ";
                            }
                        }
                    }
                    else
                    {
                        buttonNames = "";
                    }
                    return buttonNames;
                }
                set { }
            }

            public string parentNames
            {
                get
                {
                    string parentNames = "";

                    if (parentSn != null)
                    {
                        BaseDao<Sys_Menu> dao_Menu = new BaseDao<Sys_Menu>();
                        // Runs one query for every serialized row that has a parentSn, with single
                        // quotes doubled inside the literal. If several menus share that menuSn,
                        // the last one's name is kept; if none do, the result is an empty string.
                        List<Sys_Menu> menu = dao_Menu.GetListBySql("select *from Sys_Menu where menuSn='" + parentSn.Replace("'", "''") + "'");

                        foreach (var m in menu)
                        {
                            parentNames = m.menuName;
                        }
                    }
                    else
                    {
                        parentNames = "";
                    }
                    return parentNames;

                }
                set { }
            }
        }


    }
}
