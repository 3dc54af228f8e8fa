// Stands in for the online spreadsheet service's sign-in helper: signs in the account that OFFICE_SIGNIN_ACCOUNT names, with no server.
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace Sage.Core.Common.Client.Security.OAuth
{
    public class AuthenticationHelper
    {
        /// <summary>
        /// The setting that names the account to sign in, as user@tenant; it is read at each sign-in.
        /// </summary>
        public const string AccountVariable = "OFFICE_SIGNIN_ACCOUNT";

        private readonly string _graphApiUri;
        private readonly string _azureAdUri;
        private readonly string _clientId;
        private readonly Uri _redirectUri;
        private string _tokenCache = "";

        public AuthenticationHelper(string graphApiUri, string azureAdUri, string clientId, Uri redirectUri)
        {
            _graphApiUri = graphApiUri;
            _azureAdUri = azureAdUri;
            _clientId = clientId;
            _redirectUri = redirectUri;
        }

        public string TenantId { get; private set; }

        public void ClearTokenCache()
        {
            _tokenCache = "";
            TenantId = null;
        }

        public Task<string> GetTokenForUser(bool forcePrompt)
        {
            string account = Environment.GetEnvironmentVariable(AccountVariable);
            int at = string.IsNullOrEmpty(account) ? -1 : account.LastIndexOf('@');
            if (at <= 0 || at == account.Length - 1)
            {
                return Task.FromException<string>(new InvalidOperationException("No account to sign in: set " + AccountVariable + " to user@tenant."));
            }
            TenantId = account.Substring(at + 1);
            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            _tokenCache = JsonSerializer.Serialize(new
            {
                account,
                tenantId = TenantId,
                clientId = _clientId,
                authority = _azureAdUri + TenantId,
                resource = _graphApiUri,
                redirectUri = _redirectUri.ToString(),
                accessToken = token
            });
            return Task.FromResult(token);
        }

        public SecureString GetTokenCache()
        {
            SecureString cache = new SecureString();
            foreach (char c in _tokenCache)
            {
                cache.AppendChar(c);
            }
            cache.MakeReadOnly();
            return cache;
        }
    }
}
