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
			get
			{
				string url = Environment.GetEnvironmentVariable("LoggingServiceUrl");
				if (string.IsNullOrEmpty(url))
					throw new InvalidOperationException("Environment variable LoggingServiceUrl is not set");
				return new LoggerServiceClient(url.EndsWith("/") ? url : url + "/");
			}
		}

		/// <summary>
		/// Talks to the logging service over HTTP with JSON: GET ServerTime, POST PostLog.
		/// </summary>
		private class LoggerServiceClient : ILoggerService
		{
			private readonly string baseUrl;

			public LoggerServiceClient(string baseUrl)
			{
				this.baseUrl = baseUrl;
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
