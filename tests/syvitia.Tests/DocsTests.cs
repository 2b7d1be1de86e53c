/*
 * Checks the generated API documentation against the compiled controllers. The Swagger JSON must
 * hold an operation for every public controller action, the Swagger UI page must render known
 * operations, and the docs endpoint must describe the Goods controller. The first test builds the
 * expected operation ids by reflection and compares them with the ids parsed from the JSON. The
 * other two look only for known paths and summaries in the responses.
 */
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace syvitia.Tests
{
    /// <summary>API documentation from the XML doc file (SwaggerConfig and App_Start/SwaggerNet.cs).</summary>
    public class DocsTests
    {
        [Fact]
        public void SwaggerDocs_ListEveryControllerActionWithItsSummary()
        {
            JObject doc = JObject.Parse(Site.Get("/swagger/docs/v1"));
            // Flattens "paths" into one list of operation objects: each path property holds one
            // property per HTTP verb, and that property's value is the operation.
            var operations = doc["paths"].Children<JProperty>().SelectMany(p => ((JObject)p.Value).Properties())
                .Select(m => (JObject)m.Value).ToList();

            // Expected ids follow Controller_Action: the type name minus its last ten characters,
            // then the method name, e.g. GoodsController.GetGoodsById gives Goods_GetGoodsById.
            // This assumes every controller name ends with Controller. DeclaredOnly leaves out
            // members inherited from ApiController.
            var actions = typeof(WebApiApplication).Assembly.GetTypes()
                .Where(t => typeof(ApiController).IsAssignableFrom(t) && !t.IsAbstract)
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Select(m => t.Name.Substring(0, t.Name.Length - "Controller".Length) + "_" + m.Name)).ToList();
            // Guards the Except check below, which would pass trivially if reflection found no
            // actions.
            Assert.NotEmpty(actions);
            // Extra operations in the JSON are allowed; only an action without a documented
            // operation fails.
            Assert.Empty(actions.Except(operations.Select(o => (string)o["operationId"])));

            var goods = operations.First(o => (string)o["operationId"] == "Goods_GetGoodsById");
            Assert.Equal("根据Id查询商品信息", (string)goods["summary"]);
            Assert.StartsWith("发送验证码", (string)operations.First(o => (string)o["operationId"] == "VerificationCode_SendVerificationCode")["summary"]);
        }

        [Fact]
        public void SwaggerUi_ShowsTheOperations()
        {
            // Decoded so that HTML-escaped text compares equal to the plain strings below.
            string page = HttpUtility.HtmlDecode(Site.Get("/swagger"));
            Assert.Contains("/api/VerificationCode/SendVerificationCode", page);
            Assert.Contains("根据Id查询商品信息", page);
        }

        [Fact]
        public void ApiDocsController_AnswersTheControllersDescription()
        {
            string text;
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                text = web.UploadString(Site.BaseUrl + "/api/docs/Goods", "{}");
            }
            JObject doc = JObject.Parse(text);
            Assert.Equal("商品", (string)doc["description"]);
            var api = doc["apis"].Single();
            Assert.Equal("/api/Goods/GetGoodsById", (string)api["path"]);
            Assert.Equal("根据Id查询商品信息", (string)api["operations"].Single()["summary"]);
        }
    }
}
