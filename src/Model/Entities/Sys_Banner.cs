namespace Model
{
    /// <summary>
    /// 轮播图
    /// </summary>
    public class Sys_Banner
    {
        public int id { get; set; }

        public string title { get; set; }

        /// <summary>
        /// 图片文件名
        /// </summary>
        public string pic { get; set; }

        /// <summary>
        /// 轮播图类别（bannerType）
        /// </summary>
        public int? type { get; set; }

        public int sort { get; set; }

        /// <summary>
        /// 关联商品 id
        /// </summary>
        public int oId { get; set; }
    }
}
