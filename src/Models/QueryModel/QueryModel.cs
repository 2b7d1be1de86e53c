/*
 * Request models that API actions bind from a query string or JSON body, one class per operation:
 * addresses, orders, carts, payments, withdrawals, sharing and SMS codes. They hold data only,
 * with no validation and no defaults beyond the language's. An int that is not supplied stays 0
 * and a string stays null, so an action cannot tell a missing userId from userId 0. Some classes
 * use public fields, others auto-properties, and a few mix both.
 */
using System.Collections.Generic;


namespace syvitia.Models.QueryModel
{
    /// <summary>
    /// 创建收货地址
    /// </summary>
    public class AddressQuery
    {
        public int userId { get; set; }

        public string name { get; set; }

        public string phone { get; set; }

        public string address { get; set; }

        /// <summary>
        /// isDefault is an int flag rather than a bool, and the code that reads it decides which
        /// value means default.
        /// </summary>
        public int isDefault { get; set; }
    }

    /// <summary>
    /// 传入userId获得相应的收货地址（查多条）
    /// </summary>
    public class GetUserIdAddressQuery
    {
        /// <summary>
        /// This type and the next two each narrow an address lookup: by owner, by owner plus
        /// default flag, or by address id.
        /// </summary>
        public int userId;
    }

    /// <summary>
    /// 传入userId和isDefault获得相应的收货地址（查单条默认收货地址）
    /// </summary>
    public class GetUserIdDefaultAddressQuery
    {
        public int userId;

        public int isDefault;
    }

    /// <summary>
    /// 传入Id获得相应的收货地址（查单条）
    /// </summary>
    public class GetIdAddressQuery
    {
        public int id;
    }

    /// <summary>
    /// 编辑地址
    /// </summary>
    public class EditAddressQuery
    {
        /// <summary>
        /// userId is a field while the other members are properties. It names the owner, and id
        /// names the address being edited.
        /// </summary>
        public int userId;

        public int id { get; set; }

        public string name { get; set; }

        public string phone { get; set; }

        public string address { get; set; }

        public int isDefault { get; set; }
    }

    /// <summary>
    /// 根据code获得openId
    /// </summary>
    public class GetOpenIdQuery
    {
        public string code { get; set; }
    }
    /// <summary>
    /// 根据Openid查询用户信息
    /// </summary>
    public class GetUserQuery
    {
        public string openId;
    }

    /// <summary>
    /// 根据商品Id获取信详
    /// </summary>
    public class GetGoodsByIdQuery
    {
        public int id;
    }
    /// <summary>
    /// 喜欢/取消喜欢
    /// </summary>
    public class LikeQuery
    {
        public int userId { get; set; }

        public int goodsId { get; set; }
    }

    /// <summary>
    /// 根据用户ID获取个人中心信息
    /// </summary>
    public class MyCenterQuery
    {

    }
    /// <summary>
    /// 余额支付
    /// </summary>
    public class BalancePayQuery
    {
        public string openId;
        public string payPassword;

        /// <summary>
        /// Several orders travel as one comma-separated string in orderIds.
        /// </summary>
        public string orderIds;
    }

    /// <summary>
    /// 根据用户ID和分享类型获取分享信息
    /// </summary>
    public class MyShareQuery
    {
        public int userId;

        /// <summary>
        /// type is a bare int, and the share kinds it can take are fixed by the code that reads it.
        /// </summary>
        public int type;

        public string openId;
    }

    /// <summary>
    /// 申请提现
    /// </summary>
    public class CreateWithdrawQuery
    {
        public int userId { get; set; }

        /// <summary>
        /// amt is decimal, so amounts keep exact cents instead of suffering binary floating-point
        /// rounding. Sign and limits are not checked here.
        /// </summary>
        public decimal amt { get; set; }

        public string remark { get; set; }

        public int withDrawWay { get; set; }
    }

    /// <summary>
    /// 记录分享详情
    /// </summary>
    public class MyShare
    {
        public string openId;
        public string pOpenId;
        public int goodsId;
    }

    /// <summary>
    /// 确认收货
    /// </summary>
    public class ConfirmGoodsQuery
    {
        public int userId;

        public int orderId;
    }

    /// <summary>
    /// 根据用户id查询是否设置支付密码
    /// </summary>
    public class PayPasswordQuery
    {
        public string openId;

        public string payPassword;
    }

    /// <summary>
    /// 修改用户信息
    /// </summary>
    public class UserInfoQuery
    {
        public string openId;
        public string alipayAccount;

        public string bankCardNo;

        public string openingBank;

        public string name;
    }

    /// <summary>
    /// 根据传入userId和orderId判断是否是第一次进来
    /// </summary>
    public class IsFirstQuery
    {
        public int userId;

        public int orderId;
    }

    /// <summary>
    /// 创建订单
    /// </summary>
    public class CreateOrderQuery
    {
        public int userId;
        /// <summary>
        /// 商品列表
        /// </summary>
        public List<goodsOrder> goodsOrderList;

