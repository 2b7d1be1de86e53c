// Replacement of Swagger.Net's UI models (not served here), written from its caller
// App_Start/SwaggerNet.cs (which names the namespace Swagger.Net.UI): the shape of the API
// description that SwaggerActionFilter answers for one controller, as a Swagger UI reads it.
using System.Collections.Generic;

namespace Swagger.Net.UI
{
    public class ResourceDescription
    {
        public string apiVersion { get; set; }
        public string swaggerVersion { get; set; }
        public string basePath { get; set; }
        public string resourcePath { get; set; }
        public string description { get; set; }
        public List<ResourceApi> apis { get; set; }

        public ResourceDescription()
        {
            apis = new List<ResourceApi>();
        }
    }

    public class ResourceApi
    {
        public string path { get; set; }
        public string description { get; set; }
        public List<ResourceApiOperation> operations { get; set; }

        public ResourceApi()
        {
            operations = new List<ResourceApiOperation>();
        }
    }

    public class ResourceApiOperation
    {
        public string httpMethod { get; set; }
        public string nickname { get; set; }
        public string responseClass { get; set; }
        public string summary { get; set; }
        public string notes { get; set; }
        public List<ResourceApiOperationParameter> parameters { get; set; }

        public ResourceApiOperation()
        {
            parameters = new List<ResourceApiOperationParameter>();
        }
    }

    public class ResourceApiOperationParameter
    {
        public string paramType { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string dataType { get; set; }
        public bool required { get; set; }
        public bool allowMultiple { get; set; }
    }
}
