// Test and run aid: hides the network interfaces from Mono, which gives the host's own name
// their addresses in place of the one /etc/hosts maps it to. Loaded with LD_PRELOAD, it lets
// SharedNotes listen on a loopback address (127.0.0.1, or 127.0.0.2 for a second copy).
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <net/if.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*next)(int, unsigned long, void *);
	va_list args;
	void *arg;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (request == SIOCGIFCONF) {
		((struct ifconf *) arg)->ifc_len = 0;
		return 0;
	}
	if (!next)
		next = (int (*)(int, unsigned long, void *)) dlsym(RTLD_NEXT, "ioctl");
	return next(fd, request, arg);
}
