using System.Collections;
using System.Collections.Generic;
using Dalnolin.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalnolin.Http {
    /// <summary>
    /// Extended http communication utility for Dalnolin that includes token injection and 
    /// unauthenticated user logout protection.
    /// </summary>
    public class DalnolinHttp {
        /// @see Http
        private Http http;

        /// <summary>
        /// Stores the HttpResponse object returned by the HTTP request.
        /// </summary>
        public HttpResponse response;
        /// <summary>
        /// Never null after construction, since the constructor always assigns either the caller's
        /// callback or the default.
        /// </summary>
        private System.Action action;

        /// <summary>
        /// Static and never assigned in this class.
        /// </summary>
        private static System.Action fp;

        /// <summary>
        /// Creates a new DalnolinHttp entitiy.
        /// </summary>
        /// <param name="http"> Pass in an entity of Http.cs to be used internally.</param>
        /// <param name="logoutCallback"> Function to be called when 401 error code is returned by the API.</param>
        public DalnolinHttp(Http http, System.Action logoutCallback = null) {
            this.http = http;
            action = logoutCallback;

            // If no function for the 401 fallback was defined, 
            // set the Login scene as default behavior.
            if (logoutCallback == null) {
                // Default used when no callback is given: a 401 loads the scene named "Login",
                // which must be in the build settings for the load to succeed.
                action = () => {
                    SceneManager.LoadScene("Login");
                };
            }
        }

        /// <summary>
        /// Built fresh for every request so a token stored or cleared since the last call is picked
        /// up; with no stored token the map is empty and the request goes out unauthenticated.
        /// </summary>
        private Dictionary<string, string> GetHeaders() {
            UserStorage us = new UserStorage();
            Dictionary<string, string> headers = new Dictionary<string, string>();

            // Check if token is present in local storage.
            // If it is, inject it as authentication header.
            if (us.RetrieveToken() != string.Empty) {
                // The same instance is shared across calls, so a 401 here also affects requests
                // started later with this object.
                headers.Add("Authorization", "Bearer " + us.RetrieveToken());
            }

            return headers;
        }

        /// <summary>
        /// Performs a DELETE API request.
        /// </summary>
        /// <param name="url"> Full URL of the API.</param>
        /// <seealso cref="Http.Delete"> 
        public IEnumerator Delete(string url) {
            // The wrapped coroutine runs to completion before this line, so http.Response holds
            // this request's result; if it threw HttpException, ParseResponse is never reached.
            yield return http.Delete(url, GetHeaders());
            ParseResponse(http.Response);
        }

        /// <summary>
        /// Performs a GET API request.
        /// </summary>
        /// <param name="url"> Full URL of the API.</param>
        /// <seealso cref="Http.Get"> 
        public IEnumerator Get(string url) {
            yield return http.Get(url, GetHeaders());
            ParseResponse(http.Response);
        }

        /// <summary>
        /// Performs a POST API request.
        /// </summary>
        /// <param name="url"> Full URL of the API.</param>
        /// <param name="data"> JSON string that represents the data provided in the request body.</param>
        /// <seealso cref="Http.Post"> 
        public IEnumerator Post(string url, string data) {
            yield return http.Post(url, data, GetHeaders());
            ParseResponse(http.Response);
        }

        /// <summary>
        /// Performs a PUT API request.
        /// </summary>
        /// <param name="url"> Full URL of the API.</param>
        /// <param name="data"> JSON string that represents the data provided in the request body.</param>
        /// <seealso cref="Http.Put"> 
        public IEnumerator Put(string url, string data) {
            yield return http.Put( url, data, GetHeaders());
            ParseResponse(http.Response);
        }

        /// <summary>
        /// Parses API responses to preform token verification.
        /// </summary>
        /// <param name="response"> HttpResponse returned by the API.</param>
        /// <seealso cref="HttpResponse"> 
        private void ParseResponse(HttpResponse response) {
            // Make response available for external use.
            this.response = http.Response;

            // If 401 error code, perform logout.
            if (http.Response.StatusCode == 401) {
                // Only status 401 triggers logout; 403 and other error codes are passed back in
                // response without side effects.
                new UserStorage().Logout();
                // Runs after Logout so the callback, by default the Login scene load, sees storage
                // with the token already cleared.
                action();
            }
        }
    }
}
