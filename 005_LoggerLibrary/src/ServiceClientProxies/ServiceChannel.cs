using System;
using System.Collections.Generic;
using System.Net;
using LoggerService;
using Newtonsoft.Json;

namespace ServiceClientProxies
{
	/// <summary>
	/// Clients of the product's web services.
	/// </summary>
	public static class ServiceChannel
	{
		/// <summary>
		/// Client of the logging service at the base URL in the environment variable LoggingServiceUrl.
		/// </summary>
		public static ILoggerService LoggerService
		{
			get { return new LoggerServiceClient(); }
		}

		/// <summary>
		/// Talks to the logging service over HTTP with JSON: GET ServerTime, POST PostLog.
		/// </summary>
		private class LoggerServiceClient : ILoggerService
		{
			/// <summary>
			/// Read at each call, which fails while it is not set.
			/// </summary>
			private static string baseUrl
			{
				get
				{
					string url = Environment.GetEnvironmentVariable("LoggingServiceUrl");
					if (string.IsNullOrEmpty(url))
						throw new InvalidOperationException("Environment variable LoggingServiceUrl is not set");
					return url.EndsWith("/") ? url : url + "/";
				}
			}

			public DateTime ServerTime()
			{
				using (WebClient client = new WebClient())
				{
					return JsonConvert.DeserializeObject<DateTime>(client.DownloadString(baseUrl + "ServerTime"));
				}
			}

			public void PostLog(Guid accountID, Guid? playerID, DateTime time, string type, string application, Dictionary<string, string> values)
			{
				using (WebClient client = new WebClient())
				{
					client.Headers[HttpRequestHeader.ContentType] = "application/json";
					client.UploadString(baseUrl + "PostLog", JsonConvert.SerializeObject(new { accountID, playerID, time, type, application, values }));
				}
			}
		}
	}
}