        public int deliveryAddressId;

        public int payPath;
    }
    /// <summary>
    /// One line of an order: a product id with its quantity. goodsNum is an unchecked int, so 0 or
    /// negative values pass through unchanged.
    /// </summary>
    public class goodsOrder
    {
        public int goodsId;

        public int goodsNum;
    }
    /// <summary>
    /// 修改订单
    /// </summary>
    public class updateOrderQuery
    {
        /// <summary>
        /// Unlike CreateOrderQuery, this type carries no item list. Only the address, pay path and
        /// owner of an existing order are sent.
        /// </summary>
        public int orderId;

        public int deliveryAddressId;

        public int payPath;

        public int userId;
    }

    /// <summary>
    /// 传入userId获得我的订单
    /// </summary>
    public class GetUserIdOrderQuery
    {
        public int userId;

        public int orderState { get; set; }

        /// <summary>
        /// pageIndex selects a page of the listing, and the consumer decides whether counting
        /// starts at 0 or 1.
        /// </summary>
        public int pageIndex { get; set; }

    }
    /// <summary>
    /// 取消订单
    /// </summary>
    public class CancelOrderQuery
    {
        /// <summary>
        /// id is the order to cancel, while AutoCancelOrderQuery names the same value orderId.
        /// Clients must use each type's own member name.
        /// </summary>
        public int id { get; set; }

        public int userId { get; set; }
    }
    /// <summary>
    /// 自动取消订单
    /// </summary>
    public class AutoCancelOrderQuery
    {
        public int orderId { get; set; }

        public int userId { get; set; }
    }
    /// <summary>
    /// 查询订单详情
    /// </summary>
    public class SearchOrderQuery
    {
        public int orderId { get; set; }

        public int userId { get; set; }
    }

    /// <summary>
    /// 查询支付出入账明细
    /// </summary>
    public class PayInOutDetailQuery
    {
        public int userId;

        public int tranType;
    }

    /// <summary>
    /// 根据openId生成二维码并保存
    /// </summary>
    public class QRCodeShareQuery
    {
        public string openId;

        public int type;

        public int userId;
    }

    /// <summary>
    /// 增加购物车
    /// </summary>
    public class ShoppingCartQuery
    {
        public int userId;

        public int goodsId;

        public int goodsNum;
    }

    /// <summary>
    /// 根据userId查询购物车列表
    /// </summary>
    public class GetUserIdShoppingCartQuery
    {
        public int userId;

        public int pageIndex { get; set; }
    }

    /// <summary>
    /// 根据id查询购物车
    /// </summary>
    public class GetIdShoppingCartQuery
    {
        public int id;
    }

    /// <summary>
    /// 根据多个id查询购物车
    /// </summary>
    public class GetIdsShoppingCartQuery
    {
        /// <summary>
        /// ids carries several cart ids in one string, like orderIds in BalancePayQuery. The
        /// separator is set by whoever splits it.
        /// </summary>
        public string ids;
    }
    /// <summary>
    /// 编辑购物车
    /// </summary>
    public class EditShoppingCartQuery
    {
        /// <summary>
        /// shoppingCartId names the cart row to edit, while GetIdShoppingCartQuery calls the same
        /// kind of value id.
        /// </summary>
        public int shoppingCartId;

        public int userId;

        public int goodsId;

        public int goodsNum;
    }
    /// <summary>
    /// 查询用户余额
    /// </summary>
    public class UserMoneyQuery
    {

    }
    /// <summary>
    /// 查询用的余额
    /// </summary>
    public class GetUserMoneyByUserIdQuery
    {
        public int userId;
    }

    /// <summary>
    /// 保存或者更新用户
    /// </summary>
    public class UsersQuery
    {
        public string openId;

        public string headPic;

        public string phone;

        public string country;

        public string prov;

        public string city;

        /// <summary>
        /// state and userGrade are plain ints whose meaning is set by the saving code. A client
        /// that omits them sends 0.
        /// </summary>
        public int state;

        public int userGrade;

        public string nickName;
    }
    /// <summary>
    /// 验证短信验证码相关
    /// </summary>
    public class VerificationCodeQuery
    {
        /// <summary>
        /// One class serves several SMS steps, so any member may be unset, depending on the action
        /// it is bound for.
        /// </summary>
        public int userId;

        public string code;

        public string payPassword;

        public string phone;
    }

    /// <summary>
    /// 校验短信验证码
    /// </summary>
    public class SendVerificationCodeQuery
    {
        public int userId;

        public string phone;
    }

    /// <summary>
    /// 修改支付密码
    /// </summary>
    public class UpdatePassWordQuery
    {
        public int userId;

        public string payPassword;

        public string newPassword;
    }
    /// <summary>
    /// 生成公众号二维码
    /// </summary>
    public class WxCodeQuery
    {
        public int userId;

        public int type;
    }
}
