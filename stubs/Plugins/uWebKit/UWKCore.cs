// Stands in for uWebKit's core: the cookies its web views share.
using System.Net;

public static class UWKCore {
	internal static CookieContainer cookies = new CookieContainer();

	public static void ClearCookies() {
		cookies = new CookieContainer();
	}
}
