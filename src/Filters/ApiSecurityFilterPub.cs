/*
 * Rejects Web API calls unless they carry a correctly signed header set, and checks this before
 * the action runs. OnActionExecuting reads the staffid, timestamp, nonce and signature headers and
 * checks that they are present. It then checks the timestamp's age and rebuilds a signing string
 * from the POST body or the sorted GET query. SignExtension.Validate checks that string, and the
 * nonce is then recorded in HttpRuntime.Cache so it cannot be reused. Each failure writes a
 * serialized ResultObj<Token> into actionContext.Response and returns, while success only calls
 * the base method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Common.API;
using Model;
using System.Collections.Specialized;
using System.Web.Http.ModelBinding;
using Newtonsoft.Json;
using System.IO;
using System.Text;
using System.Web.Caching;

namespace syvitia.Filters
{
    /// <summary>
    /// 公共签名过滤器
    /// </summary>
    public class ApiSecurityFilterPub : ActionFilterAttribute
    {
        /// <summary>
        /// The checks run in a fixed order: headers, time window, method, signature, then nonce.
        /// The nonce is stored only after the signature passes, so a badly signed request does not
        /// use one up.
        /// </summary>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            ResultObj<Token> resultMsg = null;
            var request = actionContext.Request;
            var method = request.Method.Method;
            var staffid = string.Empty;
            var timestamp = string.Empty;
            var nonce = string.Empty;
            var signature = string.Empty;
            var intStaffId = 0; //员工id

            if (request.Headers.Contains("staffid"))
            {
                // Only the first value of each header is used, after URL-decoding. An absent
                // header leaves the empty string, which the check below rejects.
                staffid = HttpUtility.UrlDecode(request.Headers.GetValues("staffid").FirstOrDefault());
            }
            if (request.Headers.Contains("timestamp"))
            {
                timestamp = HttpUtility.UrlDecode(request.Headers.GetValues("timestamp").FirstOrDefault());

            }
            if (request.Headers.Contains("nonce"))
            {
                nonce = HttpUtility.UrlDecode(request.Headers.GetValues("nonce").FirstOrDefault());

            }
            if (request.Headers.Contains("signature"))
            {
                signature = HttpUtility.UrlDecode(request.Headers.GetValues("signature").FirstOrDefault());

            }
            // staffid must also parse as an int, so "abc" or "12.5" fails with CodeErrorParams,
            // the same code as a missing header.
            if (string.IsNullOrEmpty(staffid) || !int.TryParse(staffid, out intStaffId) || string.IsNullOrEmpty(timestamp) || string.IsNullOrEmpty(nonce) || string.IsNullOrEmpty(signature))
            {
                resultMsg = new ResultObj<Token>();
                resultMsg.statusCode = (int)StatusCodeEnum.CodeErrorParams;
                resultMsg.info = StatusCodeEnum.CodeErrorParams.GetEnumText();
                resultMsg.body = null;
                // Setting Response here short-circuits the pipeline, so the action is not invoked.
                // Every rejection below follows the same pattern.
                actionContext.Response = JsonConvert.SerializeObject(resultMsg).toJson();
                base.OnActionExecuting(actionContext);
                return;
            }
            //检验时间戳是否超时
            double time = 0;
            // Milliseconds since the Unix epoch in UTC, so clients must send a millisecond
            // timestamp, not seconds.
            double timeNow = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds;
            var isDecimal = double.TryParse(timestamp, out time);
            var inteval = timeNow - time;
            // UrlExpireTime is in seconds. int.Parse throws if the setting is not an integer, and
            // no JSON error is returned in that case.
            var expireSeconds = int.Parse(WebSettingsConfig.UrlExpireTime);
            // Math.Abs makes the window two-sided: with UrlExpireTime = 300, a timestamp up to
            // 300000 ms behind or ahead of server time passes. An unparsable timestamp leaves time
            // at 0, which also falls outside the window.
            if (Math.Abs(inteval) > (expireSeconds * 1000) || !isDecimal)
            {
                resultMsg = new ResultObj<Token>();
                resultMsg.statusCode = (int)StatusCodeEnum.UrlHasExpied;
                resultMsg.info = StatusCodeEnum.UrlHasExpied.GetEnumText();
                resultMsg.body = null;
                actionContext.Response = JsonConvert.SerializeObject(resultMsg).toJson();
                base.OnActionExecuting(actionContext);
                return;
            }

            //获取请求的 QueryString所有参数
            NameValueCollection queryString = HttpContext.Current.Request.QueryString;
            string body = string.Empty;
            switch (method)
            {
                //POST
                case "POST":
                    //根据json字符串接受参数
                    StreamReader streamReader = new StreamReader((HttpContext.Current.Request.InputStream));
                    // Parameter binding has read the body before this filter runs: read it again from
                    // the start.
                    HttpContext.Current.Request.InputStream.Position = 0;
                    // For POST the signed string is the raw body exactly as sent, so any change to
                    // the body after signing breaks the match.
                    body = streamReader.ReadToEnd();

                    break;
                //GET
                case "GET":
                    IDictionary<string, string> queryDict = new Dictionary<string, string>();
                    // NameValueCollection keys are unique, and a parameter repeated in the URL
                    // comes back as its values joined by commas.
                    for (int i = 0; i < queryString.Count; i++)
                    {
                        var queryKey = queryString.Keys[i];
                        if (queryKey != null)
                        {
                            queryDict.Add(queryKey, queryString[queryKey]);
                        }
                    }
                   
                    // Sorting by key with the default string comparer fixes the order. For
                    // example, ?b=2&a=1 yields "a1b2": names and values concatenated with no
                    // separators.
                    IDictionary<string, string> ascDict = new SortedDictionary<string, string>(queryDict);
                    IEnumerator<KeyValuePair<string, string>> iter = ascDict.GetEnumerator();
                    StringBuilder query = new StringBuilder();
                    while (iter.MoveNext())
                    {
                        var key = iter.Current.Key;    // 参数名
                        var value = iter.Current.Value;// 参数值  
                        if (!string.IsNullOrEmpty(key))
                        {
                            query.Append(key).Append(value);
                        }
                    }
                    body = query.ToString();
                    break;
                //不识别
                default:
                    // Any other method, such as PUT or DELETE, is refused with VerifyFail before
                    // the signature is checked.
                    resultMsg = new ResultObj<Token>();
                    resultMsg.statusCode = (int)StatusCodeEnum.VerifyFail;
                    resultMsg.info = StatusCodeEnum.VerifyFail.GetEnumText();
                    resultMsg.body = null;
                    actionContext.Response = JsonConvert.SerializeObject(resultMsg).toJson();
                    base.OnActionExecuting(actionContext);
                    return;
            }

            //校验签名
            bool isTrue = SignExtension.Validate(timestamp, nonce, intStaffId, "", body, signature);
            if (isTrue)
            {
                //同一员工的nonce在有效期内只能使用一次
                var nonceKey = "api_nonce_" + intStaffId + "_" + nonce;
                // Cache.Add returns the item already stored under the key, or null when it inserts
                // a new one. A repeat of the same staff id and nonce therefore gets a non-null
                // result and is refused. The entry lives for twice the expiry window.
                var existing = HttpRuntime.Cache.Add(nonceKey, timestamp, null, DateTime.UtcNow.AddSeconds(expireSeconds * 2), Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
                isTrue = existing == null;
            }
            if (!isTrue)
            {
                resultMsg = new ResultObj<Token>();
                resultMsg.statusCode = (int)StatusCodeEnum.InvalidRequest;
                resultMsg.info = StatusCodeEnum.InvalidRequest.GetEnumText();
                resultMsg.body = null;
                actionContext.Response = JsonConvert.SerializeObject(resultMsg).toJson();
                base.OnActionExecuting(actionContext);
                return;
            }
            else
            {
                base.OnActionExecuting(actionContext);
            }

        }
        /// <summary>
        /// Adds nothing after the action and only forwards to the base implementation.
        /// </summary>
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            // 最后调用Action完成后，需要调用父类OnActionExecuted方法处理
            base.OnActionExecuted(actionExecutedContext);
        }
    }
}
