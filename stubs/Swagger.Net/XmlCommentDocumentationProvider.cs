// Replacement of Swagger.Net's documentation provider (not served here), written from its caller
// App_Start/SwaggerNet.cs: an IDocumentationProvider for Web API's ApiExplorer that reads the
// compiler-generated XML documentation file. A missing file throws FileNotFoundException at once.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Xml.Linq;

namespace Swagger.Net
{
    public class XmlCommentDocumentationProvider : IDocumentationProvider
    {
        private readonly Dictionary<string, XElement> members = new Dictionary<string, XElement>();

        public XmlCommentDocumentationProvider(string documentPath)
        {
            string path = ResolvePath(documentPath);
            if (!File.Exists(path))
                throw new FileNotFoundException("XML documentation file not found: " + documentPath, documentPath);
            XDocument doc;
            using (Stream stream = File.OpenRead(path))
                doc = XDocument.Load(stream);
            foreach (XElement member in doc.Descendants("member"))
            {
                string name = (string)member.Attribute("name");
                if (name != null)
                    members[name] = member;
            }
        }

        /// <summary>A path written with backslashes is also tried with slashes.</summary>
        private static string ResolvePath(string path)
        {
            if (!File.Exists(path) && Path.DirectorySeparatorChar == '/' && path.IndexOf('\\') >= 0)
            {
                string other = path.Replace('\\', '/');
                while (other.Contains("//"))
                    other = other.Replace("//", "/");
                if (File.Exists(other))
                    return other;
            }
            return path;
        }

        public string GetDocumentation(HttpControllerDescriptor controllerDescriptor)
        {
            return Text(Member(controllerDescriptor.ControllerType), "summary");
        }

        public string GetDocumentation(HttpActionDescriptor actionDescriptor)
        {
            return Text(Member(Method(actionDescriptor)), "summary");
        }

        public string GetResponseDocumentation(HttpActionDescriptor actionDescriptor)
        {
            return Text(Member(Method(actionDescriptor)), "returns");
        }

        public string GetDocumentation(HttpParameterDescriptor parameterDescriptor)
        {
            var reflected = parameterDescriptor as ReflectedHttpParameterDescriptor;
            if (reflected == null)
                return null;
            XElement member = Member(reflected.ParameterInfo.Member);
            if (member == null)
                return null;
            XElement param = member.Elements("param").FirstOrDefault(e => (string)e.Attribute("name") == parameterDescriptor.ParameterName);
            return param == null ? null : Clean(param);
        }

        private static MethodInfo Method(HttpActionDescriptor actionDescriptor)
        {
            var reflected = actionDescriptor as ReflectedHttpActionDescriptor;
            return reflected == null ? null : reflected.MethodInfo;
        }

        private XElement Member(MemberInfo member)
        {
            if (member == null)
                return null;
            XElement element;
            members.TryGetValue(DocId(member), out element);
            return element;
        }

        private static string Text(XElement member, string tag)
        {
            if (member == null)
                return null;
            XElement e = member.Element(tag);
            return e == null ? null : Clean(e);
        }

        private static string Clean(XElement element)
        {
            var sb = new StringBuilder();
            foreach (XNode node in element.Nodes())
            {
                var text = node as XText;
                var child = node as XElement;
                if (text != null)
                    sb.Append(text.Value);
                else if (child != null)
                {
                    string cref = (string)child.Attribute("cref");
                    string name = (string)child.Attribute("name") ?? (string)child.Attribute("langword");
                    if (cref != null)
                        sb.Append(cref.Substring(cref.LastIndexOf('.') + 1));
                    else if (!child.HasElements && child.Value.Length == 0 && name != null)
                        sb.Append(name);
                    else
                        sb.Append(Clean(child));
                }
            }
            var lines = sb.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0);
            string result = string.Join("\n", lines);
            return result.Length == 0 ? null : result;
        }

        #region documentation ids
        private static string DocId(MemberInfo member)
        {
            var type = member as System.Type;
            if (type != null)
                return "T:" + TypeName(type);
            var method = member as MethodInfo;
            if (method != null)
            {
                string id = "M:" + TypeName(method.DeclaringType) + "." + method.Name;
                if (method.IsGenericMethod)
                    id += "``" + method.GetGenericArguments().Length;
                ParameterInfo[] ps = method.GetParameters();
                if (ps.Length > 0)
                    id += "(" + string.Join(",", ps.Select(p => ParamTypeName(p.ParameterType))) + ")";
                return id;
            }
            return null;
        }

        private static string TypeName(System.Type type)
        {
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                type = type.GetGenericTypeDefinition();
            if (type.IsNested)
                return TypeName(type.DeclaringType) + "." + type.Name;
            return string.IsNullOrEmpty(type.Namespace) ? type.Name : type.Namespace + "." + type.Name;
        }

        private static string ParamTypeName(System.Type type)
        {
            if (type.IsByRef)
                return ParamTypeName(type.GetElementType()) + "@";
            if (type.IsArray)
            {
                int rank = type.GetArrayRank();
                string dims = rank == 1 ? "" : string.Join(",", Enumerable.Repeat("0:", rank));
                return ParamTypeName(type.GetElementType()) + "[" + dims + "]";
            }
            if (type.IsGenericParameter)
                return (type.DeclaringMethod != null ? "``" : "`") + type.GenericParameterPosition;
            if (type.IsGenericType)
            {
                string name = TypeName(type);
                int tick = name.LastIndexOf('`');
                if (tick >= 0)
                    name = name.Substring(0, tick);
                return name + "{" + string.Join(",", type.GetGenericArguments().Select(ParamTypeName)) + "}";
            }
            return TypeName(type);
        }
        #endregion
    }
}
