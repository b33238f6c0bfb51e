/* Stand-in for Windows' kernel32.dll: OutputDebugString writes to standard error. */
#include <stdio.h>

void OutputDebugString(const char *s) { fprintf(stderr, "%s\n", s); }
