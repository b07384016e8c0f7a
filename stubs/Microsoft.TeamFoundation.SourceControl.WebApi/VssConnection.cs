// Stand-in for Microsoft.VisualStudio.Services.WebApi.VssConnection, VssHttpClientBase and
// Microsoft.VisualStudio.Services.Common.VssCredentials, VssBasicCredential and
// VssUnauthorizedException (Azure DevOps client packages). A connection opens nothing; its clients
// answer from DevOpsServerStore.
namespace Microsoft.VisualStudio.Services.Common
{
    public class VssCredentials
    {
    }

    public class VssBasicCredential(string userName, string password) : VssCredentials
    {
        internal string UserName { get; } = userName;

        internal string Password { get; } = password;
    }

    public class VssUnauthorizedException(string message) : Exception(message)
    {
    }
}

namespace Microsoft.VisualStudio.Services.WebApi
{
    using Microsoft.VisualStudio.Services.Common;

    public class VssConnection(Uri baseUrl, VssCredentials credentials) : IDisposable
    {
        public Uri Uri { get; } = baseUrl;

        public VssCredentials Credentials { get; } = credentials;

        /// <summary>
        /// A new client is built on each call here, whereas the real connection keeps one client
        /// per type and hands that same client out again.
        /// </summary>
        public T GetClient<T>() where T : VssHttpClientBase =>
            (T)Activator.CreateInstance(typeof(T), Uri, Credentials)!;

        public void Dispose()
        {
        }
    }

    public abstract class VssHttpClientBase(Uri baseUrl, VssCredentials credentials) : IDisposable
    {
        public Uri BaseAddress { get; } = baseUrl;

        protected VssCredentials Credentials { get; } = credentials;

        public void Dispose()
        {
        }
    }
}
