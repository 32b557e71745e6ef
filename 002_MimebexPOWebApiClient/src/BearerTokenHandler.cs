using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.PO.Web.Api.Client
{
    /// <summary>
    /// HTTP message handler that injects Bearer tokens into requests, if available.
    /// </summary>
    public sealed class BearerTokenHandler : DelegatingHandler
    {
        /// <summary>
        /// When null, requests pass through without an Authorization header.
        /// </summary>
        private readonly IAccessTokenProvider? _tokenProvider;

        /// <summary>Initializes with a default HttpClientHandler as the inner handler.</summary>
        public BearerTokenHandler(IAccessTokenProvider? tokenProvider = null)
        {
            _tokenProvider = tokenProvider;
            // This default inner handler is created here and disposed along with this
            // DelegatingHandler.
            InnerHandler = new HttpClientHandler();
        }

        /// <summary>Initializes with a custom inner handler (useful for DI scenarios).</summary>
        public BearerTokenHandler(IAccessTokenProvider? tokenProvider, HttpMessageHandler innerHandler)
        {
            _tokenProvider = tokenProvider;
            // DI setups pass the rest of the handler pipeline here instead of a fresh
            // HttpClientHandler.
            InnerHandler = innerHandler;
        }

        /// <summary>
        /// Overridden to inject the Bearer token before sending each request.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // Inject Bearer token if provider available and request not already authenticated
            if (_tokenProvider != null && request.Headers.Authorization == null)
            {
                // The token is requested on every send that lacks an Authorization header; nothing
                // is cached here. A null or empty token sends the request unauthenticated.
                var token = await _tokenProvider.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
            }

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            return response;
        }
    }
}
