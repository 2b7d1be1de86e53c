/*
 * A cart row linking one user to one goods item, with the quantity chosen.
 */
namespace Model
{
    /// <summary>
    /// 购物车
    /// </summary>
    public class Goods_ShoppingCart
    {
        public int id { get; set; }

        public int userId { get; set; }

        public int goodsId { get; set; }

        public int goodsNum { get; set; }
    }
}
