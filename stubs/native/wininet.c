/*
 * Stand-in for wininet.dll's InternetGetConnectedState: connected (through a LAN) when one of
 * this machine's network interfaces other than loopback is up and running with an IPv4 or IPv6
 * address, as getifaddrs reports them.
 */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <sys/socket.h>

#define INTERNET_CONNECTION_LAN 0x02
#define INTERNET_CONNECTION_OFFLINE 0x20

int InternetGetConnectedState(unsigned int *flags, unsigned int reserved)
{
    struct ifaddrs *list, *a;
    int up = 0;
    (void)reserved;
    if (getifaddrs(&list) == 0)
    {
        for (a = list; a != NULL && !up; a = a->ifa_next)
            up = a->ifa_addr != NULL
                && (a->ifa_addr->sa_family == AF_INET || a->ifa_addr->sa_family == AF_INET6)
                && (a->ifa_flags & (IFF_UP | IFF_RUNNING)) == (IFF_UP | IFF_RUNNING)
                && !(a->ifa_flags & IFF_LOOPBACK);
        freeifaddrs(list);
    }
    *flags = up ? INTERNET_CONNECTION_LAN : INTERNET_CONNECTION_OFFLINE;
    return up;
}
