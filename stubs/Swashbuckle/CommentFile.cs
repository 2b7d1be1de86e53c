// Part of the Swashbuckle replacement (written from its callers; Swashbuckle is not served here):
// reads a compiler-generated XML documentation file and finds the summary of a method, type or property.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Swashbuckle.Application
{
    internal class CommentFile
    {
        private readonly Dictionary<string, XElement> members = new Dictionary<string, XElement>();

        public CommentFile(IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                XDocument doc;
                using (Stream stream = File.OpenRead(ResolvePath(path)))
                    doc = XDocument.Load(stream);
                foreach (XElement member in doc.Descendants("member"))
                {
                    string name = (string)member.Attribute("name");
                    if (name != null)
                        members[name] = member;
                }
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

        public string Summary(MemberInfo member)
        {
            return Text(Member(member), "summary");
        }

        public string Param(MethodInfo method, string name)
        {
            XElement m = Member(method);
            if (m == null)
                return null;
            XElement p = m.Elements("param").FirstOrDefault(e => (string)e.Attribute("name") == name);
            return p == null ? null : Clean(p);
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
        public static string DocId(MemberInfo member)
        {
            var type = member as Type;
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
            if (member is PropertyInfo)
                return "P:" + TypeName(member.DeclaringType) + "." + member.Name;
            if (member is FieldInfo)
                return "F:" + TypeName(member.DeclaringType) + "." + member.Name;
            return null;
        }

        /// <summary>Type name as it appears in a member name: namespace, nested types joined by '.'.</summary>
        private static string TypeName(Type type)
        {
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                type = type.GetGenericTypeDefinition();
            if (type.IsNested)
                return TypeName(type.DeclaringType) + "." + type.Name;
            return string.IsNullOrEmpty(type.Namespace) ? type.Name : type.Namespace + "." + type.Name;
        }

        private static string ParamTypeName(Type type)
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
