/*
 * Stand-in for Windows' wininet.dll, which these machines lack. Mono resolves
 * BrowserForm's [DllImport("wininet.dll")] to this library as libwininet.so.
 * It holds no internet session of its own: the stand-in web engine keeps no
 * cookies or cache, so ending the browser session is accepted and nothing else.
 */
#include <stdint.h>

#define INTERNET_OPTION_END_BROWSER_SESSION 42

int InternetSetOption(void *hInternet, uint32_t dwOption, void *lpBuffer, uint32_t dwBufferLength)
{
    (void)hInternet;
    (void)lpBuffer;
    (void)dwBufferLength;
    return dwOption == INTERNET_OPTION_END_BROWSER_SESSION;
}
