using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.Network.Http
{
	/// <summary>
	/// Sends one HTTP request to host + "/" + apiName with the URL-encoded parameters as the query.
	/// A reply with any status comes back as it is; only a transport failure or a timeout throws
	/// WebException.
	/// </summary>
	public class WebQuery
	{
		private readonly string _host;
		private readonly int _timeout;

		public WebQuery(string host, int timeout)
		{
			_host = host;
			_timeout = timeout;
		}

		public HttpWebResponse SendRequest(string method, string apiName, Dictionary<string, string> parameters, Dictionary<string, string> headers, object body)
		{
			var query = parameters == null
				? string.Empty
				: string.Join("&", parameters.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));
			var request = (HttpWebRequest) WebRequest.Create(_host + "/" + apiName + "?" + query);
			request.Method = method;
			request.Timeout = _timeout;
			request.ReadWriteTimeout = _timeout;

			if (headers != null)
			{
				foreach (var header in headers)
					request.Headers[header.Key] = header.Value;
			}

			if (method == "POST")
			{
				var data = Encoding.UTF8.GetBytes(body == null ? string.Empty : JsonConvert.SerializeObject(body));
				request.ContentType = "application/json; charset=utf-8";
				request.ContentLength = data.Length;
				using (var stream = request.GetRequestStream())
					stream.Write(data, 0, data.Length);
			}

			try
			{
				return (HttpWebResponse) request.GetResponse();
			}
			catch (WebException ex) when (ex.Response is HttpWebResponse response)
			{
				return response;
			}
		}
	}
}
