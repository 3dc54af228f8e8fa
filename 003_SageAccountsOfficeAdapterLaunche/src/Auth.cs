/*
 * Signs a user in against the configured Graph and Azure AD endpoints and returns the tenant id
 * and the token cache, turned into a plain string, in a Result.
 */
using System;
using Sage.Core.Common.Security;
using Sage.Core.Common.Client.Security.OAuth;
using Sage.Data.Exchange.Resource;
using Sage.Data.Exchange.Engine;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Core.Microsoft.Graph.Client;

namespace Sage.Accounts.Office.Adapter.Launcher
{
    public class Auth
    {
        public Result GetAuthResult()
        {
            AuthenticationHelper authHelper = new AuthenticationHelper(GraphConfig.GraphApiUri, GraphConfig.AzureAdUri, GraphConfig.ClientId, new Uri(GraphConfig.ClientIdRedirectUri));
            // Runs before the token request so the cache is empty when this sign-in starts.
            authHelper.ClearTokenCache();
            // Wait blocks until the asynchronous token request finishes, so TenantId and the cache
            // are read only afterwards.
            authHelper.GetTokenForUser(true).Wait();
            return new Result()
            {
                TenantId = authHelper.TenantId,
                TokenCache = SecureStringHelper.convertToUnSecureString(authHelper.GetTokenCache())
            };
        }

        public class Result
        {
            public string TenantId { get; set; }
            public string TokenCache { get; set; }
        }
    }
}
