/* Stand-in for the Windows screen: the size (UNITY_SCREEN, "WxH", default 1920x1080) and DPI (UNITY_DPI, default 96). */
#include <stdio.h>
#include <stdlib.h>

static void screen_size(int* w, int* h)
{
	const char* s = getenv("UNITY_SCREEN");
	*w = 1920;
	*h = 1080;
	if (s && sscanf(s, "%dx%d", w, h) != 2) { *w = 1920; *h = 1080; }
}

static int screen_dpi(void)
{
	const char* s = getenv("UNITY_DPI");
	int d = s ? (int)(atof(s) + 0.5) : 96;
	return d > 0 ? d : 96;
}
