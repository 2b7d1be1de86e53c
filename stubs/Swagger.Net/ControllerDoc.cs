// Stand-in for Swagger.Net, written from App_Start/SwaggerNet.cs (which opens the namespace
// Swagger.Net.UI): what api/docs/{controller} answers, one controller's actions grouped by URL,
// in the field names of the Swagger 1.1 format.
using System.Collections.Generic;

namespace Swagger.Net.UI
{
    public class ControllerDoc
    {
        public string swaggerVersion { get; set; }
        public string basePath { get; set; }
        public string resourcePath { get; set; }
        /// <summary>The controller's summary.</summary>
        public string description { get; set; }
        public List<PathDoc> apis { get; } = new List<PathDoc>();
    }

    /// <summary>One URL and the HTTP methods it takes.</summary>
    public class PathDoc
    {
        public string path { get; set; }
        public string description { get; set; }
        public List<MethodDoc> operations { get; } = new List<MethodDoc>();
    }

    /// <summary>One action reached by one HTTP method.</summary>
    public class MethodDoc
    {
        public string httpMethod { get; set; }
        /// <summary>The action's name.</summary>
        public string nickname { get; set; }
        public string responseClass { get; set; }
        public string summary { get; set; }
        /// <summary>What the action's returns comment says.</summary>
        public string notes { get; set; }
        public List<ParameterDoc> parameters { get; } = new List<ParameterDoc>();
    }

    public class ParameterDoc
    {
        /// <summary>body, path or query.</summary>
        public string paramType { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string dataType { get; set; }
        public bool required { get; set; }
    }
}
