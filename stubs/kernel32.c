/* Stand-in for Windows' kernel32.dll: only OutputDebugString, which writes to standard error,
   where a debug viewer would show the line. */
#include <stdio.h>

void OutputDebugString(const char *s) {
    fprintf(stderr, "%s\n", s);
}
