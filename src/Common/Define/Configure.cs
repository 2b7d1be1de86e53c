/*
 * Enumerations whose numeric values are the codes stored in database columns. Each member name
 * doubles as the display text: Enum.GetName(typeof(Configure.orderState), 30) gives "已发货".
 * Enum.GetName returns null for a number that has no member.
 */
namespace Common.Define
{
    /// <summary>
    /// 系统常量：数据库中以数字保存的各种类型、状态。
    /// 页面用 Enum.GetName 显示名称，用 BasePage.ListTypeForEnum 生成下拉列表。
    /// </summary>
    public class Configure
    {
        /// <summary>
        /// 下拉列表首项文字
        /// </summary>
        public enum ChooseItem
        {
            /// <summary>
            /// Numbering starts at 1, so 0 has no name in this list.
            /// </summary>
            请选择 = 1,
            不限 = 2,
            全部 = 3,
            All = 4,
            Choose = 5,
            None = 6
        }

        /// <summary>
        /// 操作类型：菜单的按钮、角色权限 Sys_Permission.buttonIds（逗号分隔）、操作日志 Sys_OperLog.type。
        /// </summary>
        public enum OperatorType
        {
            /// <summary>
            /// Values are grouped by tens, with variants such as 11, 12 and 21 inside a group.
            /// ButtonAuthority reuses 20 and 30.
            /// </summary>
            View = 10,
            queryData = 11,
            varied = 12,
            Add = 20,
            插入 = 21,
            Edit = 30,
            edit = 31,
            修改 = 32,
            delete = 40
        }

        /// <summary>
        /// 页面按钮权限（取值与 OperatorType 相同）
        /// </summary>
        public enum ButtonAuthority
        {
            /// <summary>
            /// These values coincide with OperatorType.Add (20) and OperatorType.Edit (30).
            /// </summary>
            二次确认 = 20,
            修改 = 30
        }

        /// <summary>
        /// 用户状态（10已注册，20未注册）
        /// </summary>
        public enum userState
        {
            已注册 = 10,
            未注册 = 20
        }

        /// <summary>
        /// 用户等级（10微商城用户），取值与 MyUserGradeEnum 相同；
        /// Sys_Users.userGrade 以“|”分隔会员身份和渠道身份，例如 "20|30"
        /// </summary>
        public enum userGrade
        {
            /// <summary>
            /// 30, 40 and 50 are the same numbers as goodsType 30, 40 and 50, which lets a user
            /// grade be compared with a product type numerically.
            /// </summary>
            微商城客户 = 10,
            VIP会员 = 20,
            办事员 = 30,
            特色用户 = 40,
            开发者 = 50
        }

        /// <summary>
        /// 商品类型：10、20 为会员商品，30、40、50 为渠道商品（与用户等级同值），其余为普通商品
        /// </summary>
        public enum goodsType
        {
            免费会员 = 10,
            VIP会员 = 20,
            批发商 = 30,
            经销商 = 40,
            代理商 = 50,
            推荐二手手机 = 60,
            热门二手手机 = 70,
            首页热门新机 = 80,
            上门回收机型 = 90,
            买新领券 = 100
        }

        /// <summary>
        /// 订单类型（下单时取商品类型 goodsType）
        /// </summary>
        public enum orderType
        {
            /// <summary>
            /// Names and numbers match goodsType one for one, so a goodsType value converts
            /// directly through its int: (Configure.orderType)(int)goods.
            /// </summary>
            免费会员 = 10,
            VIP会员 = 20,
            批发商 = 30,
            经销商 = 40,
            代理商 = 50,
            推荐二手手机 = 60,
            热门二手手机 = 70,
            首页热门新机 = 80,
            上门回收机型 = 90,
            买新领券 = 100
        }

        /// <summary>
        /// 订单状态（10待付款，20已支付，30已发货，40已取消，50已完成）
        /// </summary>
        public enum orderState
        {
            /// <summary>
            /// Status codes rise in steps of 10; 40 is cancelled, and it falls between shipped (30)
            /// and completed (50).
            /// </summary>
            待付款 = 10,
            已支付 = 20,
            已发货 = 30,
            已取消 = 40,
            已完成 = 50
        }

        /// <summary>
        /// 支付方式（订单 payPath、台账 payPath）
        /// </summary>
        public enum PayType
        {
            微信支付 = 10,
            余额支付 = 20,
            结余 = 30,
            提现 = 40,
            微信加余额支付 = 50
        }

        /// <summary>
        /// 台账交易类型（Pay_InOutDetail.tranType）：10支出，20收入，30提现；其后为转账类型
        /// </summary>
        public enum tradeType
        {
            /// <summary>
            /// 10–30 are the basic kinds; 40–80 are transfer kinds.
            /// </summary>
            支出 = 10,
            收入 = 20,
            提现 = 30,
            c_user = 40,
            t_user = 50,
            fr_user = 60,
            to_user = 70,
            t_admin = 80
        }

        /// <summary>
        /// 提现状态（Pay_With.state）
        /// </summary>
        public enum withState
        {
            审核中 = 10,
            提现成功 = 20,
            驳回申请 = 30
        }

        /// <summary>
        /// 销售类型（Goods_Goods.saleType）
        /// </summary>
        public enum saleType
        {
            普通 = 10,
            VIP = 20
        }

        /// <summary>
        /// 上架状态（Goods_Goods.isShelves）
        /// </summary>
        public enum shelves
        {
            上架 = 10,
            下架 = 20
        }

        /// <summary>
        /// 轮播图类型（Sys_Banner.type）：10链接二手手机商品，20链接新机、回收、领券商品，30渠道首页
        /// </summary>
        public enum bannerType
        {
            二手手机 = 10,
            首页 = 20,
            分销排行 = 30
        }

        /// <summary>
        /// 推荐关系层级（User_Rela.level）
        /// </summary>
        public enum level
        {
            直接会员 = 10,
            间接会员 = 20
        }

        /// <summary>
        /// 默认地址（User_DeliveryAddress.isDefault：1默认，2非默认）
        /// </summary>
        public enum isDefault
        {
            /// <summary>
            /// This enum uses 1 and 2, not the tens used elsewhere.
            /// </summary>
            默认 = 1,
            非默认 = 2
        }

        /// <summary>
        /// 点赞状态（Like_Goods.stateLike）
        /// </summary>
        public enum stateLike
        {
            HavingLiked = 10,
            Canceled = 20
        }
    }
}
