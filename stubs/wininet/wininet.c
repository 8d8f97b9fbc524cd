/* Stand-in for wininet.dll's InternetGetCookieEx, the embedded browser's cookie store on Windows.
 * Built as libwininet.so beside ESOTradeDesktop.exe, where Mono loads it for
 * DllImport("wininet.dll"). The cookies are those in the environment variable WININET_COOKIES
 * (what the sign-in left); without them it answers false. A buffer too small for them gives
 * false, with the size needed in *size. */
#include <stdlib.h>
#include <string.h>

int InternetGetCookieEx(const char *url, const char *name, char *data, int *size, int flags, void *reserved)
{
	const char *cookies = getenv("WININET_COOKIES");
	int needed;

	if (cookies == NULL || *cookies == '\0')
		return 0;
	needed = (int)strlen(cookies) + 1;
	if (data == NULL || *size < needed) {
		*size = needed;
		return 0;
	}
	memcpy(data, cookies, needed);
	*size = needed;
	return 1;
}
