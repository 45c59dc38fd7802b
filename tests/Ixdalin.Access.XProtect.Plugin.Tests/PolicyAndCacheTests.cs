/*
 * Tests how the exception policy classifies errors as transient or not and what message it gives
 * users. It also checks the retry policy's limit on attempts and its handling of cancellation, and
 * the access request cache that keeps one request per reader.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Ixdalin.Access.XProtect.Plugin.Common;
using Ixdalin.Access.XProtect.Plugin.Services;
using Xunit;

namespace Ixdalin.Access.XProtect.Plugin.Tests
{
    public class PolicyAndCacheTests
    {
        /// <summary>
        /// Each row holds an exception, whether it is transient, and the expected message. HTTP 401
        /// and 403 are not transient, while 503 is. A failed request shows its inner exception's
        /// message. WebSocket errors, timeouts and other exceptions get a generic text;
        /// ConnectionClosedPrematurely and TimeoutException are transient and the rest are not.
        /// </summary>
        public static IEnumerable<object[]> Exceptions => new[]
        {
            new object[] { new HttpException(401, "Unauthorized"), false, "Unauthorized" },
            new object[] { new HttpException(403, "Forbidden"), false, "Forbidden" },
            new object[] { new HttpException(503, "Unavailable"), true, "Unavailable" },
            new object[] { new HttpRequestException("Request failed", new WebException("No route to AMS")), true, "No route to AMS" },
            new object[] { new WebSocketException(WebSocketError.ConnectionClosedPrematurely), true, "Something went wrong" },
            new object[] { new WebSocketException(WebSocketError.NotAWebSocket), false, "Something went wrong" },
            new object[] { new TimeoutException(), true, "Something went wrong" },
            new object[] { new InvalidOperationException("Bug"), false, "Something went wrong" }
        };

        [Theory]
        [MemberData(nameof(Exceptions))]
        public void ExceptionPolicy_GivesAUserFriendlyMessage_AndTellsTransientErrors(Exception exception, bool isTransient, string message)
        {
            var policy = new ExceptionPolicy();

            Assert.Equal(isTransient, policy.IsTransientException(exception));
            Assert.Equal(message, policy.GetUserFriendlyMessage(exception));
        }

        [Theory]
        [InlineData(503, 3)]
        [InlineData(401, 1)]
        public async Task RetryPolicy_StopsAfterMaxRetries_AndNeverRetriesNonTransientErrors(int httpCode, int expectedCalls)
        {
            // Two retries with no delay: a transient 503 runs the operation three times, once plus
            // two retries, while a 401 stops after the first call.
            var policy = Policy.UseExceptionPolicy(new ExceptionPolicy()).RetryPolicy(2, TimeSpan.Zero);
            var calls = 0;

            await Assert.ThrowsAsync<HttpException>(() => policy.ExecuteAsync(
                () => { calls++; throw new HttpException(httpCode, "AMS error"); },
                null,
                CancellationToken.None));

            Assert.Equal(expectedCalls, calls);
        }

        [Fact]
        public async Task RetryPolicy_ThrowsWithoutRunningTheOperation_WhenAlreadyCancelled()
        {
            var policy = Policy.UseExceptionPolicy(new ExceptionPolicy()).RetryForeverPolicy(TimeSpan.Zero);
            var calls = 0;

            // An already cancelled token must throw before the operation runs even once, which the
            // call count of zero confirms.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => policy.ExecuteAsync(
                () => { calls++; return Task.CompletedTask; },
                null,
                new CancellationToken(true)));

            Assert.Equal(0, calls);
        }

        [Fact]
        public void AccessRequestCache_ReplacesTheOlderRequestAtAReader_AndCannotRemoveTheReplacedOne()
        {
            var cache = new AccessRequestCache();
            var older = new AccessRequest("RDR1", "C1", DateTimeOffset.UtcNow.AddSeconds(30));
            var newer = new AccessRequest("RDR1", "C2", DateTimeOffset.UtcNow.AddSeconds(30));

            cache.AddAccessRequest(older);
            // The second request at the same reader replaces the first, so only the newer one can
            // be removed, after which the reader has none.
            cache.AddAccessRequest(newer);

            Assert.Same(newer, cache.GetLastAccessRequest("RDR1"));
            Assert.False(cache.RemoveAccessRequest(older));
            Assert.True(cache.RemoveAccessRequest(newer));
            Assert.Null(cache.GetLastAccessRequest("RDR1"));
        }
    }
}
