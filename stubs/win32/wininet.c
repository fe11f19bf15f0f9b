/* Stand-in for wininet.dll: InternetGetConnectedState from the machine's network interfaces. */
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <stddef.h>

/* Connected (INTERNET_CONNECTION_LAN) when an interface other than loopback is up with an address. */
int InternetGetConnectedState(int* flags, int reserved)
{
	struct ifaddrs *list, *i;
	int on = 0;
	if (getifaddrs(&list) == 0) {
		for (i = list; i; i = i->ifa_next)
			if (i->ifa_addr && (i->ifa_addr->sa_family == AF_INET || i->ifa_addr->sa_family == AF_INET6) &&
				(i->ifa_flags & IFF_UP) && (i->ifa_flags & IFF_RUNNING) && !(i->ifa_flags & IFF_LOOPBACK))
				on = 1;
		freeifaddrs(list);
	}
	if (flags) *flags = on ? 0x02 : 0;
	return on;
}
