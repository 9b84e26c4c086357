/*
 * Builds a Polly retry policy for HttpClient calls that fail with transient errors.
 */
using Polly;
using Polly.Extensions.Http;

namespace MelbeVio.Client.Infrastructure
{
    public static class HttpClientPolicies
    {
        private static readonly Random _jitterer = new();

        /// <summary>
        /// Handles HttpRequestException, 5xx and 408 results. The delay grows exponentially with a
        /// small jitter: with the default 3 retries, the waits are about 2, 4 and 8 seconds, each
        /// plus 0 to 99 ms.
        /// </summary>
        public static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy(
            IServiceProvider serviceProvider, int retryCount = 3)
                => HttpPolicyExtensions.HandleTransientHttpError()
                    .WaitAndRetryAsync(retryCount, retryAttempt
                        => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                        + TimeSpan.FromMilliseconds(_jitterer.Next(0, 100)), 
                    
                        onRetry: (result, span, index, ctx ) =>
                          {
                          }
                        );
        }
}
