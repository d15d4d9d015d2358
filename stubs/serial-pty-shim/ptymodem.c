/* Stand-in for the modem lines of a serial port (device stand-in for Brarovo.CashServer.Devices.Printers).
 * A socat pty plays the serial printer, but a pty has no modem lines: TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC
 * fail with ENOTTY, and Mono's SerialPort.Open() gives up. Loaded with LD_PRELOAD, this wraps ioctl():
 * where a pty refuses those four requests they succeed, and TIOCMGET reports CTS, DSR and CD high, or the
 * bits given in PTY_MODEM_LINES (0 = printer switched off). Every other ioctl passes through unchanged.
 * A pty sends at once, like a Windows port whose Write returns once the bytes are out; so tcflush(TCOFLUSH)
 * after a write (SerialPort.DiscardOutBuffer) has nothing left to discard on a pty and must not drop the
 * bytes still on their way to the other end. On a real port it flushes as usual.
 * Build: gcc -shared -fPIC -o libptymodem.so ptymodem.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdlib.h>
#include <sys/ioctl.h>
#include <termios.h>

static int (*real_ioctl)(int, unsigned long, ...);

int ioctl(int fd, unsigned long request, ...)
{
    const char *lines;
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET) {
            lines = getenv("PTY_MODEM_LINES");
            *(int *)arg = lines ? atoi(lines) : (TIOCM_CTS | TIOCM_DSR | TIOCM_CD);
        }
        return 0;
    }
    return rc;
}

int tcflush(int fd, int queue_selector)
{
    static int (*real_tcflush)(int, int);
    int lines;

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    if (!real_tcflush)
        real_tcflush = (int (*)(int, int))dlsym(RTLD_NEXT, "tcflush");

    if (queue_selector == TCOFLUSH && real_ioctl(fd, TIOCMGET, &lines) == -1 && errno == ENOTTY)
        return 0;
    return real_tcflush(fd, queue_selector);
}
