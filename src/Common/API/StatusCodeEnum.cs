/*
 * Defines the API status codes. The values from 200 to 500 use HTTP status numbers, and 1001 to
 * 1026 are business codes. Many members are aliases that share one value. Every alias of a value
 * carries the same Description, so GetEnumText gives one text per number, whichever alias the
 * runtime reports as the name. Because aliases are equal, OK == Success is true, and a switch
 * cannot list two aliases as separate case labels.
 */
using System.ComponentModel;

namespace Common.API
{
    /// <summary>
    /// 接口状态码，文字说明用 GetEnumText() 取得。
    /// 同值的成员是同一状态的不同叫法，说明文字相同。
    /// </summary>
    public enum StatusCodeEnum
    {
        #region 成功
        /// <summary>
        /// ToString() on any 200 value returns one of these five names, and the enum does not fix
        /// which one, so compare by value or cast to int instead of matching names.
        /// </summary>
        [Description("成功")]
        OK = 200,
        [Description("成功")]
        ACCESS = 200,
        [Description("成功")]
        Success = 200,
        [Description("成功")]
        codeok = 200,
        [Description("成功")]
        取消成功 = 200,
        #endregion

        #region 请求错误
        /// <summary>
        /// (int)StatusCodeEnum.CodeErrorParams is 400, the same number as BadRequest; Enum.Parse
        /// accepts any alias name or the string "400".
        /// </summary>
        [Description("请求参数错误")]
        BadRequest = 400,
        [Description("请求参数错误")]
        BADREQUEST = 400,
        [Description("请求参数错误")]
        CodeErrorParams = 400,

        /// <summary>
        /// All three signature-failure aliases are 401, so GetEnumText returns the same text for
        /// each.
        /// </summary>
        [Description("签名验证失败")]
        SignatureDoesNotMatch = 401,
        [Description("签名验证失败")]
        InvalidRequest = 401,
        [Description("签名验证失败")]
        VerifyFail = 401,

        [Description("令牌不存在或已过期，请重新获取")]
        Forbidden = 403,

        [Description("不支持的请求方式")]
        MethodNotAllowed = 405,

        /// <summary>
        /// Both names mean 408; the expired-request text is what a caller sees, whichever alias is
        /// passed.
        /// </summary>
        [Description("请求已过期")]
        UrlOutDate = 408,
        [Description("请求已过期")]
        UrlHasExpied = 408,
        #endregion

        #region 服务器错误
        /// <summary>
        /// Eight aliases share 500, so any of them becomes the same number when cast to int.
        /// </summary>
        [Description("服务器内部错误")]
        InternalServerError = 500,
        [Description("服务器内部错误")]
        ERROR = 500,
        [Description("服务器内部错误")]
        Error = 500,
        [Description("服务器内部错误")]
        ServerError = 500,
        [Description("服务器内部错误")]
        SysError = 500,
        [Description("服务器内部错误")]
        系统错误 = 500,
        [Description("服务器内部错误")]
        内部错误 = 500,
        [Description("服务器内部错误")]
        ProcessingException = 500,
        #endregion

        #region 业务
        /// <summary>
        /// Business codes run without gaps from 1001 to 1026; 1003 has seven aliases, 1004 has
        /// three, and 1002, 1011 and 1018 have two each.
        /// </summary>
        [Description("数据已存在")]
        AlreadyExists = 1001,

        [Description("删除失败")]
        DeleteError = 1002,
        [Description("删除失败")]
        FailedDeleted = 1002,

        [Description("暂无权限")]
        Error_1003 = 1003,
        [Description("暂无权限")]
        AuthorityLimit = 1003,
        [Description("暂无权限")]
        NoPermission = 1003,
        [Description("暂无权限")]
        NoAuthorize = 1003,
        [Description("暂无权限")]
        NO_RIGHTS = 1003,
        [Description("暂无权限")]
        Authorization_Error = 1003,
        [Description("暂无权限")]
        暂无权限 = 1003,

        [Description("用户不存在")]
        UserNotExist = 1004,
        [Description("用户不存在")]
        CheckUserFail = 1004,
        [Description("用户不存在")]
        AccountNotExists = 1004,

        [Description("验证数据失败")]
        验证数据失败 = 1005,
        [Description("参数或数据为空")]
        参数或数据为空 = 1006,
        [Description("查询结果为空")]
        查询结果为空 = 1007,
        [Description("取消订单失败")]
        CancelOrderFail = 1008,
        [Description("创建订单失败")]
        CreateOrderFail = 1009,
        [Description("添加失败")]
        FailedCreated = 1010,

        [Description("修改失败")]
        ModifyFailed = 1011,
        [Description("修改失败")]
        更新数据失败 = 1011,

        [Description("已点赞")]
        HaveLiked = 1012,
        [Description("暂无点赞信息")]
        NoLikeInfo = 1013,
        [Description("验证码错误")]
        codewrong = 1014,
        [Description("验证码保存失败")]
        FailedVerificationCode = 1015,
        [Description("今日验证码次数已用完")]
        FullVerificationCode = 1016,
        [Description("未找到基础设置")]
        NotFindBaseSet = 1017,

        [Description("密码错误")]
        PasswordWrong = 1018,
        [Description("密码错误")]
        密码验证失败 = 1018,

        [Description("未设置支付密码")]
        未设置支付密码 = 1019,
        [Description("余额不足")]
        余额不足 = 1020,
        [Description("推荐人和使用人不能为同一个")]
        推荐人和使用人不能为同一个 = 1021,
        /// <summary>
        /// The member name differs from its Description text, so GetEnumText and ToString give
        /// different strings for 1022.
        /// </summary>
        [Description("提现金额不能小于平台规定的最小提现额度")]
        提现金额不小于平台规定最小提现额度 = 1022,
        [Description("订单已完成锁死無法操作")]
        订单已完成锁死無法操作 = 1023,
        [Description("订单申请被拒绝不能取消")]
        订单申请被拒绝不能取消 = 1024,
        [Description("商品不存在")]
        商品不存在 = 1025,
        [Description("订单不存在")]
        订单不存在 = 1026
        #endregion
    }
}
