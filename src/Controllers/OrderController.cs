/*
 * Serves order endpoints over HTTP POST: listing a user's orders, cancelling one, creating orders
 * from a list of goods, searching one order, and an update action. The list, cancel, create and
 * search actions first look the user up in Sys_Users by the posted userId and answer CheckUserFail
 * when none is found. The list and search actions read with raw SQL on the syvitiaEntities
 * context. Cancel and create write through the BaseDao helpers built in the constructor. Every
 * action starts at OK, overwrites status and info as failures occur, and logs any exception as
 * Error. A finally block copies status and info into the result, so every response carries them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Model;
using Common;
using Common.API;
using Common.Define;
using syvitia.Models.ResultModel;
using syvitia.Models.QueryModel;
using syvitia.Models;

namespace syvitia.Controllers {
    /// <summary>
    /// 订单模块
    /// </summary>
    public class OrderController : ApiController {
        /// <summary>
        /// Writes Order_Order rows. CancelOrder updates through it and CreateOrder inserts through
        /// it, while reads go through the db context.
        /// </summary>
        private BaseDao<Order_Order> baseDao = null;
        private BaseDao<Pay_InOutDetail> payInOutDetailDao = null;
        private BaseDao<User_DeliveryAddress> addressBaseDao = null;
        private BaseDao<Goods_Goods> goodsBaseDao = null;
        private syvitiaEntities db = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public OrderController() {
            this.baseDao = new BaseDao<Order_Order>();
            this.payInOutDetailDao = new BaseDao<Pay_InOutDetail>();
            this.addressBaseDao = new BaseDao<User_DeliveryAddress>();
            this.goodsBaseDao = new BaseDao<Goods_Goods>();
            this.db = new syvitiaEntities();
        }

        #region 订单列表

        /// <summary>
        /// 订单列表
        /// </summary>
        [HttpPost]
        public ResultList<OrderResult> GetOrderList(GetUserIdOrderQuery entity) {
            ResultList<OrderResult> result = new ResultList<OrderResult>();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();

            try {
                // With no matching user the query is skipped, body is not set, and the answer is
                // CheckUserFail.
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null) {
                    string wherestr = "";
                    wherestr += " SELECT * FROM ";
                    // ROW_NUMBER numbers rows by descending order id, newest first. The outer
                    // filter rownumber > 0 keeps every row, so all matching orders come back
                    // unpaged. The left join adds the goods title and firstPic, which stay null
                    // when the goods row is missing.
                    wherestr += " (SELECT ROW_NUMBER() OVER ( ORDER BY c.Id desc ) AS rownumber, c.*,ca.title,ca.firstPic";
                    wherestr += " from Order_Order c left join Goods_Goods ca on c.goodsId=ca.id ";
                    wherestr += " where 1=1 ";

                    // An orderState of 0 means no single state was requested, so the else branch
                    // appends conditions for the four listed states instead.
                    if (entity.orderState != 0) {
                        wherestr += " and c.orderState = " + entity.orderState;
                    } else {
                        wherestr += " and c.orderState = " + (int)OrderStateEnum.待支付 + " or c.orderState = " + (int)OrderStateEnum.已支付 + " or c.orderState = " + (int)OrderStateEnum.已发货 + " or c.orderState = " + (int)OrderStateEnum.已完成 + " ";
                    }

                    // The owner filter sits in the outer query and works on the columns of derived
                    // table A, which include usersId from c.*.
                    wherestr += " ) A where rownumber > 0 and usersId =" + user.id;

                    // Entity Framework maps the result columns onto OrderResult by name.
                    var retList = db.Database.SqlQuery<OrderResult>(wherestr).ToList();

                    result.body = retList;
                } else {
                    statusCode = (int)StatusCodeEnum.CheckUserFail;
                    info = StatusCodeEnum.CheckUserFail.GetEnumText();
                }
            } catch (Exception ex) {
                statusCode = (int)StatusCodeEnum.Error;
                info = StatusCodeEnum.Error.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            } finally {
                result.statusCode = statusCode;
                result.info = info;
            }

            return result;
        }

        #endregion

        #region 取消订单

        /// <summary>
        /// 取消订单
        /// </summary>
        [HttpPost]
        public ResultData CancelOrder(CancelOrderQuery entity) {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();

            try {
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null) {
                    // The lookup matches both the order id and its owner, so only an order of the
                    // posted user is found.
                    var model = db.Order_Order.FirstOrDefault(o => o.id == entity.id && o.usersId == entity.userId);
                    if (model != null) {
                        model.orderState = (int)OrderStatusEnum.refund;
                    }
                    // The outcome of the save decides between OK and CancelOrderFail.
                    bool flag = this.baseDao.Update(model);
                    if (flag) {
                        statusCode = (int)StatusCodeEnum.OK;
                        info = StatusCodeEnum.OK.GetEnumText();
                    } else {
                        statusCode = (int)StatusCodeEnum.CancelOrderFail;
                        info = StatusCodeEnum.CancelOrderFail.GetEnumText();
                    }
                } else {
                    statusCode = (int)StatusCodeEnum.CheckUserFail;
                    info = StatusCodeEnum.CheckUserFail.GetEnumText();
                }
            } catch (Exception ex) {
                statusCode = (int)StatusCodeEnum.Error;
                info = StatusCodeEnum.Error.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            } finally {
                result.statusCode = statusCode;
                result.info = info;
            }

            return result;
        }

        #endregion

        #region 创建订单
        /// <summary>
        /// 创建订单
        /// </summary>
        [HttpPost]
        public ResultData CreateOrder(CreateOrderQuery entity) {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();

            try {
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null) {

                    string returnValue = string.Empty;

                    //商品类型数量
                    List<goodsOrder> goodsList = entity.goodsOrderList;
                    // Each entry in goodsOrderList becomes its own Order_Order row. An empty list
                    // inserts nothing and returns an empty body with OK. A null list throws, and
                    // the catch reports it as Error.
                    if (goodsList.Count > 0) {
                        //类型存在
                        foreach (var model in goodsList) {
                            var order = new Order_Order();
                            // Both numbers take the form yyyyMMddHHmmss followed by seven
                            // fraction-of-second digits, and the pay number adds a "pay|" prefix.
                            // Each line makes its own DateTime.Now call, so the two numbers can
                            // differ in their last digits.
                            order.payOrderNO = "pay|" + DateTime.Now.ToString("yyyyMMddHHmmssfffffff");
                            order.goodsOrderNO = DateTime.Now.ToString("yyyyMMddHHmmssfffffff");
                            order.goodsId = Convert.ToInt32(model.goodsId);
                            order.usersId = entity.userId;
                            order.goodsNum = Convert.ToInt32(model.goodsNum);
                            var goods = goodsBaseDao.GetById(Convert.ToInt32(model.goodsId));
                            // The total is unit sellPrice times quantity: a sellPrice of 12.5 and
                            // a goodsNum of 3 give 37.5. An unknown goods id still creates the
                            // order, with a total of 0 and a null orderType.
                            order.totalPrice = (goods == null ? 0 : goods.sellPrice) * Convert.ToInt32(model.goodsNum);
                            // The creation time is stored as text in yyyy-MM-dd HH:mm:ss form, and
                            // postage below is likewise a fixed text value.
                            order.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            order.orderType = goods == null ? null : goods.goodsType;
                            order.orderState = (int)OrderStatusEnum.noPayment;
                            order.deliveryAddressId = entity.deliveryAddressId;
                            order.postage = "0.00";

                            //根据选中地址显示
                            if (entity.deliveryAddressId != 0) {
                                var address = addressBaseDao.GetById(entity.deliveryAddressId);
                                //只能用本人的收货地址
                                if (address == null || address.userId != entity.userId) {
                                    statusCode = (int)StatusCodeEnum.CreateOrderFail;
                                    info = StatusCodeEnum.CreateOrderFail.GetEnumText();
                                    // A missing address, or one owned by another user, skips only
                                    // this item. The loop goes on with the rest, so the body can
                                    // list created ids while statusCode reads CreateOrderFail.
                                    continue;
                                }
                                order.name = address.name;
                                order.phone = address.phone;
                                order.prov = address.prov;
                                order.city = address.city;
                                order.area = address.area;
                                order.address = address.address;
                            }

                            bool flag = baseDao.Insert(order);
                            if (flag) {
                                // The ids read from each saved order are collected with a trailing
                                // comma. A failed insert sets CreateOrderFail, but later items are
                                // still tried.
                                returnValue += order.id.ToString() + ",";
                            } else {
                                statusCode = (int)StatusCodeEnum.CreateOrderFail;
                                info = StatusCodeEnum.CreateOrderFail.GetEnumText();
                            }
                        }
                    }

                    // TrimEnd drops the final comma, so "15,16," becomes "15,16". With no
                    // successful insert the body is an empty string.
                    result.body = returnValue.TrimEnd(',');
                } else {
                    statusCode = (int)StatusCodeEnum.CheckUserFail;
                    info = StatusCodeEnum.CheckUserFail.GetEnumText();
                }
            } catch (Exception ex) {
                statusCode = (int)StatusCodeEnum.Error;
                info = StatusCodeEnum.Error.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            } finally {
                result.statusCode = statusCode;
                result.info = info;
            }

            return result;
        }

        #endregion

        #region 更新订单
        /// <summary>
        /// 更新订单
        /// </summary>
        [HttpPost]
        public ResultData updateOrder(updateOrderQuery entity) {
            ResultData result = new ResultData();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();

            try {
                statusCode = (int)StatusCodeEnum.OK;
                info = StatusCodeEnum.OK.GetEnumText();
            } catch (Exception ex) {
                statusCode = (int)StatusCodeEnum.Error;
                info = StatusCodeEnum.Error.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            } finally {
                result.statusCode = statusCode;
                result.info = info;
            }

            return result;
        }
        #endregion

        #region 订单搜索
        /// <summary>
        /// 订单搜索
        /// </summary>
        [HttpPost]
        public ResultList<Order_Order> SearchOrder(SearchOrderQuery entity) {
            ResultList<Order_Order> result = new ResultList<Order_Order>();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();

            try {
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null) {
                    // The order id and owner are passed as SqlParameters. The query returns only
                    // rows matching both, so another user's order yields an empty list with OK.
                    string wheerstr = "select * from Order_Order where id=@orderId and usersId=@userId";
                    List<Order_Order> list = db.Database.SqlQuery<Order_Order>(wheerstr,
                        new SqlParameter("@orderId", entity.orderId),
                        new SqlParameter("@userId", entity.userId)).ToList();
                    if (list != null) {
                        result.body = list;
                    }
                } else {
                    statusCode = (int)StatusCodeEnum.CheckUserFail;
                    info = StatusCodeEnum.CheckUserFail.GetEnumText();
                }
            } catch (Exception ex) {
                statusCode = (int)StatusCodeEnum.Error;
                info = StatusCodeEnum.Error.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            } finally {
                result.statusCode = statusCode;
                result.info = info;
            }

            return result;
        }
        #endregion
    }
}
