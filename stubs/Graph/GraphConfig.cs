// Stands in for the online spreadsheet service's client settings; every address points at this machine.
namespace Sage.Core.Microsoft.Graph.Client
{
    public static class GraphConfig
    {
        public const string GraphApiUri = "http://localhost/graph/";
        public const string AzureAdUri = "http://localhost/login/";
        public const string ClientId = "office-adapter-launcher";
        public const string ClientIdRedirectUri = "http://localhost/signin";
    }
}
