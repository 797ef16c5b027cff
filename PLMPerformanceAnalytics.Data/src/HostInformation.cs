/*
 * Works out how this machine identifies itself on the network and decides whether a given name,
 * address or endpoint refers to it. The public Try methods wrap throwing private getters and turn
 * any exception into false. They prefer a DNS-derived fully qualified name, then one built from IP
 * global properties, then the first IPv4 address of the best-ranked active interface. A successful
 * result is kept in a static field and reused for the rest of the process, but a failure is not
 * kept, so it is retried on the next call. The locality checks compare names first, then fall back
 * to a time-limited DNS lookup whose IPv4 results are matched against the cached local address
 * list.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Valsalor.Library.Extensions.Core;

namespace PLMPerformanceAnalytics.Data
{
    public static class HostInformation
    {
        /// <summary>
        /// Set only after a DNS lookup returns a dotted name that differs from the short host name.
        /// </summary>
        private static string? fullQualifiedHostNameByDnsCache;

        private static string? fullQualifiedHostNameByIpPropertiesCache;

        /// <summary>
        /// Includes loopback and interfaces that are down, since no status filter is applied, and
        /// is never refreshed once filled.
        /// </summary>
        private static IPAddress[]? allLocalIpv4AddressesCache;

        private static IPAddress? primaryIpAddressCache;

        public static bool TryGetFullQualifiedHostNameOrPrimaryIpAddress(
            [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out string fullQualifiedHostNameOrPrimaryIpAddress)
        {
            if (TryGetFullQualifiedHostName(out var fullQualifiedHostName))
            {
                fullQualifiedHostNameOrPrimaryIpAddress = fullQualifiedHostName;
                return true;
            }

            if (TryGetPrimaryIpAddress(out var primaryIpAddress))
            {
                fullQualifiedHostNameOrPrimaryIpAddress = primaryIpAddress.ToString();
                return true;
            }

            fullQualifiedHostNameOrPrimaryIpAddress = null;
            return false;
        }

        /// <summary>
        /// DNS is tried before IP global properties. Each getter throws when it cannot produce a
        /// dotted name, which moves the search on to the next source.
        /// </summary>
        public static bool TryGetFullQualifiedHostName(
            [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out string fullQualifiedHostName)
        {
            try
            {
                fullQualifiedHostName = GetFullQualifiedHostNameByDns();
                return true;
            }
            catch (Exception)
            {
            }

            try
            {
                fullQualifiedHostName = GetFullQualifiedHostNameByIpProperties();
                return true;
            }
            catch (Exception)
            {
            }

            fullQualifiedHostName = null;
            return false;
        }

        public static bool TryGetPrimaryIpAddress(
            [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out IPAddress primaryIpAddress)
        {
            try
            {
                primaryIpAddress = GetPrimaryIpAddress();
                return true;
            }
            catch (Exception)
            {
                primaryIpAddress = null;
                return false;
            }
        }

        private static string GetFullQualifiedHostNameByDns()
        {
            if (fullQualifiedHostNameByDnsCache is not null)
            {
                return fullQualifiedHostNameByDnsCache;
            }

            var hostName = Dns.GetHostName();
            var fullQualifiedHostName = GetDnsHostEntry(hostName).HostName;
            // Rejects an answer that is just the short name or has no dot: "pc01" for "pc01"
            // throws, while "pc01.corp.local" is cached. The comparison is ordinal, so a
            // difference only in case counts as a different name.
            if (string.Equals(fullQualifiedHostName, hostName) || !fullQualifiedHostName.Contains('.'))
            {
                throw new Exception("No domain name available.");
            }

            fullQualifiedHostNameByDnsCache = fullQualifiedHostName;
            return fullQualifiedHostName;
        }

        private static bool TryGetDnsHostEntry(
            string hostName,
            [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out IPHostEntry ipHostEntry,
            TimeSpan? timeoutTimeSpan = null)
        {
            try
            {
                ipHostEntry = GetDnsHostEntry(hostName, timeoutTimeSpan);
                return true;
            }
            catch (Exception)
            {
                ipHostEntry = null;
                return false;
            }
        }

        private static IPHostEntry GetDnsHostEntry(string hostName, TimeSpan? timeoutTimeSpan = null)
        {
            timeoutTimeSpan ??= TimeSpan.FromSeconds(5);

            // The lookup runs on a thread-pool task so the caller can stop waiting. On timeout the
            // task is left running and its result is discarded. A lookup that fails surfaces from
            // Wait as an AggregateException.
            var task = Task.Run(() => Dns.GetHostEntry(hostName));
            if (task.Wait(timeoutTimeSpan.Value))
            {
                return task.Result;
            }

            throw new TimeoutException($"DNS query timed out after {timeoutTimeSpan.Value.TotalSeconds} seconds.");
        }

        private static string GetFullQualifiedHostNameByIpProperties()
        {
            if (fullQualifiedHostNameByIpPropertiesCache is not null)
            {
                return fullQualifiedHostNameByIpPropertiesCache;
            }

            var hostInformation = IPGlobalProperties.GetIPGlobalProperties();
            if (string.IsNullOrEmpty(hostInformation.HostName))
            {
                throw new Exception("No HostName available.");
            }

            if (string.IsNullOrEmpty(hostInformation.DomainName))
            {
                throw new Exception("No DomainName available.");
            }

            // Joins the two parts, e.g. "pc01" and "corp.local" give "pc01.corp.local". The cache
            // is only assigned once both checks have passed.
            return fullQualifiedHostNameByIpPropertiesCache =
                hostInformation.HostName + "." + hostInformation.DomainName;
        }

        public static IPAddress[] GetAllLocalIpv4Addresses()
        {
            if (allLocalIpv4AddressesCache is not null)
            {
                return allLocalIpv4AddressesCache;
            }

            allLocalIpv4AddressesCache = NetworkInterface
                .GetAllNetworkInterfaces()
                .SelectMany(x => x.GetIPProperties().UnicastAddresses)
                .Select(x => x.Address)
                .Where(x => x.AddressFamily == AddressFamily.InterNetwork)
                .ToArray()!;

            return allLocalIpv4AddressesCache;
        }

        /// <summary>
        /// An IPv6 literal parses here but is compared only against IPv4 addresses, so it yields
        /// false.
        /// </summary>
        public static bool IsLocalHostNameOrIpAddress(string hostNameOrIpAddress)
        {
            if (IPAddress.TryParse(hostNameOrIpAddress, out var ipAddress))
            {
                return IsLocalIpAddress(ipAddress);
            }

            return IsLocalHostName(hostNameOrIpAddress);
        }

        public static bool IsLocalHostName(string hostName)
        {
            if (string.IsNullOrEmpty(hostName))
            {
                return false;
            }

            // A fully qualified lookup that throws because no domain is available is left out
            // of the list.
            string[] checkHostNames =
            [
                Environment.MachineName,
                .. GetHostNameOrNone(GetFullQualifiedHostNameByIpProperties),
                .. GetHostNameOrNone(GetFullQualifiedHostNameByDns)
            ];

            // A name match avoids any further lookup, though building the list may itself trigger
            // the first DNS query with its five-second limit.
            if (hostName.EqualsAnyOfIgnoringCase(checkHostNames))
            {
                return true;
            }

            // Otherwise the name is resolved with a shorter two-second limit, and a timeout or
            // failure counts as not local.
            if (!TryGetDnsHostEntry(hostName, out var ipHostEntry, TimeSpan.FromSeconds(2)))
            {
                return false;
            }

            var hostIpAddressList = ipHostEntry.AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToList();
            var localIpAddressList = GetAllLocalIpv4Addresses().ToList();
            return hostIpAddressList.Intersect(localIpAddressList).Any();
        }

        /// <summary>
        /// Turns a throwing getter into an array of zero or one element so it can be spread into
        /// the candidate list.
        /// </summary>
        private static string[] GetHostNameOrNone(Func<string> getHostName)
        {
            try
            {
                return [getHostName()];
            }
            catch (Exception)
            {
                return [];
            }
        }

        public static bool IsLocalIpAddress(IPAddress ipAddress)
        {
            var localIpAddressList = GetAllLocalIpv4Addresses().ToList();
            // IPAddress.Equals compares values, so a parsed address matches the instance reported
            // by the interface.
            return localIpAddressList.Any(x => Equals(x, ipAddress));
        }

        public static bool IsLocalEndpoint(EndPoint endpoint)
        {
            // Endpoints that are not IPEndPoint, such as DnsEndPoint, are never treated as local
            // and are not resolved.
            if (endpoint is not IPEndPoint ipEndpoint)
            {
                return false;
            }

            return IsLocalIpAddress(ipEndpoint.Address);
        }

        private static IPAddress GetPrimaryIpAddress()
        {
            if (primaryIpAddressCache is not null)
            {
                return primaryIpAddressCache;
            }

            // Builds a ranking: enum members whose names contain "Ethernet" come first in
            // descending numeric order (GigabitEthernet, 117, before Ethernet, 6). Wireless80211
            // follows, then every other type except Loopback and Tunnel.
            var networkInterfaceTypes = Enum.GetValues<NetworkInterfaceType>();
            var relevantInterfaceTypes = networkInterfaceTypes
                .Where(x => x.ToString().Contains("Ethernet"))
                .OrderByDescending(x => x)
                .ToList();
            
            relevantInterfaceTypes.Add(NetworkInterfaceType.Wireless80211);
            // ToList materialises the remaining types before AddRange grows the list. The Contains
            // filter keeps Wireless80211 and the Ethernet types from appearing twice.
            relevantInterfaceTypes.AddRange(networkInterfaceTypes
                .Where(x => x != NetworkInterfaceType.Loopback)
                .Where(x => x != NetworkInterfaceType.Tunnel)
                .Where(x => !relevantInterfaceTypes.Contains(x))
                .ToList());

            // OrderBy is stable, so interfaces of the same type keep the order in which
            // GetAllNetworkInterfaces returned them.
            var activeNetworkInterfaces = NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up)
                .Where(x => relevantInterfaceTypes.Contains(x.NetworkInterfaceType))
                .OrderBy(x => relevantInterfaceTypes.IndexOf(x.NetworkInterfaceType));

            foreach (var activeNetworkInterface in activeNetworkInterfaces)
            {
                if (activeNetworkInterface.OperationalStatus != OperationalStatus.Up
                    || activeNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback
                    || activeNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }

                // An interface whose properties cannot be read is skipped rather than failing the
                // whole search.
                try
                {
                    // Takes the first IPv4 unicast address, so an interface with only IPv6
                    // addresses is passed over.
                    var primaryIpAddress = activeNetworkInterface
                        .GetIPProperties()
                        .UnicastAddresses
                        .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                        .Select(a => a.Address)
                        .FirstOrDefault();

                    if (primaryIpAddress is not null)
                    {
                        primaryIpAddressCache = primaryIpAddress;
                        return primaryIpAddress;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Reached when no ranked interface is up with an IPv4 address. TryGetPrimaryIpAddress
            // turns this into false, and nothing is cached.
            throw new Exception("Primary IP address not found.");
        }
    }
}
