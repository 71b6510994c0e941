using System;
using System.Net;
using talnenia.Common;
using Microsoft.Practices.Prism.Logging;

namespace SMCommon
{
    /// <summary>
    /// Calls of the toaster content service under ApplicationConstants.EntitlementServiceHost.
    /// </summary>
    public static class API
    {
        private const string ToasterEndpoint = "/api/toaster";

        /// <summary>
        /// Posts the encoded request and returns the reply text, or "" when the call fails.
        /// </summary>
        public static string GetToaster(string encodedRequest)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "text/plain";
                    return client.UploadString(ApplicationConstants.EntitlementServiceHost.TrimEnd('/') + ToasterEndpoint, encodedRequest);
                }
            }
            catch (Exception ex)
            {
                Logging.Log("GetToaster failed", ex, Category.Exception, Priority.Medium, false);
                return string.Empty;
            }
        }
    }
}
