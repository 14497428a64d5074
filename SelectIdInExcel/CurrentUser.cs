/*
 * Caches the current user's information in a static field. It is fetched lazily on first read from
 * "api/users/me" through the web API client, and AsyncHelpers.RunSync blocks the caller until the
 * call finishes. The setter replaces the cache, and signOut clears it so the next read calls the
 * service again.
 */
using SelectIdInExcel.Utilities;
using SelectIdInExcel.WebAPI;
using SelectIdInExcel.WebAPI.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;



namespace SelectIdInExcel
{
    public static class CurrentUser
    {
        static private UserInformation _userInformation;
        static public UserInformation UserInformation
        {
            get {

                LogCrap.LogFront.Log.Information("in CurrentUser.UserInformation.get.");

                // A null result leaves the cache empty, so every later read calls the service
                // again.
                if (_userInformation == null)
                {
                    LogCrap.LogFront.Log.Information("first-time init of singleton UserInformation, calling ws.");

                    _userInformation = AsyncHelpers.RunSync<UserInformation>(async () => {
                        return await WebAPIClient.GetWithAuthAsync<UserInformation>("api/users/me", false);
                    });
                }

                return _userInformation;
            }
            set
            {
                _userInformation = value;
            }
        }

        static public void signOut()
        {
            _userInformation = null;
        }
    }
}
