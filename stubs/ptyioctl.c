/*
 * Stand-in for the modem control lines (DTR, RTS, CTS, DSR, CD) of a real serial port.
 * A pty refuses the modem ioctls (ENOTTY), and Mono's SerialPort.Open sets DTR and RTS with
 * them, so opening the stand-in charger's pty would fail with "Inappropriate ioctl for device".
 * Loaded with LD_PRELOAD, this keeps the line state per process and lets TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC succeed where the device refuses them; every other call is passed on.
 * Build: gcc -shared -fPIC -o stubs/ptyioctl.so stubs/ptyioctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int m_nLines = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int nFd, unsigned long nRequest, ...)
{
	static int (*pReal)(int, unsigned long, void *);
	va_list oArgs;
	va_start(oArgs, nRequest);
	int *pArg = va_arg(oArgs, int *);
	va_end(oArgs);
	if (!pReal)
		pReal = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	int nRet = pReal(nFd, nRequest, pArg);
	if (nRet == -1 && errno == ENOTTY)
	{
		switch (nRequest)
		{
		case TIOCMGET: *pArg = m_nLines; return 0;
		case TIOCMSET: m_nLines = *pArg; return 0;
		case TIOCMBIS: m_nLines |= *pArg; return 0;
		case TIOCMBIC: m_nLines &= ~*pArg; return 0;
		}
	}
	return nRet;
}
