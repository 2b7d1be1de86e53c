// Stand-in for Swagger.Net, written from App_Start/SwaggerNet.cs: gives Web API's ApiExplorer the
// summary, param and returns texts of the compiler's XML documentation file. The file is read when
// the provider is made, so a missing file throws FileNotFoundException there, which
// SwaggerNet.PostStart turns into its own message.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Xml.Linq;

namespace Swagger.Net
{
    public class XmlCommentDocumentationProvider : IDocumentationProvider
    {
        /// <summary>The file's member elements by their name attribute ("T:…", "M:…").</summary>
        private readonly Dictionary<string, XElement> members;

        public XmlCommentDocumentationProvider(string xmlPath)
        {
            members = XDocument.Load(xmlPath).Descendants("member").ToDictionary(m => (string)m.Attribute("name"));
        }

        public string GetDocumentation(HttpControllerDescriptor controllerDescriptor)
        {
            return Text(Member("T:" + TypeKey(controllerDescriptor.ControllerType)), "summary");
        }

        public string GetDocumentation(HttpActionDescriptor actionDescriptor)
        {
            return Text(ActionMember(actionDescriptor), "summary");
        }

        public string GetResponseDocumentation(HttpActionDescriptor actionDescriptor)
        {
            return Text(ActionMember(actionDescriptor), "returns");
        }

        public string GetDocumentation(HttpParameterDescriptor parameterDescriptor)
        {
            XElement action = ActionMember(parameterDescriptor.ActionDescriptor);
            if (action == null)
                return null;
            return Text(action.Elements("param").FirstOrDefault(e => (string)e.Attribute("name") == parameterDescriptor.ParameterName));
        }

        private XElement Member(string key)
        {
            XElement member;
            members.TryGetValue(key, out member);
            return member;
        }

        /// <summary>The action method's element: "M:Namespace.Type.Method(Namespace.ParameterType,…)".</summary>
        private XElement ActionMember(HttpActionDescriptor actionDescriptor)
        {
            var reflected = actionDescriptor as ReflectedHttpActionDescriptor;
            if (reflected == null)
                return null;
            MethodInfo method = reflected.MethodInfo;
            string key = "M:" + TypeKey(method.DeclaringType) + "." + method.Name;
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length > 0)
                key += "(" + string.Join(",", parameters.Select(p => TypeKey(p.ParameterType))) + ")";
            return Member(key);
        }

        private static string TypeKey(System.Type type)
        {
            return type.FullName.Replace('+', '.');
        }

        private static string Text(XElement member, string tag)
        {
            return member == null ? null : Text(member.Element(tag));
        }

        /// <summary>The element's text, each line trimmed and empty lines left out; null when nothing is left.</summary>
        private static string Text(XElement element)
        {
            if (element == null)
                return null;
            string text = string.Join("\n", element.Value.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
            return text.Length == 0 ? null : text;
        }
    }
}
