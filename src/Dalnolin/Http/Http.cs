using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalnolin.Http {
    /// <summary>
    /// Initial response for the API.
    /// </summary>
    public class HttpResponse {
        /// <summary>
        /// Number representing the status code of the response.
        /// </summary>
        public long StatusCode;

        /// <summary>
        /// The body of the response.  May not contain any data.
        /// </summary>
        public string Body;

        /// <summary>
        /// Creates a new response.
        /// </summary>
        /// <param name="StatusCode"></param> Numeric HTTP status code of the response.
        /// <param name="Body"></param> The body of the response.
        public HttpResponse(long StatusCode, string Body) {
            this.StatusCode = StatusCode;
            this.Body = Body;
        }

        /// <summary>
        /// Prints the response
        /// </summary>
        public override string ToString() {
            return string.Format("[HttpResponse: StatusCode={0}, Body={1}]", StatusCode, Body);
        }
    }

    /// <summary>
    /// Generic exception when trying to interact with the API
    /// </summary>
    public class HttpException : System.Exception {
        public HttpException() : base() { }
    }

    /// <summary>
    /// Provides an interface to interact with HTTP API
    /// </summary>
    public class Http {
        /// <summary>
        /// The response yielded by the API.  Available after an API interaction is performed.
        /// </summary>
        public HttpResponse Response;

        /// <summary>
        /// Creates a new interface to interact with the HTTP API.
        /// </summary>
        public Http() {

        }

        /// <summary>
        /// A null map adds nothing; a repeated key replaces the header value set earlier on the
        /// same request.
        /// </summary>
        private void SetHeaders(Dictionary<string, string> headers,
                                    UnityWebRequest webRequest) {
            if (headers != null) {
                foreach (var i in headers) {
                    webRequest.SetRequestHeader(i.Key, i.Value);
                }
            }
        }

        /// <summary>
        /// Performs a DELETE API request.
        /// </summary>
        /// <param name="url"> Full URL of the API.</param> 
        /// <param name="headers"> String map to pass key-value pairs that represent request headers</param> 
        public IEnumerator Delete(string url, Dictionary<string, string> headers = null) {
            using UnityWebRequest webRequest = UnityWebRequest.Delete(url);
            SetHeaders(headers, webRequest);
            yield return webRequest.SendWebRequest();
            // Only transport failures throw; HTTP error statuses such as 404 or 500 still produce
            // a Response carrying that code.
            if (!webRequest.isNetworkError) {
                // The body is always empty for DELETE because UnityWebRequest.Delete attaches no
                // download handler to read text from.
                Response = new HttpResponse(webRequest.responseCode, string.Empty);
            } else {
                // Throwing inside the coroutine stops it, so Response keeps the previous request's
                // value and any caller waiting on it also stops.
                throw new HttpException();
            }
        }

        /// <summary>
        /// Performs a GET API request.
        /// </summary>
        /// <param name="url"> Full URL of the API.</param> 
        /// <param name="headers"> String map to pass key-value pairs that represent request headers</param> 
        public IEnumerator Get(string url, Dictionary<string, string> headers = null) {
            using UnityWebRequest webRequest = UnityWebRequest.Get(url);
            SetHeaders(headers, webRequest);
            yield return webRequest.SendWebRequest();
            if (!webRequest.isNetworkError) {
                // Read after the yield so the buffer holds the full body, which may be empty.
                Response = new HttpResponse(webRequest.responseCode, webRequest.downloadHandler.text);
            }
            else {
                throw new HttpException();
            }
        }

        /// <summary>
        /// Converts a String Map into a JSON representation
        /// </summary>
        /// <param name="dictionary"> String map.</param> 
        /// <returns> String with the JSON value of the String map.</returns>
        public static string DictionaryToJson(Dictionary<string, string> dictionary) {
            // Example: a map of a to 1 gives {"a":"1"}; all values come out as JSON strings, never
            // numbers or booleans.
            return JsonConvert.SerializeObject(dictionary);
        }

        /// <summary>
        /// Performs a POST API request.
        /// </summary>
        /// <param name="url"> Full URL of the API.</param>
        /// <param name="bodyJsonString"> JSON string that represents the data provided in the request body.</param>
        /// <param name="headers"> String map to pass key-value pairs that represent request headers</param> 
        public IEnumerator Post(string url, string bodyJsonString, Dictionary<string, string> headers = null) {
            using var webRequest = new UnityWebRequest(url, "POST");
            // A null body makes GetBytes throw before anything is sent, so pass "" for an empty
            // body.
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(bodyJsonString);
            webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            // Set before SetHeaders, so a "Content-Type" entry in headers overrides this JSON
            // default.
            webRequest.SetRequestHeader("Content-Type", "application/json");
            SetHeaders(headers, webRequest);
            // Sends the body with a Content-Length instead of chunked encoding; this property is
            // obsolete in newer Unity versions.
            webRequest.chunkedTransfer = false;
            
            yield return webRequest.SendWebRequest();

            if (!webRequest.isNetworkError) {
                Response = new HttpResponse(webRequest.responseCode, webRequest.downloadHandler.text);
            } else {
                throw new HttpException();
            }
        }

        /// <summary>
        /// Performs a PUT API request.
        /// </summary>
        /// <param name="url"> Full URL of the API.</param>
        /// <param name="bodyJsonString"> JSON string that represents the data provided in the request body.</param>
        /// <param name="headers"> String map to pass key-value pairs that represent request headers</param> 
        public IEnumerator Put(string url, string bodyJsonString, Dictionary<string, string> headers = null) {
            // Built by hand, like Post, so the body is sent as raw UTF-8 JSON with the same
            // Content-Type and no chunking.
            using var webRequest = new UnityWebRequest(url, "PUT");
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(bodyJsonString);
            webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");
            SetHeaders(headers, webRequest);
            webRequest.chunkedTransfer = false;
            
            yield return webRequest.SendWebRequest();

            if (!webRequest.isNetworkError) {
                Response = new HttpResponse(webRequest.responseCode, webRequest.downloadHandler.text);
            } else {
                throw new HttpException();
            }
        }
    }
 }
