// Replacement of Swagger.Net's action filter (not served here), written from its caller
// App_Start/SwaggerNet.cs: on a route whose values hold swagger=true (api/docs/{controller}) it
// answers the controller's API description, taken from Web API's ApiExplorer, instead of running
// the action.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Web.Http.Filters;
using Newtonsoft.Json;
using Swagger.Net.UI;

namespace Swagger.Net
{
    public class SwaggerActionFilter : ActionFilterAttribute
    {
        /// <summary>Name of the route value that marks a documentation request.</summary>
        public const string SwaggerKey = "swagger";

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            object value;
            if (!actionContext.ControllerContext.RouteData.Values.TryGetValue(SwaggerKey, out value)
                || !string.Equals(Convert.ToString(value), "true", StringComparison.OrdinalIgnoreCase))
                return;

            HttpRequestMessage request = actionContext.Request;
            HttpControllerDescriptor controller = actionContext.ControllerContext.ControllerDescriptor;
            ResourceDescription description = Describe(request, controller);

            HttpResponseMessage response = request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(JsonConvert.SerializeObject(description, Formatting.Indented), Encoding.UTF8, "application/json");
            actionContext.Response = response;
        }

        private static ResourceDescription Describe(HttpRequestMessage request, HttpControllerDescriptor controller)
        {
            HttpConfiguration config = controller.Configuration;
            var requestContext = request.GetRequestContext();
            string root = requestContext == null || string.IsNullOrEmpty(requestContext.VirtualPathRoot) ? "/" : requestContext.VirtualPathRoot;
            IDocumentationProvider documentation = config.Services.GetDocumentationProvider();

            var description = new ResourceDescription
            {
                apiVersion = controller.ControllerType.Assembly.GetName().Version.ToString(),
                swaggerVersion = "1.1",
                basePath = request.RequestUri.GetLeftPart(UriPartial.Authority) + root.TrimEnd('/'),
                resourcePath = "/" + controller.ControllerName,
                description = documentation == null ? null : documentation.GetDocumentation(controller)
            };

            var apis = config.Services.GetApiExplorer().ApiDescriptions
                .Where(a => a.ActionDescriptor.ControllerDescriptor.ControllerType == controller.ControllerType
                    && !a.Route.Defaults.ContainsKey(SwaggerKey));
            foreach (ApiDescription api in apis)
            {
                string path = "/" + api.RelativePath.Split('?')[0];
                ResourceApi resourceApi = description.apis.FirstOrDefault(r => r.path == path);
                if (resourceApi == null)
                {
                    resourceApi = new ResourceApi { path = path, description = api.Documentation };
                    description.apis.Add(resourceApi);
                }

                Type responseType = api.ResponseDescription.ResponseType ?? api.ResponseDescription.DeclaredType;
                var operation = new ResourceApiOperation
                {
                    httpMethod = api.HttpMethod.Method,
                    nickname = api.ActionDescriptor.ActionName,
                    responseClass = responseType == null ? "void" : TypeName(responseType),
                    summary = api.Documentation,
                    notes = api.ResponseDescription.Documentation
                };
                foreach (ApiParameterDescription p in api.ParameterDescriptions)
                {
                    HttpParameterDescriptor descriptor = p.ParameterDescriptor;
                    bool inPath = path.IndexOf("{" + p.Name + "}", StringComparison.OrdinalIgnoreCase) >= 0;
                    operation.parameters.Add(new ResourceApiOperationParameter
                    {
                        paramType = p.Source == ApiParameterSource.FromBody ? "body" : inPath ? "path" : "query",
                        name = p.Name,
                        description = p.Documentation,
                        dataType = descriptor == null ? "string" : TypeName(descriptor.ParameterType),
                        required = inPath || descriptor == null || !descriptor.IsOptional,
                        allowMultiple = false
                    });
                }
                resourceApi.operations.Add(operation);
            }
            return description;
        }

        private static string TypeName(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsArray)
                return "List[" + TypeName(type.GetElementType()) + "]";
            if (!type.IsGenericType)
                return type.Name;
            string name = type.Name.Substring(0, type.Name.IndexOf('`'));
            return name + "[" + string.Join(",", type.GetGenericArguments().Select(TypeName)) + "]";
        }
    }
}
