/*
 * Sends every request to the site through one shared WebClientEx, so cookies and the Referer chain
 * carry from one call to the next. Each request method takes _webClientLock, sets its headers and
 * sends while holding it, because the headers live on the shared client and a WebClient handles
 * one request at a time. Form, JSON and query-string data are encoded here. GetCheckAuthResult
 * first copies in the WinINet cookies, then deserializes a CheckAuthorizeResult.
 */
using System;
using System.IO;
using System.Web.Script.Serialization;
using System.Collections.Specialized;
using ESOTradeDesktop.JsonModels;
using System.Runtime.Serialization.Json;
using System.Linq;
using System.Net;
using System.Web;

namespace ESOTradeDesktop.Web
{
	public static class HTTPService
	{
		#region Private Fields

		private static WebClientEx _webClient = new WebClientEx();
		private static object _webClientLock = new object();

		#endregion

		private static string NameValueCollectionToString(NameValueCollection data)
		{
			// Keys and values are URL-encoded and joined with &; for example, a key q with value
			// "a b" becomes q=a+b.
			return string.Join("&", data.AllKeys.Select(x => string.Format("{0}={1}", HttpUtility.UrlEncode(x), HttpUtility.UrlEncode(data[x]))));
		}

		public static CheckAuthorizeResult GetCheckAuthResult()
		{
			string result;
			lock (_webClientLock)
			{
				// Pulls the site's cookies from the WinINet store, which the IE-based login
				// browser writes to, so this call carries the logged-in session.
				_webClient.SyncIECookies();

				System.UriBuilder uriBuilder = new System.UriBuilder(Constants.SiteUri);
				// Setting Path replaces any path already in SiteUri.
				uriBuilder.Path = "/api/IsUserAuthorizedToPost";

				result = _webClient.DownloadString(uriBuilder.Uri);
			}

			JavaScriptSerializer js = new JavaScriptSerializer();
			return js.Deserialize<CheckAuthorizeResult>(result);
		}

		public static string Post(Uri uri)
		{
			return Post(uri, null);
		}

		public static string Post(Uri uri, NameValueCollection data)
		{
			string result;

			lock (_webClientLock)
			{
				SetCommonHeaders();
				SetHeader(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded; charset=UTF-8");

				// Null data still sends a POST, with an empty body.
				var postData = data == null ? string.Empty : NameValueCollectionToString(data);

				result = _webClient.UploadString(uri, postData);
			}

			return result;
		}

		public static string PostJson(Uri uri, object obj)
		{
			string result;

			lock (_webClientLock)
			{
				SetCommonHeaders();
				SetHeader(HttpRequestHeader.ContentType, "application/json; charset=UTF-8");

				// The serializer uses obj's runtime type, so obj must not be null and must be
				// serializable as a data contract.
				var serializer = new DataContractJsonSerializer(obj.GetType());
				string postData = null;
				using (var stream = new MemoryStream())
				{
					serializer.WriteObject(stream, obj);
					stream.Flush();
					stream.Position = 0;
					using (var reader = new StreamReader(stream))
					{
						postData = reader.ReadToEnd();
					}
				}

				result = _webClient.UploadString(uri, postData);
			}

			return result;
		}

		public static byte[] DownloadData(Uri uri)
		{
			byte[] result;
			lock (_webClientLock)
			{
				// No headers are set here; the request uses whatever headers the shared client
				// already carries.
				result = _webClient.DownloadData(uri);
			}

			return result;
		}

		public static string Get(Uri uri)
		{
			return Get(uri, null);
		}

		public static string Get(Uri uri, NameValueCollection data)
		{
			string result;
			lock (_webClientLock)
			{
				SetCommonHeaders();

				// For example, data with q=a appends ?q=a to uri.AbsoluteUri.
				var query = data == null ? string.Empty : "?" + NameValueCollectionToString(data);

				result = _webClient.DownloadString(uri.AbsoluteUri + query);
			}
			return result;
		}

		/// <summary>
		/// These headers stay on the shared client for every later request, because
		/// SetCommonHeaders does not overwrite them.
		/// </summary>
		public static void SetAjaxHeader()
		{
			lock (_webClientLock)
			{
				SetHeader("X-Requested-With", "XMLHttpRequest");
				SetHeader("X-Prototype-Version", "1.7");
			}
		}

		/// <summary>
		/// Writes to the shared client without taking the lock; the request methods above call it
		/// while they already hold _webClientLock.
		/// </summary>
		public static void SetHeader(string headerName, string value)
		{
			_webClient.Headers[headerName] = value;
		}

		public static void SetHeader(HttpRequestHeader headerName, string value)
		{
			_webClient.Headers[headerName] = value;
		}

		private static void SetCommonHeaders()
		{
			SetHeader(HttpRequestHeader.Accept, "text/html, application/xhtml+xml, */*");
			SetHeader(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
			SetHeader(HttpRequestHeader.AcceptLanguage, "en-us,en");
			SetHeader("ClientVersion", Constants.ClientVersion.ToString());
		}
	}
}
