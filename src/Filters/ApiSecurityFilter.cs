/*
 * Checks signed headers on each Web API request it is applied to before the action runs. It reads
 * and URL-decodes the staffid, timestamp, nonce and signature headers. GetToken only needs the
 * first three. Any other action also needs the signature, a timestamp within the configured
 * window, a Token cached under the staff id, a signature SignExtension.Validate accepts over the
 * request data, and an unused nonce. Each failure sets actionContext.Response to a ResultObj with
 * its status code, which stops Web API from running the action; passing every check leaves
 * Response unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;
using System.Web.Http.Filters;
using System.IO;
using System.Collections.Specialized;
using System.Web.Http.Controllers;
using System.Security.Cryptography.X509Certificates;
using Common.API;
using Model;
using System.Collections;
namespace syvitia.Filters
{
    public class ApiSecurityFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            ResultObj<Token> rstm = null;
            #region 获取Header属性
            var MyReq = actionContext.Request;
            string MyMethod = MyReq.Method.Method;
            string MyStaffID = string.Empty;
            string MyTimestamp = string.Empty;
            string MyNonce = string.Empty;
            string MySignature = string.Empty;
            int iStaffId = 0;

            // Only the first value of each header is used; an absent header leaves its string
            // empty, which the checks below treat as missing.
            if (MyReq.Headers.Contains("staffid"))
            {
                MyStaffID = HttpUtility.UrlDecode(MyReq.Headers.GetValues("staffid").FirstOrDefault());
            }

            if (MyReq.Headers.Contains("timestamp"))
            {
                MyTimestamp = HttpUtility.UrlDecode(MyReq.Headers.GetValues("timestamp").FirstOrDefault());
            }

            if (MyReq.Headers.Contains("nonce"))
            {
                MyNonce = HttpUtility.UrlDecode(MyReq.Headers.GetValues("nonce").FirstOrDefault());
            }
            if (MyReq.Headers.Contains("signature"))
            {
                MySignature = HttpUtility.UrlDecode(MyReq.Headers.GetValues("signature").FirstOrDefault());
            }
            #endregion
            // GetToken skips the timestamp window, cache, signature and nonce checks; it only
            // needs an integer staffid, a timestamp and a nonce.
            if (actionContext.ActionDescriptor.ActionName == "GetToken")
            {
                //判断header中的StaffId， Timestamp参数， Nonce参数是否为空
                if (String.IsNullOrEmpty(MyStaffID) || !int.TryParse(MyStaffID, out iStaffId) || String.IsNullOrEmpty(MyTimestamp) || String.IsNullOrEmpty(MyNonce))
                {
                    rstm = new ResultObj<Token>();
                    rstm.statusCode = (int)StatusCodeEnum.BadRequest;
                    rstm.info = StatusCodeEnum.BadRequest.GetEnumText();
                    rstm.body = null;
                    actionContext.Response = Common.API.HttpResponseExtension.toJson(JsonConvert.SerializeObject(rstm));
                    base.OnActionExecuting(actionContext);
                }
                else
                {
                    base.OnActionExecuting(actionContext);
                }
            }
            //判断header中的StaffId， Timestamp参数， Nonce参数， Sign参数是否为空
            else if (String.IsNullOrEmpty(MyStaffID) || !int.TryParse(MyStaffID, out iStaffId) || String.IsNullOrEmpty(MyTimestamp) || String.IsNullOrEmpty(MyNonce) || String.IsNullOrEmpty(MySignature))
            {
                rstm = new ResultObj<Token>();
                rstm.statusCode = (int)StatusCodeEnum.BadRequest;
                rstm.info = StatusCodeEnum.BadRequest.GetEnumText();
                rstm.body = null;
                actionContext.Response = Common.API.HttpResponseExtension.toJson(JsonConvert.SerializeObject(rstm));
                base.OnActionExecuting(actionContext);
            }
            else
            {
                double TimeSTam = 0;
                // Timestamps are milliseconds since the Unix epoch in UTC, and the window applies
                // both ways. With UrlExpireTime 300 the limit is 300000 ms, so a timestamp 120000
                // ms behind or ahead passes, while one 400000 ms off returns UrlOutDate.
                double TimeNow = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                var bTryDblValue = double.TryParse(MyTimestamp, out TimeSTam);
                // A non-numeric timestamp leaves TimeSTam at 0, and the bTryDblValue test rejects
                // it explicitly.
                double difference = TimeNow - TimeSTam;
                //判断时间戳的有效期
                if ((Math.Abs(difference) > int.Parse(WebSettingsConfig.UrlExpireTime) * 1000) || (bTryDblValue == false))
                {
                    rstm = new ResultObj<Token>();
                    rstm.statusCode = (int)StatusCodeEnum.UrlOutDate;
                    rstm.info = StatusCodeEnum.UrlOutDate.GetEnumText();
                    rstm.body = null;
                    actionContext.Response = Common.API.HttpResponseExtension.toJson(JsonConvert.SerializeObject(rstm));
                    base.OnActionExecuting(actionContext);
                }
                else
                {
                    //根据StaffID 从cache中取出
                    Token outCache = (Token)HttpRuntime.Cache.Get(iStaffId.ToString());
                    string C_SignToken = string.Empty;
                    // The Token is keyed by the parsed staff id as a string; with no entry in the
                    // cache the request gets Forbidden.
                    if (outCache==null)
                    {
                        //如果cache未取到，报异常
                        rstm = new ResultObj<Token>();
                        rstm.statusCode = (int)StatusCodeEnum.Forbidden;
                        rstm.info = StatusCodeEnum.Forbidden.GetEnumText();
                        rstm.body = null;
                        actionContext.Response = Common.API.HttpResponseExtension.toJson(JsonConvert.SerializeObject(rstm));
                        base.OnActionExecuting(actionContext);
                    }
                    else
                    {
                        // The Token's SignToken feeds the signature check, so the client must sign
                        // with the same value.
                        C_SignToken = outCache.SignToken.ToString();
                       
                        #region GenNonceSign之待生成字符串
                        //POST取请求体，GET取所有QueryString参数作为验证签名的参数
                        NameValueCollection queryString = HttpContext.Current.Request.QueryString;
                        var LinkData = string.Empty;
                        switch (MyMethod)
                        {
                            case "POST":
                                // For POST, the raw body is the signed data; model binding has
                                // already consumed the stream, so it is rewound to 0 first, and
                                // the bytes must match what the client signed exactly.
                                var Stream = HttpContext.Current.Request.InputStream;
                                Stream.Position = 0;//参数绑定已读过请求体
                                var reader = new System.IO.StreamReader(Stream);
                                LinkData = reader.ReadToEnd();
                                break;
                            case "GET":
                                #region 以Get方式，将所有的QueryString进行组合排序
                                // For GET, query parameters are sorted by key with the default
                                // string comparer and joined as key then value with no separators,
                                // so ?b=2&a=1 signs as a1b2. A repeated key appears once with its
                                // values comma-joined, and a null key is skipped.
                                IDictionary<string, string> dic = new Dictionary<string, string>();
                                for (int i = 0; i < queryString.Count; i++)
                                {
                                    string k = queryString.Keys[i];
                                    if (k != null)
                                    {
                                        dic.Add(k, queryString[k]);
                                    }
                                }
                                IDictionary<string, string> dicSort = new SortedDictionary<string, string>(dic);
                                IEnumerator<KeyValuePair<string, string>> em = dicSort.GetEnumerator();
                                StringBuilder temp = new StringBuilder();

                                while (em.MoveNext())
                                {
                                    string key = em.Current.Key;
                                    string value = em.Current.Value;
                                    if (!String.IsNullOrEmpty(key))
                                    {
                                        temp.Append(key).Append(value);
                                    }
                                }
                                LinkData = temp.ToString();
                                #endregion
                                break;
                            // Any method other than GET or POST is refused with MethodNotAllowed
                            // and returns at once, before any signature check.
                            default:
                                rstm = new ResultObj<Token>();
                                rstm.statusCode = (int)StatusCodeEnum.MethodNotAllowed;
                                rstm.info = StatusCodeEnum.MethodNotAllowed.GetEnumText();
                                rstm.body = null;
                                actionContext.Response = Common.API.HttpResponseExtension.toJson(JsonConvert.SerializeObject(rstm));
                                base.OnActionExecuting(actionContext);
                                return;
                        }
                        #endregion
                        //调用验证签名方法，验证签名的合法性
                        bool bTryValue = SignExtension.Validate(MyTimestamp, MyNonce, iStaffId, C_SignToken, LinkData, MySignature);
                        //同一员工的nonce在有效期内只能使用一次
                        if (bTryValue)
                        {
                            // Cache.Add returns the item already stored under the key, or null if
                            // there was none, so a non-null result means this staff id and nonce
                            // were used before. The nonce is kept for twice the window: accepted
                            // timestamps span UrlExpireTime on each side of now, so the record
                            // outlasts every moment a replay could pass the time check. Only valid
                            // signatures record a nonce, so a failed attempt does not use one up.
                            var existing = HttpRuntime.Cache.Add("api_nonce_" + iStaffId + "_" + MyNonce, MyTimestamp, null,
                                DateTime.UtcNow.AddSeconds(int.Parse(WebSettingsConfig.UrlExpireTime) * 2), Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
                            bTryValue = existing == null;
                        }
                        //如果签名验证失败，则返回错误
                        if (!bTryValue)
                        {
                            // A bad signature and a reused nonce both return
                            // SignatureDoesNotMatch.
                            rstm = new ResultObj<Token>();
                            rstm.statusCode = (int)StatusCodeEnum.SignatureDoesNotMatch;
                            rstm.info = StatusCodeEnum.SignatureDoesNotMatch.GetEnumText();
                            rstm.body = null;
                            actionContext.Response = Common.API.HttpResponseExtension.toJson(JsonConvert.SerializeObject(rstm));
                            base.OnActionExecuting(actionContext);
                        }
                        else
                        {
                            base.OnActionExecuting(actionContext);
                        }

                    }
                    
                }
            }
        }


        /// <summary>
        /// Adds nothing after the action; the response passes through unchanged.
        /// </summary>
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {

            base.OnActionExecuted(actionExecutedContext);
        }
    }
}
