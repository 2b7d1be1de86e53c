/*
 * Four API reply shapes that share statusCode and info and differ only in body: text, an integer,
 * one typed object, or a typed list.
 */
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 接口返回：状态码、说明、文本数据
    /// </summary>
    public class ResultData
    {
        /// <summary>
        /// 状态码（StatusCodeEnum）
        /// </summary>
        public int statusCode { get; set; }

        /// <summary>
        /// 状态说明
        /// </summary>
        public string info { get; set; }

        public string body { get; set; }
    }

    /// <summary>
    /// 接口返回：数据为整数
    /// </summary>
    public class ResultDataInt
    {
        public int statusCode { get; set; }

        public string info { get; set; }

        /// <summary>
        /// An int body defaults to 0 when unset, so a zero result and a missing one look the same.
        /// </summary>
        public int body { get; set; }
    }

    /// <summary>
    /// 接口返回：数据为一个对象
    /// </summary>
    public class ResultObj<T>
    {
        public int statusCode { get; set; }

        public string info { get; set; }

        /// <summary>
        /// An unset body stays default(T), which is null for reference types.
        /// </summary>
        public T body { get; set; }
    }

    /// <summary>
    /// 接口返回：数据为列表
    /// </summary>
    public class ResultList<T>
    {
        public int statusCode { get; set; }

        public string info { get; set; }

        /// <summary>
        /// An unset list body is null, not an empty list.
        /// </summary>
        public List<T> body { get; set; }
    }
}
