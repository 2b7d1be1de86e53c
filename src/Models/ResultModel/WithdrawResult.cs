/*
 * Holds one withdrawal record for a user: the record id, a description, the amount and a numeric
 * payPath code.
 */
using System.Web;


namespace syvitia.Models.ResultModel
{
    /// <summary>
    /// 用户体现记录
    /// </summary>
    public class WithdrawResult
    {
        public int userId { get; set; }
        public int id { get; set; }

        public string description { get; set; }

        public decimal amt { get; set; }

        public int payPath { get; set; }
    }
}
