/*
 * Stand-in for PCHMAppComDT.dll, the step-logging library of the target machine, which can't be
 * had. OutPutView passes one step of the program on as a line "<app name>: <view>" to the
 * debugger output. build.sh compiles it into a 32-bit DLL.
 */
#include <windows.h>
#include <stdint.h>
#include <stdio.h>

__declspec(dllexport) intptr_t __stdcall OutPutView(const wchar_t *lpstrAppName, const wchar_t *lpstrView)
{
    wchar_t line[1024];

    _snwprintf(line, 1023, L"%ls: %ls", lpstrAppName, lpstrView);
    line[1023] = L'\0';
    OutputDebugStringW(line);
    return 0;
}
