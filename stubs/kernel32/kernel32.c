/*
 * Stand-in for the Windows kernel32 functions that the tree's code calls through
 * [DllImport("kernel32.dll")] when it runs under Mono on Linux. Mono's own config maps
 * kernel32.dll to the running process ("__Internal"), so this library is loaded with
 * LD_PRELOAD (see build-and-test.sh and the README) and its symbols are found there.
 * Only the called functions: the performance counter on the machine's monotonic clock,
 * FlushFileBuffers and WTSGetActiveConsoleSessionId.
 */
#include <stdint.h>
#include <time.h>
#include <unistd.h>

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *count = (int64_t)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

/* Under Mono a file handle is the file descriptor. */
int FlushFileBuffers(intptr_t handle)
{
    return fsync((int)handle) == 0;
}

/* One console session, numbered as Mono numbers every process's session (Process.SessionId). */
unsigned int WTSGetActiveConsoleSessionId(void)
{
    return 0;
}
