/*
 * Tests the account-info client in two ways. Get calls it against the shared stub service of the
 * "stub" collection, with caller application "Tests" and purpose "test". FakeHandler answers every
 * request with one fixed reply and keeps the request, so its headers and query can be checked.
 * With wires a service to a handler-backed HttpClient and a database role. The stub tests cover
 * lookups of one's own or another user, credentials taken from environment variables, permissions,
 * invalid users and users that are not found; the fake tests cover the role header, query
 * encoding, non-JSON replies and error ids outside the enum.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PlayerAccountAuthorizationSDK;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel with each other, which matters here
    /// since one test changes process-wide environment variables.
    /// </summary>
    [Collection("stub")]
    public class AccountInfoServiceTests
    {
        const string AliceGuid = "6f1c2a7e-3b4d-4e5f-8a9b-0c1d2e3f4a5b";

        /// <summary>
        /// Taking the collection's fixture lets xUnit hand the shared stub to this class; the body
        /// needs nothing from it.
        /// </summary>
        public AccountInfoServiceTests(ServiceStubFixture stub)
        {
        }

        /// <summary>
        /// inquire names another user to look up with the given credentials; null looks up the
        /// owner of the credentials.
        /// </summary>
        static Task<ApiResponse<GetAccountInfoResult>> Get(string user, string password, string inquire = null) =>
            new AccountInfoService().GetAccountInfo(user, password, "Tests", "test", inquire);

        /// <summary>
        /// Answers every request with one reply and keeps the request.
        /// </summary>
        class FakeHandler : HttpMessageHandler
        {
            readonly HttpStatusCode status;
            readonly string mediaType, body;
            /// <summary>
            /// Set on each send, so after a call it holds the last request made.
            /// </summary>
            public HttpRequestMessage Request;

            public FakeHandler(HttpStatusCode status, string mediaType, string body)
            {
                this.status = status;
                this.mediaType = mediaType;
                this.body = body;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Request = request;
                // The media type is given to the content so a test can send a non-JSON body with a
                // success status.
                return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, mediaType) });
            }
        }

        /// <summary>
        /// Slave is the default role; the base address is never reached, since the handler answers
        /// every request itself.
        /// </summary>
        static AccountInfoService With(FakeHandler handler, DbRole role = DbRole.Slave) =>
            new AccountInfoService(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:9/") }, role);

        [Fact]
        public async Task AccountInfoByCredentialsOfOwnOrOtherUser()
        {
            var own = await Get("alice@example.com", "alice-pass");
            Assert.True(own.Success);
            Assert.Equal("Alice's Diner", own.Data.BusinessName);
            Assert.Equal("America/Los_Angeles", own.Data.TimeZone);
            Assert.True(own.IsUserValid());

            var other = await Get("staff@example.com", "staff-pass", "alice@example.com");
            Assert.Equal(AliceGuid, other.Data.UserGuid);
        }

        [Fact]
        public async Task AccountInfoByGuidTakesCredentialsFromEnvironment()
        {
            // Both variables feed the GUID overload, which takes no credential parameters.
            Environment.SetEnvironmentVariable("Authorization_Username", "staff@example.com");
            Environment.SetEnvironmentVariable("Authorization_Password", "staff-pass");
            var result = await new AccountInfoService().GetAccountInfo(Guid.Parse(AliceGuid), "Tests", "test");
            Assert.Equal("alice@example.com", result.Data.UserName);

            // Clearing only the password is enough to make the call throw, and the message names
            // the missing variable.
            Environment.SetEnvironmentVariable("Authorization_Password", null);
            var ex = await Assert.ThrowsAsync<PlayerAccountAuthorizationSdkException>(
                () => new AccountInfoService().GetAccountInfo(Guid.Parse(AliceGuid), "Tests", "test"));
            Assert.Contains("Authorization_Password", ex.Message);
            // Reset so later tests in the process see no credentials.
            Environment.SetEnvironmentVariable("Authorization_Username", null);
        }

        [Fact]
        public async Task PermissionsAreGrantedDeniedOrAbsent()
        {
            var alice = (await Get("alice@example.com", "alice-pass")).Data;
            Assert.True(alice.HasPermission(Permissions.MusicLibrary));
            Assert.False(alice.HasPermission(Permissions.VideoLibrary));
            // HasPermission is three-valued: true when granted, false when denied, null when the
            // reply has no entry for that permission.
            Assert.Null(alice.HasPermission(Permissions.LiveStreams));
            // The effective permission also tells where the grant came from.
            Assert.Equal("subscription", alice.GetEffectivePermission(Permissions.MusicLibrary).Source);
        }

        [Fact]
        public async Task BannedUserAndWrongPasswordAreNotValid()
        {
            var banned = await Get("banned@example.com", "banned-pass");
            // Success only means the call went through; a banned account still reads as not valid.
            Assert.True(banned.Success);
            Assert.False(banned.IsUserValid());

            var wrong = await Get("alice@example.com", "wrong");
            // A wrong password comes back as an unsuccessful 401 result with a validation error
            // id, not as an exception.
            Assert.False(wrong.Success);
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
            Assert.Equal(ErrorId.ValidationError, wrong.ErrorId);
            Assert.Contains("Wrong user name or password", wrong.ErrorMessage);
            Assert.False(wrong.IsUserValid());
        }

        [Fact]
        public async Task UnknownUserThrows()
        {
            // An unknown user throws instead, whether it is the owner of the credentials or the
            // inquired user.
            var ex = await Assert.ThrowsAsync<PlayerAccountAuthorizationSdkException>(() => Get("nobody@example.com", "x"));
            Assert.Equal("User nobody@example.com not found", ex.Message);
            await Assert.ThrowsAsync<PlayerAccountAuthorizationSdkException>(() => Get("alice@example.com", "alice-pass", "nobody@example.com"));
        }

        [Fact]
        public async Task MasterRoleSendsTheRoleHeader()
        {
            var master = new FakeHandler(HttpStatusCode.OK, "application/json", "{}");
            await With(master, DbRole.Master).GetAccountInfo("u", "p", "Tests", "test");
            // Master sends the role header with the value "Master"; with Slave the header is left
            // off entirely.
            Assert.Equal("Master", master.Request.Headers.GetValues(Constants.DbRoleHttpHeaderName).Single());

            var slave = new FakeHandler(HttpStatusCode.OK, "application/json", "{}");
            await With(slave).GetAccountInfo("u", "p", "Tests", "test");
            Assert.False(slave.Request.Headers.Contains(Constants.DbRoleHttpHeaderName));
        }

        [Fact]
        public async Task QueryValuesStayInTheirParameters()
        {
            var reply = new FakeHandler(HttpStatusCode.OK, "application/json", "{}");
            // Reserved characters in each value are percent-encoded, so '+' becomes %2B, '@' %40,
            // '&' %26, '#' %23 and space %20, and none of them can split or end a parameter;
            // includeFeatureHistory appears as False without being passed.
            await With(reply).GetAccountInfo("u", "p", "Sales & Support", "check #2", "tom+jerry@example.com");
            Assert.Equal("?user=tom%2Bjerry%40example.com&includeFeatureHistory=False&callerApplication=Sales%20%26%20Support&callerPurpose=check%20%232",
                reply.Request.RequestUri.Query);
        }

        [Fact]
        public async Task ReplyThatIsNotJsonThrows()
        {
            var html = new FakeHandler(HttpStatusCode.OK, "text/html", "<html>proxy</html>");
            // A success status with an HTML body is not parsed, and the exception carries the body
            // text.
            var ex = await Assert.ThrowsAsync<PlayerAccountAuthorizationSdkException>(() => With(html).GetAccountInfo("u", "p", "Tests", "test"));
            Assert.Contains("<html>proxy</html>", ex.Message);
        }

        [Fact]
        public async Task UnknownErrorIdIsLeftNullAndUnsupported()
        {
            var reply = new FakeHandler(HttpStatusCode.BadRequest, "application/json", "{\"errorId\":\"Throttled\"}");
            var result = await With(reply).GetAccountInfo("u", "p", "Tests", "test");
            Assert.False(result.Success);
            // An id outside ErrorId is left null while the message keeps the raw text; IsUserValid
            // then throws rather than guess.
            Assert.Null(result.ErrorId);
            Assert.Contains("Throttled", result.ErrorMessage);
            Assert.StartsWith("Unsupported error", Assert.Throws<Exception>(() => result.IsUserValid()).Message);
        }

        [Fact]
        public void ExtensionsGiveWireNamesAndBase64()
        {
            // Members with a wire name give that name, others give their member name;
            // ToBase64String encodes the string, so "user:pass" gives "dXNlcjpwYXNz".
            Assert.Equal("myJAM", Permissions.MyJam.EnumMemberToString());
            Assert.Equal("PRO-USAGMRVIDEO", Permissions.PROUSAGMRVIDEO.EnumMemberToString());
            Assert.Equal("MusicLibrary", Permissions.MusicLibrary.EnumMemberToString());
            Assert.Equal("dXNlcjpwYXNz", "user:pass".ToBase64String());
        }
    }
}
