/*
 * Tests the two request-signing action filters and the timing filter by building HttpActionContext
 * objects by hand and calling the filter methods directly, with no server. The signing filters run
 * inside a separate AppDomain through FilterRunner. Runner creates that domain once and every test
 * shares it, so the nonces and tokens recorded there carry over between calls; tests therefore use
 * fresh nonces and, for tokens, a random staff id. The answers checked are statusCodes: 400 for
 * missing or bad headers, 408 for timestamps 301 seconds off, 401 for wrong signatures or reused
 * nonces, 403 when no token exists, 405 for a wrong method.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Common.API;
using Newtonsoft.Json.Linq;
using syvitia.Controllers;
using syvitia.Filters;
using Xunit;

namespace syvitia.Tests
{
    /// <summary>
    /// The request signing filters (offered as attributes, applied nowhere) called as Web API calls them,
    /// and TimingActionFilter's [NoLog] rule.
    /// </summary>
    public class SignFilterTests
    {
        /// <summary>
        /// Runs a filter in an application domain of its own set up as a hosted web application at "/" whose
        /// Web.config is the site's own (src/, from tests/syvitia.Tests/bin/Debug/net48/): with HttpContext.Current
        /// set, Mono reads appSettings (UrlExpireTime) from there. Its own domain keeps other test classes' use of
        /// System.Web from having cached another configuration first.
        /// </summary>
        public class FilterRunner : MarshalByRefObject
        {
            /// <summary>
            /// Probe actions for the timing test: Quiet carries [NoLog], Logged does not.
            /// </summary>
            public class ProbeController : ApiController
            {
                public void Logged() { }
                [NoLog] public void Quiet() { }
            }

            /// <summary>The filter's answer: 0 when it lets the request through, else the statusCode of its JSON.</summary>
            public int Run(bool pub, string controller, string action, string method, string query, string body,
                string staffId, string timestamp, string nonce, string signature)
            {
                // the request the filters read the query string and (through the input filter) the body from
                var aspRequest = new HttpRequest("", "http://127.0.0.1/api/x/" + action, query);
                Stream unused = aspRequest.Filter;
                // The body is fed in through the input filter, so InputStream yields these UTF-8
                // bytes.
                aspRequest.Filter = new MemoryStream(Encoding.UTF8.GetBytes(body));
                // The filters read the request through HttpContext.Current, which the finally
                // block clears again.
                HttpContext.Current = new HttpContext(aspRequest, new HttpResponse(new StringWriter()));
                new StreamReader(aspRequest.InputStream).ReadToEnd();   // parameter binding has read the body before action filters run
                try
                {
                    // Resolves the controller by name in the syvitia assembly: GetToken gives
                    // syvitia.Controllers.GetTokenController.
                    HttpActionContext context = Context(Type.GetType("syvitia.Controllers." + controller + "Controller, syvitia"), action,
                        new HttpMethod(method), query, staffId, timestamp, nonce, signature);
                    (pub ? (ActionFilterAttribute)new ApiSecurityFilterPub() : new ApiSecurityFilter()).OnActionExecuting(context);
                    // A filter that lets the request through leaves Response null; a refusal sets
                    // a JSON response whose statusCode is returned.
                    if (context.Response == null) return 0;
                    return (int)JObject.Parse(context.Response.Content.ReadAsStringAsync().Result)["statusCode"];
                }
                finally { HttpContext.Current = null; }
            }

            /// <summary>The token GetToken caches in this application domain for the staff id.</summary>
            public string Token(int staffId)
            {
                // Calls GetToken inside the runner's domain, so the token lands where that
                // domain's filters look for it.
                return (string)JObject.Parse(new GetTokenController().GetToken(staffId.ToString()).Content.ReadAsStringAsync().Result)["body"]["SignToken"];
            }
        }

        /// <summary>
        /// Lazy, so the domain is created on first use and then reused by every test.
        /// </summary>
        private static readonly Lazy<FilterRunner> Runner = new Lazy<FilterRunner>(() =>
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            AppDomain domain = AppDomain.CreateDomain("sign-filters", null, setup);
            // These values make System.Web in the new domain treat it as a hosted application at
            // "/" rooted at the src folder, four levels above the test's bin/Debug/net48 output.
            domain.SetData(".appVPath", "/");
            domain.SetData(".appPath", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/")));
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            // Creates FilterRunner inside the new domain and returns a proxy; because it derives
            // from MarshalByRefObject, every Run call executes in that domain.
            return (FilterRunner)domain.CreateInstanceAndUnwrap(typeof(FilterRunner).Assembly.FullName, typeof(FilterRunner).FullName);
        });

        /// <summary>
        /// Builds the context the filters inspect: method, URL with its query, the four signing
        /// headers (each left out when null), and a descriptor for the named action.
        /// </summary>
        private static HttpActionContext Context(Type controller, string action, HttpMethod method, string query,
            string staffId, string timestamp, string nonce, string signature)
        {
            var request = new HttpRequestMessage(method, "http://127.0.0.1/api/x/" + action + (query == "" ? "" : "?" + query));
            if (staffId != null) request.Headers.Add("staffid", staffId);
            if (timestamp != null) request.Headers.Add("timestamp", timestamp);
            if (nonce != null) request.Headers.Add("nonce", nonce);
            if (signature != null) request.Headers.Add("signature", signature);
            var config = new HttpConfiguration();
            // The controller name without its Controller suffix, e.g. GoodsController gives Goods.
            var cd = new HttpControllerDescriptor(config, controller.Name.Replace("Controller", ""), controller);
            var ad = new ReflectedHttpActionDescriptor(cd, controller.GetMethod(action));
            var cc = new HttpControllerContext { Configuration = config, Request = request, ControllerDescriptor = cd };
            return new HttpActionContext(cc, ad);
        }

        /// <summary>
        /// Unix time in milliseconds as a string, shifted by offsetSeconds; -301 gives a timestamp
        /// 301000 ms in the past.
        /// </summary>
        private static string Now(double offsetSeconds = 0)
        {
            return ((long)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds + offsetSeconds * 1000)).ToString();
        }

        private static int Pub(string method, string query, string body, string staffId, string timestamp, string nonce, string signature)
        {
            // Every pub-filter case runs on BaseSet/GetBaseSetList.
            return Runner.Value.Run(true, "BaseSet", "GetBaseSetList", method, query, body, staffId, timestamp, nonce, signature);
        }

        [Fact]
        public void PubFilter_RejectsMissingHeaderExpiredTimestampWrongSignature()
        {
            string body = "{\"userId\":1}", ts = Now(), n = Guid.NewGuid().ToString("N");
            // Signed with an empty token, as the pub filter expects.
            string sign = SignExtension.Sign(ts, n, 5, "", body);
            Assert.Equal(400, Pub("POST", "", body, "5", ts, n, null));
            // A staff id that is not a number is refused with 400, even with a valid signature.
            Assert.Equal(400, Pub("POST", "", body, "x", ts, n, sign));
            // 301 seconds either way falls outside the accepted window.
            string old = Now(-301), future = Now(301);
            Assert.Equal(408, Pub("POST", "", body, "5", old, n, SignExtension.Sign(old, n, 5, "", body)));
            Assert.Equal(408, Pub("POST", "", body, "5", future, n, SignExtension.Sign(future, n, 5, "", body)));
            // signed for another body or another staff id
            Assert.Equal(401, Pub("POST", "", "{\"userId\":2}", "5", ts, n, sign));
            Assert.Equal(401, Pub("POST", "", body, "6", ts, n, sign));
        }

        [Fact]
        public void PubFilter_PassesSignedPostAndSortedGet_NonceOnlyOnce()
        {
            string body = "{\"userId\":1}", ts = Now(), n = Guid.NewGuid().ToString("N");
            string sign = SignExtension.Sign(ts, n, 5, "", body);
            Assert.Equal(0, Pub("POST", "", body, "5", ts, n, sign));
            // The same request replayed: the nonce is already recorded for staff 5.
            Assert.Equal(401, Pub("POST", "", body, "5", ts, n, sign));
            // the same nonce is free for another staff id
            Assert.Equal(0, Pub("POST", "", body, "6", ts, n, SignExtension.Sign(ts, n, 6, "", body)));

            string n2 = Guid.NewGuid().ToString("N"), n3 = Guid.NewGuid().ToString("N");
            // A GET signs its query parameters sorted by name, each name followed by its value:
            // b=2&a=1 gives a1b2, and the unsorted b2a1 fails.
            Assert.Equal(0, Pub("GET", "b=2&a=1", "", "5", ts, n2, SignExtension.Sign(ts, n2, 5, "", "a1b2")));
            Assert.Equal(401, Pub("GET", "b=2&a=1", "", "5", ts, n3, SignExtension.Sign(ts, n3, 5, "", "b2a1")));
            // The pub filter refuses PUT with 401, while the token filter answers 405.
            Assert.Equal(401, Pub("PUT", "", body, "5", ts, n3, SignExtension.Sign(ts, n3, 5, "", body)));
        }

        [Fact]
        public void TokenFilter_GetTokenNeedsNoSignature_OtherActionsNeedTheStaffsToken()
        {
            FilterRunner r = Runner.Value;
            // A random staff id, so no token issued earlier in the shared domain applies.
            int staff = new Random().Next(100000, 900000);
            string id = staff.ToString(), ts = Now(), n = Guid.NewGuid().ToString("N"), body = "{\"id\":3}";
            // GetToken passes without a signature, but the next call shows it still needs a nonce.
            Assert.Equal(0, r.Run(false, "GetToken", "GetToken", "GET", "staffId=" + id, "", id, ts, n, null));
            Assert.Equal(400, r.Run(false, "GetToken", "GetToken", "GET", "staffId=" + id, "", id, ts, null, null));

            // no token issued yet for this staff id
            Assert.Equal(403, r.Run(false, "Goods", "GetGoodsById", "POST", "", body, id, ts, n, SignExtension.Sign(ts, n, staff, "", body)));
            string token = r.Token(staff);

            // Once a token exists, a missing signature gives 400.
            Assert.Equal(400, r.Run(false, "Goods", "GetGoodsById", "POST", "", body, id, ts, n, null));
            string old = Now(-301);
            Assert.Equal(408, r.Run(false, "Goods", "GetGoodsById", "POST", "", body, id, old, n, SignExtension.Sign(old, n, staff, token, body)));
            string future = Now(301);
            Assert.Equal(408, r.Run(false, "Goods", "GetGoodsById", "POST", "", body, id, future, n, SignExtension.Sign(future, n, staff, token, body)));
            // Signed without the token, as the pub filter signs: 401.
            Assert.Equal(401, r.Run(false, "Goods", "GetGoodsById", "POST", "", body, id, ts, n, SignExtension.Sign(ts, n, staff, "", body)));
            Assert.Equal(0, r.Run(false, "Goods", "GetGoodsById", "POST", "", body, id, ts, n, SignExtension.Sign(ts, n, staff, token, body)));
            Assert.Equal(401, r.Run(false, "Goods", "GetGoodsById", "POST", "", body, id, ts, n, SignExtension.Sign(ts, n, staff, token, body)));   // the nonce once only
            string n2 = Guid.NewGuid().ToString("N"), n3 = Guid.NewGuid().ToString("N");
            // The same sorting rule as the pub filter: id=3&b=x signs as bxid3.
            Assert.Equal(0, r.Run(false, "Goods", "GetGoodsById", "GET", "id=3&b=x", "", id, ts, n2, SignExtension.Sign(ts, n2, staff, token, "bxid3")));
            Assert.Equal(405, r.Run(false, "Goods", "GetGoodsById", "PUT", "", body, id, ts, n3, SignExtension.Sign(ts, n3, staff, token, body)));
        }

        [Fact]
        public void TimingFilter_NoLogActionLeavesNoStopwatchAndNoLine()
        {
            // Captures log output in memory so the lines the timing filter writes can be counted.
            var memory = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(memory);
            var f = new TimingActionFilter();
            foreach (string action in new[] { "Quiet", "Logged" })
            {
                var context = Context(typeof(FilterRunner.ProbeController), action, HttpMethod.Post, "", null, null, null, null);
                f.OnActionExecutingAsync(context, CancellationToken.None).Wait();
                // Only an action without [NoLog] gets the stopwatch property on its request.
                Assert.Equal(action == "Logged", context.Request.Properties.ContainsKey("__action_duration__"));
                // A null response is enough here; only the log line is checked.
                f.OnActionExecutedAsync(new HttpActionExecutedContext(context, null), CancellationToken.None).Wait();
            }
            var lines = memory.GetEvents().Select(e => e.RenderedMessage).Where(m => m.Contains("[Timing]")).ToList();
            // Quiet wrote no line; only Logged did.
            Assert.Single(lines);
            Assert.Contains("action：【Logged】", lines[0]);
        }
    }
}
