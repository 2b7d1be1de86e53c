/*
 * Exposes a user's shopping cart over Web API: listing, adding, editing and deleting one or
 * several cart rows. Each action starts from an OK status and overwrites it when a lookup or DAO
 * call fails. Any exception is logged and mapped to InternalServerError. In finally, the code and
 * its enum text are copied into the result, so a response carries a status even when an exception
 * was thrown. Reads go through the syvitiaEntities context (LINQ or raw SQL), while inserts,
 * updates and deletes go through the generic BaseDao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json;
using System.Net.Http;
using System.Xml.Serialization;
using System.Transactions;
using Model;
using Common;
using Common.API;
using Common.Define;
using syvitia.Models.ResultModel;
using syvitia.Models.QueryModel;




namespace syvitia.Controllers
{
    public class ShoppingCartController : ApiController
    {

        /// <summary>
        /// Writes cart rows; its Insert, Update, Delete and DeleteRange calls each return a bool
        /// that the actions turn into a status code.
        /// </summary>
        private BaseDao<Goods_ShoppingCart> baseDao = null;
        private BaseDao<Order_Order> orderBaseDao = null;
        /// <summary>
        /// Entity context used for the user checks and cart reads; it is created in the
        /// constructor, so it lives as long as this controller instance.
        /// </summary>
        private syvitiaEntities db = null;

        public ShoppingCartController()
        {

            baseDao = new BaseDao<Goods_ShoppingCart>();
            orderBaseDao = new BaseDao<Order_Order>();
            db = new syvitiaEntities();

        }
        /// <summary>
        ///获取购物车列表
        ///userId  用户ID
        /// </summary>
        [HttpPost]
        public ResultList<ShoppingCartResult> GetShoppingCartList(GetUserIdShoppingCartQuery entity)
        {
            ResultList<ShoppingCartResult> rst = new ResultList<ShoppingCartResult>();

            int statuscode = (int)StatusCodeEnum.OK;
            string statustext = StatusCodeEnum.OK.GetEnumText();
            try
            {
                // The user must exist before the cart is read; a missing user yields UserNotExist
                // with body left unset.
                Sys_Users user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    string sql = "";
                    sql += " SELECT * FROM ";
                    // ROW_NUMBER is taken over every cart row ordered by Id descending, before the
                    // userId filter, so one user's rows do not number from 1. The left join adds
                    // the goods title and keeps carts whose goods row is missing, giving them a
                    // null title.
                    sql += " (SELECT ROW_NUMBER() OVER ( ORDER BY c.Id desc ) AS rownumber, c.*,ca.title";
                    sql += " from Goods_ShoppingCart c left join Goods_Goods ca on c.goodsId=ca.id ";
                    sql += " where 1=1 ";
                    // ROW_NUMBER starts at 1, so rownumber > 0 holds for every row and only the
                    // userId filter narrows the result; the id is bound as parameter @p0 rather
                    // than concatenated into the text.
                    sql += " ) A where rownumber >0 and userId = @p0";

                    // SqlQuery fills ShoppingCartResult by matching column names to property
                    // names; a user with no cart rows gets an empty list, not null.
                    List<ShoppingCartResult> list = db.Database.SqlQuery<ShoppingCartResult>(sql, user.id).ToList<ShoppingCartResult>();
                    rst.body = list;

                }
                else
                {
                    statuscode = (int)StatusCodeEnum.UserNotExist;
                    statustext = StatusCodeEnum.UserNotExist.GetEnumText();
                }
            }
            catch (Exception e)
            {
                statuscode = (int)StatusCodeEnum.InternalServerError;
                statustext = StatusCodeEnum.InternalServerError.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                rst.statusCode = statuscode;
                rst.info = statustext;
            }

            return rst;
        }

        /// <summary>
        ///删除购物车
        ///id  购物车ID
        /// </summary>
        [HttpPost]
        public ResultData DeleteShoppingCart(GetIdShoppingCartQuery entity)
        {
            ResultData rst = new ResultData();

            int statuscode = (int)StatusCodeEnum.OK;
            string statustext = StatusCodeEnum.OK.GetEnumText();
            try
            {
                // The row is found by cart id alone; this request carries no userId, so no
                // ownership check is made here.
                Goods_ShoppingCart shoppingCart = db.Goods_ShoppingCart.FirstOrDefault(p => p.id == entity.id);

                // A false return is reported as FailedDeleted; an exception from the DAO falls to
                // the catch and becomes InternalServerError.
                bool result = baseDao.Delete(shoppingCart);
                if (result == true)
                {
                    statuscode = (int)StatusCodeEnum.OK;
                    statustext = StatusCodeEnum.OK.GetEnumText();
                }
                else
                {
                    statuscode = (int)StatusCodeEnum.FailedDeleted;
                    statustext = StatusCodeEnum.FailedDeleted.GetEnumText();
                }
            }
            catch (Exception e)
            {
                statuscode = (int)StatusCodeEnum.InternalServerError;
                statustext = StatusCodeEnum.InternalServerError.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                rst.statusCode = statuscode;
                rst.info = statustext;
            }

            return rst;
        }

        /// <summary>
        ///加入购物车
        ///userId  用户ID
        ///goodsId 商品ID
        ///goodsNum 购物车数量
        /// </summary>
        [HttpPost]
        public ResultData AddShoppingCart(ShoppingCartQuery entity)
        {
            ResultData rst = new ResultData();

            int statuscode = (int)StatusCodeEnum.OK;
            string statustext = StatusCodeEnum.OK.GetEnumText();
            try
            {
                Sys_Users user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    // Every call inserts a new row; no existing row for the same user and goods is
                    // looked up or merged, so adding goods 7 twice gives two separate rows.
                    Goods_ShoppingCart shoppingCart = new Goods_ShoppingCart();
                    shoppingCart.userId = entity.userId;
                    shoppingCart.goodsId = entity.goodsId;
                    shoppingCart.goodsNum = entity.goodsNum;

                    // A false Insert is reported as FailedCreated.
                    bool result = baseDao.Insert(shoppingCart);
                    if (result == true)
                    {
                        statuscode = (int)StatusCodeEnum.OK;
                        statustext = StatusCodeEnum.OK.GetEnumText();
                    }
                    else
                    {
                        statuscode = (int)StatusCodeEnum.FailedCreated;
                        statustext = StatusCodeEnum.FailedCreated.GetEnumText();
                    }
                }
                else
                {
                    statuscode = (int)StatusCodeEnum.UserNotExist;
                    statustext = StatusCodeEnum.UserNotExist.GetEnumText();
                }

            }
            catch (Exception e)
            {
                statuscode = (int)StatusCodeEnum.InternalServerError;
                statustext = StatusCodeEnum.InternalServerError.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                rst.statusCode = statuscode;
                rst.info = statustext;
            }

            return rst;
        }
        /// <summary>
        ///编辑购物车
        ///userId  用户ID
        ///goodsId 商品ID
        ///shoppingCartId购物车ID
        ///goodsNum 购物车数量
        /// </summary>
        public ResultData EditShoppingCart(EditShoppingCartQuery entity)
        {
            ResultData rst = new ResultData();

            int statuscode = (int)StatusCodeEnum.OK;
            string statustext = StatusCodeEnum.OK.GetEnumText();
            try
            {
                Sys_Users user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    // Matching on both cart id and userId keeps a user from editing another user's
                    // row; when nothing matches, goodsId and goodsNum are not set.
                    Goods_ShoppingCart shoppingCart = db.Goods_ShoppingCart.FirstOrDefault(s => s.id == entity.shoppingCartId && s.userId == entity.userId);
                    if (shoppingCart != null)
                    {
                        shoppingCart.goodsId = entity.goodsId;
                        shoppingCart.goodsNum = entity.goodsNum;
                    }

                    // A false Update is reported as InternalServerError rather than a separate
                    // modify-failed code.
                    bool result = baseDao.Update(shoppingCart);
                    if (result == true)
                    {
                        statuscode = (int)StatusCodeEnum.OK;
                        statustext = StatusCodeEnum.OK.GetEnumText();
                    }
                    else
                    {
                        statuscode = (int)StatusCodeEnum.InternalServerError;
                        statustext = StatusCodeEnum.InternalServerError.GetEnumText();
                    }
                }
                else
                {
                    statuscode = (int)StatusCodeEnum.UserNotExist;
                    statustext = StatusCodeEnum.UserNotExist.GetEnumText();
                }

            }
            catch (Exception e)
            {
                statuscode = (int)StatusCodeEnum.InternalServerError;
                statustext = StatusCodeEnum.InternalServerError.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                rst.statusCode = statuscode;
                rst.info = statustext;
            }

            return rst;
        }
        /// <summary>
        ///删除多个购物车
        ///ids  购物车ID集合
        /// </summary>
        [HttpPost]
        public ResultData DeleteRangeShoppingCart(GetIdsShoppingCartQuery entity)
        {
            ResultData rst = new ResultData();

            int statuscode = (int)StatusCodeEnum.OK;
            string statustext = StatusCodeEnum.OK.GetEnumText();
            bool result = false;
            try
            {
                // Null or empty ids skip DeleteRange and leave result false, so the response is
                // FailedDeleted rather than OK.
                if (!string.IsNullOrEmpty(entity.ids))
                {
                    // ids is handed over as the raw request string; how it is split and matched is
                    // decided inside BaseDao.DeleteRange.
                    result = baseDao.DeleteRange(entity.ids);
                }

                if (result == true)
                {
                    statuscode = (int)StatusCodeEnum.OK;
                    statustext = StatusCodeEnum.OK.GetEnumText();
                }
                else
                {
                    statuscode = (int)StatusCodeEnum.FailedDeleted;
                    statustext = StatusCodeEnum.FailedDeleted.GetEnumText();
                }
            }
            catch (Exception e)
            {
                statuscode = (int)StatusCodeEnum.InternalServerError;
                statustext = StatusCodeEnum.InternalServerError.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                rst.statusCode = statuscode;
                rst.info = statustext;
            }

            return rst;
        }
    }
}
