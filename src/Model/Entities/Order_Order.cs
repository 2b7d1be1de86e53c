namespace Model
{
    /// <summary>
    /// 订单（一个商品一条）
    /// </summary>
    public class Order_Order
    {
        public int id { get; set; }

        /// <summary>
        /// 支付单号（"pay|" + 时间）
        /// </summary>
        public string payOrderNO { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string goodsOrderNO { get; set; }

        public int goodsId { get; set; }

        /// <summary>
        /// 下单用户 id
        /// </summary>
        public int usersId { get; set; }

        public int? goodsNum { get; set; }

        /// <summary>
        /// 总价
        /// </summary>
        public decimal? totalPrice { get; set; }

        /// <summary>
        /// 邮费（文本，例如 "0.00"）
        /// </summary>
        public string postage { get; set; }

        /// <summary>
        /// 订单类型（商品的 goodsType）
        /// </summary>
        public int? orderType { get; set; }

        /// <summary>
        /// 订单状态（10待支付 20已支付 30已发货 40已取消 50已完成）
        /// </summary>
        public int? orderState { get; set; }

        /// <summary>
        /// 支付方式（PayType）
        /// </summary>
        public int? payPath { get; set; }

        public int deliveryAddressId { get; set; }

        /// <summary>
        /// 收货人
        /// </summary>
        public string name { get; set; }

        public string phone { get; set; }

        public string prov { get; set; }

        public string city { get; set; }

        public string area { get; set; }

        public string address { get; set; }

        /// <summary>
        /// 快递公司
        /// </summary>
        public string expressCompany { get; set; }

        /// <summary>
        /// 快递单号
        /// </summary>
        public string expressNumber { get; set; }

        /// <summary>
        /// 下单时间（yyyy-MM-dd HH:mm:ss，下同）
        /// </summary>
        public string insDateTime { get; set; }

        public string payDateTime { get; set; }

        public string deliverDateTime { get; set; }

        public string signDateTime { get; set; }
    }
}
