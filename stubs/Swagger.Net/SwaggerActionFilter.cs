// Stand-in for Swagger.Net, written from App_Start/SwaggerNet.cs, which puts this filter on every
// action and maps api/docs/{controller} with the route value swagger = true. On that route the
// action is not run; the answer describes the controller's actions as Web API's ApiExplorer lists
// them, with the texts of the XML documentation. The route has no {action}, so Web API still has to
// pick one action of the controller for the request's method before this filter is reached.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Web.Http.Filters;
using Swagger.Net.UI;

namespace Swagger.Net
{
    public class SwaggerActionFilter : ActionFilterAttribute
    {
        /// <summary>The route value that SwaggerNet.PreStart gives the docs route.</summary>
        private const string DocsRouteKey = "swagger";

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (!actionContext.ControllerContext.RouteData.Values.ContainsKey(DocsRouteKey))
                return;
            HttpRequestMessage request = actionContext.Request;
            ControllerDoc doc = Describe(request, actionContext.ControllerContext.ControllerDescriptor);
            actionContext.Response = request.CreateResponse(HttpStatusCode.OK, doc);
        }

        private static ControllerDoc Describe(HttpRequestMessage request, HttpControllerDescriptor controller)
        {
            HttpConfiguration config = controller.Configuration;
            var doc = new ControllerDoc
            {
                swaggerVersion = "1.1",
                basePath = request.RequestUri.GetLeftPart(UriPartial.Authority) + request.GetRequestContext().VirtualPathRoot.TrimEnd('/'),
                resourcePath = "/" + controller.ControllerName,
                description = config.Services.GetDocumentationProvider().GetDocumentation(controller)
            };

            foreach (ApiDescription api in config.Services.GetApiExplorer().ApiDescriptions)
            {
                // the docs route itself is left out: it lists the URLs of the other routes
                if (api.ActionDescriptor.ControllerDescriptor.ControllerType != controller.ControllerType
                    || api.Route.Defaults.ContainsKey(DocsRouteKey))
                    continue;

                string path = "/" + api.RelativePath.Split('?')[0];
                PathDoc pathDoc = doc.apis.FirstOrDefault(p => p.path == path);
                if (pathDoc == null)
                {
                    pathDoc = new PathDoc { path = path, description = api.Documentation };
                    doc.apis.Add(pathDoc);
                }

                Type result = api.ResponseDescription.ResponseType ?? api.ResponseDescription.DeclaredType;
                var method = new MethodDoc
                {
                    httpMethod = api.HttpMethod.Method,
                    nickname = api.ActionDescriptor.ActionName,
                    responseClass = result == null ? "void" : TypeName(result),
                    summary = api.Documentation,
                    notes = api.ResponseDescription.Documentation
                };
                foreach (ApiParameterDescription p in api.ParameterDescriptions)
                {
                    bool inPath = path.IndexOf("{" + p.Name + "}", StringComparison.OrdinalIgnoreCase) >= 0;
                    method.parameters.Add(new ParameterDoc
                    {
                        paramType = p.Source == ApiParameterSource.FromBody ? "body" : inPath ? "path" : "query",
                        name = p.Name,
                        description = p.Documentation,
                        dataType = TypeName(p.ParameterDescriptor.ParameterType),
                        required = inPath || !p.ParameterDescriptor.IsOptional
                    });
                }
                pathDoc.operations.Add(method);
            }
            return doc;
        }

        /// <summary>Short name of a type; the arguments of a generic type in brackets: ResultObj[GoodsResult].</summary>
        private static string TypeName(Type type)
        {
            if (!type.IsGenericType)
                return type.Name;
            return type.Name.Substring(0, type.Name.IndexOf('`'))
                + "[" + string.Join(",", type.GetGenericArguments().Select(TypeName)) + "]";
        }
    }
}
