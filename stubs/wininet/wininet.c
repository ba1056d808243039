/* Stand-in for Wininet.dll's InternetGetConnectedState, built as libWininet.so so that Mono
 * finds it for "Wininet.dll" beside Xceed.Installer.Common.dll. It reads the machine's
 * network interfaces at every call: connected through a LAN when an interface other than
 * loopback is up and running. */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState( unsigned int *flags, unsigned int reserved )
{
  struct ifaddrs *interfaces, *current;
  int connected = 0;

  if( getifaddrs( &interfaces ) == 0 )
  {
    for( current = interfaces; current != NULL; current = current->ifa_next )
    {
      if( !( current->ifa_flags & IFF_LOOPBACK ) && ( current->ifa_flags & IFF_UP ) && ( current->ifa_flags & IFF_RUNNING ) )
        connected = 1;
    }
    freeifaddrs( interfaces );
  }

  if( flags != NULL )
    *flags = connected ? INTERNET_CONNECTION_LAN : 0;

  return connected;
}
