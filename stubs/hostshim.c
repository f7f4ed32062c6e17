/*
 * Stand-in for two pieces of the Windows host, loaded into Mono with LD_PRELOAD (Linux only).
 *
 * - SetThreadExecutionState: kernel32's sleep-blocking call. Mono looks the DllImport up in its
 *   own process, where this symbol answers it: the flags are kept and the previous ones returned.
 * - ioctl: Mono's SerialPort.Open sets DTR and RTS through TIOCMGET/TIOCMSET (TIOCMBIS/TIOCMBIC);
 *   a pseudo-terminal has no modem lines and refuses them. For those four requests only, a
 *   refusal is reported as success (TIOCMGET: no lines set). Every other call is left alone.
 *
 * Build: gcc -shared -fPIC -o hostshim.so hostshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdint.h>
#include <sys/ioctl.h>

/* A thread that asked for nothing reports ES_CONTINUOUS on Windows. */
static uint32_t myExecutionState = 0x80000000u;

uint32_t SetThreadExecutionState(uint32_t esFlags)
{
    uint32_t prev = myExecutionState;
    myExecutionState = esFlags;
    return prev;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    int rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (request == TIOCMGET || request == TIOCMSET ||
                     request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
        {
            *(int *)arg = 0;
        }
        return 0;
    }
    return rc;
}
