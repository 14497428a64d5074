/*
 * Client of the add-in's web API. Whoever signs the user in sets BaseAddress (the API's root,
 * e.g. http://127.0.0.1:5000/) and Token (the user's bearer token); this class does no sign-in.
 * One static HttpClient is made from BaseAddress and reused; setting BaseAddress makes a new one.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SelectIdInExcel.WebAPI
{
    public static class WebAPIClient
    {
        private static HttpClient _client;

        public static Uri BaseAddress
        {
            get { return _client?.BaseAddress; }
            set { _client = value == null ? null : new HttpClient { BaseAddress = value }; }
        }

        public static string Token { get; set; }

        /// <summary>
        /// GETs requestUri (relative to BaseAddress) with "Authorization: Bearer Token" and reads
        /// the JSON body as T. throwOnError: on a failed status (not 2xx), true throws
        /// HttpRequestException, false logs it and returns default(T). Connection errors throw
        /// either way.
        /// </summary>
        public static async Task<T> GetWithAuthAsync<T>(string requestUri, bool throwOnError)
        {
            var client = _client ?? throw new InvalidOperationException("WebAPIClient.BaseAddress is not set.");

            using (var request = new HttpRequestMessage(HttpMethod.Get, requestUri))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        LogCrap.LogFront.Log.Information("WebAPIClient GET " + requestUri + " failed: " + (int)response.StatusCode + " " + response.ReasonPhrase);
                        if (throwOnError)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        return default(T);
                    }

                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
        }
    }
}
