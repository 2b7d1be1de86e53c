/*
 * Manages mini-program users keyed by openId. GetOpenId sends the client's login code to the
 * WeChat jscode2session endpoint. It returns only the openid and inserts a Sys_Users row marked
 * 未注册 when none exists. Authorization then overwrites that row's profile fields and derives the
 * registration state from the phone. GetUserInfo maps the row into a UserResult with readable
 * state and grade names. Reads go through the entity context and writes through baseDao, both
 * created per controller instance. Because GetOpenId creates the row, Authorization returns 0 for
 * an openId that has not passed through it yet.
 */
using Common;
using Common.API;
using Common.Client;
using Common.Define;
using Model;
using Newtonsoft.Json;
using syvitia.Models.QueryModel;
using syvitia.Models.ResultModel;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace syvitia.Controllers
{
    /// <summary>
    /// openId
    /// </summary>
    public class GetOpenIdController : ApiController
    {
        /// <summary>
        /// 业务表（数据操作类）
        /// </summary>
        BaseDao<Sys_Users> baseDao = null;
        syvitiaEntities db = null;
        public GetOpenIdController()
        {
            baseDao = new BaseDao<Sys_Users>();
            db = new syvitiaEntities();
        }
        #region 查询OpenId
        /// <summary>
        /// 查询OpenId
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultData GetOpenId(GetOpenIdQuery entity)
        {
            ResultData obj = new ResultData();
            int statusCode = (int)StatusCodeEnum.ACCESS;
            string info = StatusCodeEnum.ACCESS.GetEnumText();
            try
            {
                string msg = string.Empty;
                //访问地址
                string url = System.Configuration.ConfigurationManager.AppSettings["WeChatApiBase"] + "/sns/jscode2session?appid=YOUR_APP_ID&secret=YOUR_APP_SECRET&js_code=" + entity.code + "&grant_type=authorization_code";
                msg = RequestHelper.RequestGet(url);
                // The raw reply is set as body first, so when no openid can be read from it, the
                // client receives that reply text unchanged.
                obj.body = msg;
                //解析
                UserInfo userInfo = JsonConvert.DeserializeObject<UserInfo>(msg);
                if (userInfo != null && !string.IsNullOrEmpty(userInfo.openid))
                {
                    //session_key 只留在服务端，不返回给小程序
                    obj.body = JsonConvert.SerializeObject(new { userInfo.openid });
                    //查询是否存在数据
                    Sys_Users user= db.Sys_Users.FirstOrDefault(u => u.openId == userInfo.openid);
                    if (user == null)
                    {
                        user = new Sys_Users();
                        user.openId = userInfo.openid;
                        user.state = (int)Configure.userState.未注册;//用户状态（10已注册，20未注册）
                        // userGrade is stored as text because GetUserInfo splits it on '|' to
                        // allow several grades; a new user gets the single 微商城客户 value.
                        user.userGrade = Convert.ToString((int)Configure.userGrade.微商城客户);//用户等级（10微商城用户）
                        // Stored as formatted local server time text, not as a DateTime.
                        user.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        user.balance = 0;//账户余额
                        // A row is inserted only when the openId is absent, so repeated logins
                        // reuse the existing user.
                        baseDao.Insert(user);
                     }
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.ERROR;
                info = StatusCodeEnum.ERROR.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                obj.statusCode = statusCode;
                obj.info = info;
            }
            return obj;
        }
        #endregion

        #region 解密返回值用的类
        /// <summary>
        /// 用户openId、
        /// </summary>
        public class UserInfo
        {
            /// <summary>
            /// Field names are lowercase to match the keys of the jscode2session reply. session_key
            /// is parsed but never sent back.
            /// </summary>
            public string openid;
            public string session_key;
        }
        #endregion

        #region 授权

        /// <summary>
        /// 授权
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultDataInt Authorization(UsersQuery entity)
        {
            ResultDataInt obj = new ResultDataInt();
            int statusCode = (int)StatusCodeEnum.ACCESS;
            string info = StatusCodeEnum.ACCESS.GetEnumText();
            try
            {
                bool flag = false;
                //查询用户
                Sys_Users user = db.Sys_Users.FirstOrDefault(p => p.openId == entity.openId);
                if (user != null)
                {
                    // Each profile field is overwritten with whatever the request carries,
                    // including null.
                    user.openId = entity.openId;
                    user.headPic = entity.headPic;
                    user.phone = entity.phone;
                    user.nickName = entity.nickName;
                    user.country = entity.country;
                    user.prov = entity.prov;
                    user.city = entity.city;
                    // State follows the phone on every call. A later call without a phone sets a
                    // registered user back to 未注册.
                    if (!string.IsNullOrEmpty(entity.phone))
                    {
                      user.state = (int)Configure.userState.已注册; 
                    }
                    else
                    {
                      user.state = (int)Configure.userState.未注册; 
                     }
                    flag = baseDao.Update(user);
                 
                }
                if (flag)
                {
                  // The user id is returned only when Update reports success; 0 means either no
                  // user or a failed update.
                  obj.body = user.id;
                  }
                else
                {
                    //返回空用户
                   obj.body  = 0;
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.ERROR;
                info = StatusCodeEnum.ERROR.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                obj.statusCode = statusCode;
                obj.info = info;
            }
            return obj;
        }
        #endregion

        #region 查询用户

        /// <summary>
        /// 查询用户
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<UserResult> GetUserInfo(GetUserQuery entity)
        {
            ResultObj<UserResult> obj = new ResultObj<UserResult>();
            int statusCode = (int)StatusCodeEnum.ACCESS;
            string info = StatusCodeEnum.ACCESS.GetEnumText();
            try
            {
                Sys_Users user = db.Sys_Users.FirstOrDefault(p => p.openId == entity.openId);
                // A missing user leaves body as constructed while the status stays ACCESS.
                if (user != null)
                {
                    UserResult result = new UserResult();
                    result.alipayAccount=user.alipayAccount;
                    result.balance = user.balance;
                    result.bankCardNo = user.bankCardNo;
                    result.city = user.city;
                    result.country = user.country;
                    result.headPic = user.headPic;
                    result.insDateTime = user.insDateTime;
                    result.nickName = user.nickName;
                    result.openId = user.openId;
                    result.openingBank = user.openingBank;
                    result.phone = user.phone;
                    result.prov = user.prov;
                    result.state = user.state;
                    // Enum.GetName returns null when the stored state is not a defined userState
                    // value.
                    result.stateName = Enum.GetName(typeof(Configure.userState), user.state);
                    // A null or empty password passes through as is, and any set password becomes
                    // "******". The client learns only whether one exists.
                    result.payPassword = string.IsNullOrEmpty(user.payPassword) ? user.payPassword : "******";//只表示是否已设置支付密码
                    result.userGrade = user.userGrade;
                    result.name = user.name;
                    result.id = user.id;
                    //等级
                    string userGradeName = "";
                    // A null userGrade throws here and an empty one fails Convert.ToInt32; either
                    // way the status becomes ERROR.
                    string[] userGradeArr = user.userGrade.Split('|');
                    for (int i = 0; i < userGradeArr.Length; i++)
                    {
                        string userGradeStr = userGradeArr[i];
                        // Each part must be numeric or Convert.ToInt32 throws. For example,
                        // "10|20" yields the name for 10, '|', then the name for 20, followed by a
                        // trailing '|'. An undefined number adds an empty name.
                        userGradeName += Enum.GetName(typeof(Configure.userGrade), Convert.ToInt32(userGradeStr))+"|";
                    }
                    // Removes the trailing '|'. The loop always runs at least once, so the string
                    // is never empty here.
                    result.userGradeName = userGradeName.Substring(0, userGradeName.Length - 1);
                   obj.body = result;
                }
               
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.ERROR;
                info = StatusCodeEnum.ERROR.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), ex);
            }
            finally
            {
                obj.statusCode = statusCode;
                obj.info = info;
            }
            return obj;
        }
        #endregion
    }
}
