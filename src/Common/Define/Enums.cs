namespace Common.Define
{
    /// <summary>
    /// 用户等级（与 Configure.userGrade 同值）：免费会员即新用户的微商城客户
    /// </summary>
    public enum MyUserGradeEnum
    {
        免费会员 = 10,
        VIP会员 = 20,
        办事员 = 30,
        特色用户 = 40,
        开发者 = 50
    }

    /// <summary>
    /// 订单状态（与 Configure.orderState 同值）
    /// </summary>
    public enum OrderStateEnum
    {
        待支付 = 10,
        已支付 = 20,
        已发货 = 30,
        已完成 = 50
    }

    /// <summary>
    /// 订单状态（与 Configure.orderState 同值）：未付款、已取消
    /// </summary>
    public enum OrderStatusEnum
    {
        noPayment = 10,
        refund = 40
    }

    /// <summary>
    /// 支付方式（与 Configure.PayType 同值）
    /// </summary>
    public enum PayPathEnum
    {
        WxPay = 10,
        BalancePay = 20,
        Surplus = 30,
        WithDraw = 40,
        WxPayAndBalance = 50
    }

    /// <summary>
    /// 台账交易类型（与 Configure.tradeType 同值）
    /// </summary>
    public enum TranTypeEnum
    {
        InCome = 20,
        Out = 30
    }

    /// <summary>
    /// 收支明细查询类型（与 Configure.tradeType 同值）
    /// </summary>
    public enum PayTypeEnum
    {
        rechargeDisbursement = 10,
        rechargeIncoming = 20
    }

    /// <summary>
    /// 提现状态（与 Configure.withState 同值）
    /// </summary>
    public enum WithStateEnum
    {
        审核中 = 10
    }

    /// <summary>
    /// 推荐关系层级（与 Configure.level 同值）
    /// </summary>
    public enum InOrDirectMemberEnum
    {
        直接会员 = 10,
        间接会员 = 20
    }

    /// <summary>
    /// 销售类型（与 Configure.saleType 同值）
    /// </summary>
    public enum SaleTypeEnum
    {
        VIP = 20
    }

    /// <summary>
    /// 渠道首页轮播图类型（与 Configure.bannerType 同值）
    /// </summary>
    public enum ChannelType
    {
        分销排行 = 30
    }

    /// <summary>
    /// 上架状态（与 Configure.shelves 同值）
    /// </summary>
    public enum Shelves
    {
        上 = 10
    }

    /// <summary>
    /// 是否支持分销（Goods_Goods.isDistribution，后台保存商品时写 1）
    /// </summary>
    public enum Distribution
    {
        支持 = 1
    }

    /// <summary>
    /// 列表页按钮权限（与 Configure.OperatorType 同值）
    /// </summary>
    public enum ButtonEnum
    {
        Edit = 30,
        Delete = 40,
        BatchDelete = 40
    }

    /// <summary>
    /// 编辑页按钮权限（与 Configure.OperatorType 同值）
    /// </summary>
    public enum ButtonPermissionEnum
    {
        Add = 20,
        Update = 30
    }

    /// <summary>
    /// 列表接口按钮权限（与 Configure.OperatorType 同值）
    /// </summary>
    public enum operwebEnum
    {
        update = 30,
        delete = 40
    }

    /// <summary>
    /// 操作日志类型（与 Configure.OperatorType 同值）
    /// </summary>
    public enum OperLogTypeEnum
    {
        InquiryData = 10,
        DataModify = 30,
        DataDelete = 40,
        DataBatchDelete = 40
    }

    /// <summary>
    /// 操作日志类型（与 Configure.OperatorType 同值）
    /// </summary>
    public enum OperNameEnum
    {
        page_search = 10,
        confirm = 20,
        modify = 30
    }

    /// <summary>
    /// 操作日志类型（与 Configure.OperatorType 同值）
    /// </summary>
    public enum LogsEnum
    {
        search = 10,
        update = 30,
        delete = 40,
        deleteRange = 40
    }
}
