using System.Web;


namespace syvitia.Models.ResultModel
{
    /// <summary>
    /// 用户数据参数
    /// </summary>
    public class UserResult : Model.Sys_Users
    {
        /// <summary>
        /// 会员组名称
        /// </summary>
        public string userGradeName { get; set; }

        /// <summary>
        /// 用户状态中文说明
        /// </summary>
        public string stateName { get; set; }    
    }
}
