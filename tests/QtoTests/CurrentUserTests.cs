/*
 * CurrentUser.UserInformation against the stand-in user service (stubs/UserService), started
 * in-process on a free loopback port.
 */
using SelectIdInExcel;
using SelectIdInExcel.WebAPI;
using System;
using UserService;
using Xunit;

namespace QtoTests
{
    public class CurrentUserTests
    {
        [Fact]
        public void UserInformation_IsFetchedOnce_UntilSignOut_AndNullForAWrongToken()
        {
            // Port 0 lets the server pick a free port; it accepts only the token tok-123 and
            // counts the requests it receives.
            var server = new UserServer(0, "tok-123", "Ada Lovelace", "ada@example.org");
            server.Start();
            try
            {
                WebAPIClient.BaseAddress = new Uri(server.BaseAddress);
                WebAPIClient.Token = "tok-123";
                // The user is cached in static state, so signOut drops any value left from earlier
                // tests before the requests are counted.
                CurrentUser.signOut();

                var user = CurrentUser.UserInformation;
                Assert.Equal("Ada Lovelace", user.Name);
                Assert.Equal("ada@example.org", user.Email);
                Assert.Equal(1, server.RequestCount);

                // A second read returns the same object without a new request, and after signOut
                // the next read fetches again, raising the count to 2.
                Assert.Same(user, CurrentUser.UserInformation);
                Assert.Equal(1, server.RequestCount);

                CurrentUser.signOut();
                Assert.Equal("Ada Lovelace", CurrentUser.UserInformation.Name);
                Assert.Equal(2, server.RequestCount);

                // GetWithAuthAsync(.., false): a 401 gives null instead of throwing.
                CurrentUser.signOut();
                WebAPIClient.Token = "wrong";
                Assert.Null(CurrentUser.UserInformation);
                Assert.Equal(3, server.RequestCount);
            }
            finally
            {
                // Clears the cached user and the token before the server stops, so later tests
                // start without them.
                CurrentUser.signOut();
                WebAPIClient.Token = null;
                server.Stop();
            }
        }
    }
}
