using System;
using System.Net;
using System.Text;

namespace CommonServices
{
    public static class JSONAPI
    {
        /// <summary>
        /// The headers that carry the user's credentials to the media web service: a Basic
        /// Authorization header of "user:password".
        /// </summary>
        public static WebHeaderCollection AddAuthHeaders(string user, string password)
        {
            WebHeaderCollection headers = new WebHeaderCollection();
            headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
            return headers;
        }
    }
}
