/*
 * A WebClient that keeps one CookieContainer across requests and adds each response's cookies to
 * it. Each request sends the previous request's address as its Referer and accepts gzip and
 * deflate. SyncIECookies copies the site's cookies, HttpOnly ones included, from WinINet into the
 * container through InternetGetCookieEx.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace ESOTradeDesktop.Web
{
	public class WebClientEx : WebClient
	{
		private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;

		[DllImportAttribute("wininet.dll", SetLastError = true)]
		private static extern bool InternetGetCookieEx(
			string url,
			string cookieName,
			StringBuilder cookieData,
			ref int size,
			Int32 flags,
			IntPtr pReserved);

		private string _lastPage;

		public CookieContainer CookieContainer { get; private set; }

		public WebClientEx()
		{
			// ServicePointManager is process-wide, so this turns off Expect: 100-continue for
			// every request in the process.
			ServicePointManager.Expect100Continue = false;
			Encoding = Encoding.UTF8;
			CookieContainer = new CookieContainer();
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			HttpWebRequest request = base.GetWebRequest(address) as HttpWebRequest;
			if (request != null)
			{
				request.CookieContainer = CookieContainer;
			}

			if (_lastPage != null)
				request.Referer = _lastPage;
			// Updated on every request, so each request's Referer is the address requested just
			// before it.
			_lastPage = address.ToString();
			request.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
			request.KeepAlive = true;
			
			return request;
		}

		protected override WebResponse GetWebResponse(WebRequest request)
		{
			WebResponse response = base.GetWebResponse(request);
			HttpWebResponse webResponse = response as HttpWebResponse;
			if (webResponse != null)
			{
				CookieCollection cookies = webResponse.Cookies;
				// Adds each response's cookies to the same container, so later requests send them.
				CookieContainer.Add(cookies);
			}
			return response;
		}

		private string GetIECookieString()
		{
			// Starts with a 1024-character buffer. If that is too small, the call fails and sets
			// datasize to the size needed, and a second call retries with a buffer of that size.
			var datasize = 1024;
			StringBuilder cookieData = new StringBuilder(datasize);
			if (!InternetGetCookieEx(Constants.SiteUri.AbsoluteUri, null, cookieData, ref datasize, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
			{
				if (datasize < 0)
					return null;
				cookieData = new StringBuilder(datasize);
				if (!InternetGetCookieEx(
					Constants.SiteUri.AbsoluteUri,
					null, cookieData,
					ref datasize,
					INTERNET_COOKIE_HTTPONLY,
					IntPtr.Zero))
					return null;
			}
			return cookieData.ToString();
		}


		public void SyncIECookies()
		{
			var cookieStr = GetIECookieString();

			if (string.IsNullOrEmpty(cookieStr))
				return;

			// WinINet returns pairs such as "a=1; b=2", while SetCookies splits on commas. The
			// replacement gives "a=1, b=2", and each pair becomes a cookie for SiteUri.
			cookieStr = cookieStr.Replace(";", ",");
			CookieContainer.SetCookies(Constants.SiteUri, cookieStr);
		}
	}
}
