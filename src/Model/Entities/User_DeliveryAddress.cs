/*
 * One saved shipping address for a user, whose recipient and address fields share their names with
 * those on Order_Order. isDefault uses 1 for the user's default address and 2 for the others.
 */
namespace Model
{
    /// <summary>
    /// 收货地址
    /// </summary>
    public class User_DeliveryAddress
    {
        public int id { get; set; }

        public int? userId { get; set; }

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
        /// 是否默认地址（1：默认 2：非默认）
        /// </summary>
        public int? isDefault { get; set; }
    }
}
