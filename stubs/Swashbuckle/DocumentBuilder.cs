// Part of the Swashbuckle replacement (written from its callers; Swashbuckle is not served here):
// builds a Swagger 2.0 document from Web API's ApiExplorer, one operation per action with its path,
// method, parameters, response type and the summary from the XML comments file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    internal class DocumentBuilder
    {
        private readonly HttpConfiguration httpConfig;
        private readonly DocsOptions options;
        private readonly object commentsLock = new object();
        private CommentFile comments;

        public DocumentBuilder(HttpConfiguration httpConfig, DocsOptions options)
        {
            this.httpConfig = httpConfig;
            this.options = options;
        }

        public string ApiVersion
        {
            get { return options.ApiVersion; }
        }

        private CommentFile Comments
        {
            get
            {
                lock (commentsLock)
                {
                    if (comments == null)
                        comments = new CommentFile(options.CommentFiles);
                    return comments;
                }
            }
        }

        public static string VirtualPathRoot(HttpRequestMessage request)
        {
            var context = request.GetRequestContext();
            string root = context == null ? null : context.VirtualPathRoot;
            return string.IsNullOrEmpty(root) ? "/" : root;
        }

        /// <summary>The document for apiVersion, or null when that version is not documented.</summary>
        public JObject Build(HttpRequestMessage request, string apiVersion)
        {
            if (!string.Equals(apiVersion, options.ApiVersion, StringComparison.OrdinalIgnoreCase))
                return null;

            var definitions = new JObject();
            var schemas = new SchemaBuilder(definitions, Comments);
            var paths = new JObject();

            foreach (ApiDescription api in httpConfig.Services.GetApiExplorer().ApiDescriptions)
            {
                string path = "/" + api.RelativePath.Split('?')[0];
                var pathItem = paths[path] as JObject;
                if (pathItem == null)
                {
                    pathItem = new JObject();
                    paths[path] = pathItem;
                }
                // Swashbuckle by default throws NotSupportedException when two actions share a
                // path and method, unless ResolveConflictingActions is configured; here the later
                // action is dropped without any error.
                string method = api.HttpMethod.Method.ToLowerInvariant();
                // Two actions reached on one path by one method (a route without {action}): the first is kept.
                if (pathItem[method] != null)
                    continue;
                pathItem[method] = Operation(api, path, schemas);
            }

            var doc = new JObject();
            doc["swagger"] = "2.0";
            doc["info"] = new JObject { { "version", options.ApiVersion }, { "title", options.Title } };
            doc["host"] = request.RequestUri.Authority;
            doc["basePath"] = VirtualPathRoot(request);
            doc["schemes"] = new JArray(request.RequestUri.Scheme);
            doc["paths"] = paths;
            doc["definitions"] = definitions;
            return doc;
        }

        private JObject Operation(ApiDescription api, string path, SchemaBuilder schemas)
        {
            var action = api.ActionDescriptor;
            var reflected = action as ReflectedHttpActionDescriptor;
            MethodInfo method = reflected == null ? null : reflected.MethodInfo;
            string controllerName = action.ControllerDescriptor.ControllerName;

            var op = new JObject();
            op["tags"] = new JArray(controllerName);
            // Only the summary and param texts of the XML comments are read here, whereas
            // Swashbuckle's XML comment support also puts an action's remarks into the operation's
            // description.
            string summary = method == null ? null : Comments.Summary(method);
            if (summary != null)
                op["summary"] = summary;
            op["operationId"] = controllerName + "_" + action.ActionName;

            var parameters = new JArray();
            foreach (ApiParameterDescription p in api.ParameterDescriptions)
            {
                HttpParameterDescriptor descriptor = p.ParameterDescriptor;
                Type type = descriptor == null ? typeof(string) : descriptor.ParameterType;
                bool optional = descriptor != null && descriptor.IsOptional;
                string doc = method == null ? null : Comments.Param(method, p.Name);

                if (p.Source == ApiParameterSource.FromBody)
                {
                    var param = new JObject { { "name", p.Name }, { "in", "body" } };
                    if (doc != null)
                        param["description"] = doc;
                    param["required"] = !optional;
                    param["schema"] = schemas.Schema(type);
                    parameters.Add(param);
                }
                else if (SchemaBuilder.IsSimple(type) || SchemaBuilder.IsCollection(type))
                {
                    parameters.Add(SimpleParameter(p.Name, type, doc, optional, path, schemas));
                }
                else
                {
                    // A complex type bound from the URI: one query parameter per property.
                    foreach (PropertyInfo prop in SchemaBuilder.Properties(type))
                        parameters.Add(SimpleParameter(prop.Name, prop.PropertyType, Comments.Summary(prop), true, path, schemas));
                }
            }
            op["parameters"] = parameters;

            var responses = new JObject();
            Type responseType = api.ResponseDescription.ResponseType ?? api.ResponseDescription.DeclaredType;
            if (responseType == null || responseType == typeof(void))
            {
                responses["204"] = new JObject { { "description", "No Content" } };
            }
            else
            {
                var ok = new JObject { { "description", "OK" } };
                if (!typeof(HttpResponseMessage).IsAssignableFrom(responseType) && !typeof(IHttpActionResult).IsAssignableFrom(responseType))
                    ok["schema"] = schemas.Schema(responseType);
                responses["200"] = ok;
            }
            op["responses"] = responses;
            return op;
        }

        private static JObject SimpleParameter(string name, Type type, string doc, bool optional, string path, SchemaBuilder schemas)
        {
            bool inPath = path.IndexOf("{" + name + "}", StringComparison.OrdinalIgnoreCase) >= 0;
            var param = new JObject { { "name", name }, { "in", inPath ? "path" : "query" } };
            if (doc != null)
                param["description"] = doc;
            param["required"] = inPath || !optional;
            JObject schema = schemas.Schema(type);
            foreach (var prop in schema.Properties())
                param[prop.Name] = prop.Value;
            if (param["type"] != null && (string)param["type"] == "array")
                param["collectionFormat"] = "multi";
            return param;
        }
    }

    /// <summary>JSON schemas of .NET types; complex types go into definitions and are referenced.</summary>
    internal class SchemaBuilder
    {
        private readonly JObject definitions;
        private readonly CommentFile comments;
        private readonly Dictionary<Type, string> names = new Dictionary<Type, string>();

        public SchemaBuilder(JObject definitions, CommentFile comments)
        {
            this.definitions = definitions;
            this.comments = comments;
        }

        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(Guid)
                || type == typeof(TimeSpan) || type == typeof(Uri) || type == typeof(byte[]);
        }

        public static bool IsCollection(Type type)
        {
            return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type) && !IsDictionary(type) && ElementType(type) != null;
        }

        private static bool IsDictionary(Type type)
        {
            return typeof(IDictionary).IsAssignableFrom(type)
                || type.GetInterfaces().Concat(new[] { type }).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            Type enumerable = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? typeof(object) : enumerable.GetGenericArguments()[0];
        }

        public static IEnumerable<PropertyInfo> Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(JsonIgnoreAttribute), true));
        }

        public JObject Schema(Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (IsSimple(underlying))
                return SimpleSchema(underlying);
            if (typeof(JToken).IsAssignableFrom(type) || type == typeof(object))
                return new JObject { { "type", "object" } };
            if (IsDictionary(type))
            {
                Type dict = type.GetInterfaces().Concat(new[] { type })
                    .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
                Type valueType = dict == null ? typeof(object) : dict.GetGenericArguments()[1];
                return new JObject { { "type", "object" }, { "additionalProperties", Schema(valueType) } };
            }
            if (IsCollection(type))
                return new JObject { { "type", "array" }, { "items", Schema(ElementType(type)) } };
            return new JObject { { "$ref", "#/definitions/" + Define(type) } };
        }

        private static JObject SimpleSchema(Type type)
        {
            if (type.IsEnum)
            {
                // Web API's JSON formatter writes enums as numbers.
                var values = new JArray(Enum.GetValues(type).Cast<object>().Select(v => Convert.ToInt64(v)));
                return new JObject { { "type", "integer" }, { "format", "int32" }, { "enum", values } };
            }
            if (type == typeof(int) || type == typeof(short) || type == typeof(ushort) || type == typeof(byte) || type == typeof(sbyte))
                return new JObject { { "type", "integer" }, { "format", "int32" } };
            if (type == typeof(long) || type == typeof(uint) || type == typeof(ulong))
                return new JObject { { "type", "integer" }, { "format", "int64" } };
            if (type == typeof(float))
                return new JObject { { "type", "number" }, { "format", "float" } };
            if (type == typeof(double) || type == typeof(decimal))
                return new JObject { { "type", "number" }, { "format", "double" } };
            if (type == typeof(bool))
                return new JObject { { "type", "boolean" } };
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
                return new JObject { { "type", "string" }, { "format", "date-time" } };
            if (type == typeof(Guid))
                return new JObject { { "type", "string" }, { "format", "uuid" } };
            if (type == typeof(byte[]))
                return new JObject { { "type", "string" }, { "format", "byte" } };
            return new JObject { { "type", "string" } };
        }

        private string Define(Type type)
        {
            string name;
            if (names.TryGetValue(type, out name))
                return name;
            name = DefinitionName(type, false);
            // When two types share a short name, the second falls back to its full name. For
            // example, two classes both named Item would give "Item" and then "Namespace.Item".
            // Swashbuckle's default schema ids instead make such a clash throw a
            // conflicting-schemaIds error unless UseFullTypeNameInSchemaIds is set.
            if (names.ContainsValue(name))
                name = DefinitionName(type, true);
            names[type] = name;

            var properties = new JObject();
            var definition = new JObject { { "type", "object" }, { "properties", properties } };
            definitions[name] = definition;
            string summary = comments.Summary(type);
            if (summary != null)
                definition["description"] = summary;
            foreach (PropertyInfo prop in Properties(type))
            {
                var attr = prop.GetCustomAttributes(typeof(JsonPropertyAttribute), true).Cast<JsonPropertyAttribute>().FirstOrDefault();
                string propName = attr != null && attr.PropertyName != null ? attr.PropertyName : prop.Name;
                JObject schema = Schema(prop.PropertyType);
                string doc = comments.Summary(prop);
                if (doc != null)
                {
                    if (schema["$ref"] != null)
                        schema = new JObject { { "description", doc }, { "allOf", new JArray(schema) } };
                    else
                        schema["description"] = doc;
                }
                properties[propName] = schema;
            }
            return name;
        }

        public static string DefinitionName(Type type, bool full)
        {
            string name = full ? (type.FullName ?? type.Name).Replace('+', '.') : type.Name;
            if (!type.IsGenericType)
                return name;
            name = name.Substring(0, name.IndexOf('`'));
            return name + "[" + string.Join(",", type.GetGenericArguments().Select(a => DefinitionName(a, full))) + "]";
        }
    }
}
