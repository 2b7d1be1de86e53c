/*
 * Issues per-staff tokens held in the ASP.NET HttpRuntime cache under the staff id's string form.
 * The cache entry has an absolute one-day expiry. GetToken validates the id, reuses a live cached
 * token or creates one, and writes the ResultObj as JSON through HttpResponseExtension.toJson.
 */
using Common.API;
using Model;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Web;
using System.Web.Caching;
using System.Web.Http;

namespace syvitia.Controllers
{
    public class GetTokenController : ApiController
    {
        public HttpResponseMessage GetToken(string staffId)
        {
            ResultObj<Token> result = null;

            //staffId 必须为数字
            int id = 0;
            // Empty or non-numeric ids get BADREQUEST with a null body. Negative numbers parse and
            // pass.
            if (string.IsNullOrEmpty(staffId) || !Int32.TryParse(staffId, out id))
            {
                result = new ResultObj<Token>();
                result.statusCode = (int)StatusCodeEnum.BADREQUEST;
                result.info = StatusCodeEnum.BADREQUEST.GetEnumText();
                result.body = null;
                return HttpResponseExtension.toJson(JsonConvert.SerializeObject(result));
            }
            //通过员工Id查询Token
            Token token = (Token)HttpRuntime.Cache.Get(id.ToString());
            // A live entry is returned unchanged, so repeated calls within the day yield the same
            // SignToken.
            if (HttpRuntime.Cache.Get(id.ToString()) == null)
            {
                token = new Token();
                token.StaffId = id;
                token.SignToken = Guid.NewGuid();
                token.ExpireTime = DateTime.Now.AddDays(1);
                // The key is the parsed id, so "007" and "7" share one entry. TimeSpan.Zero turns
                // off sliding expiry, leaving only the absolute ExpireTime.
                HttpRuntime.Cache.Insert(token.StaffId.ToString(), token, null, token.ExpireTime, TimeSpan.Zero);
            }
            result = new ResultObj<Token>();
            result.statusCode = (int)StatusCodeEnum.OK;
            result.info = "";
            result.body = token;
            return HttpResponseExtension.toJson(JsonConvert.SerializeObject(result));
        }
    }
}
