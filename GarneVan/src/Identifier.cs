using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace GarneVan
{
    /// <summary>
    /// Identifies this computer by the hardware addresses of its network adapters.
    /// </summary>
    public class Identifier
    {
        /// <summary>
        /// Returns the SHA-1 hash, in hex, of the adapters' hardware addresses. They are sorted
        /// first, so the order in which the system lists the adapters does not matter. Adapters
        /// without an address, such as loopback, are left out; when none is left it throws
        /// DongleException with ERROR_NO_IDENTIFIER.
        /// </summary>
        public string getIdentifier()
        {
            List<string> addresses = new List<string>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                string address = adapter.GetPhysicalAddress().ToString();
                if (address.Trim('0').Length > 0)
                    addresses.Add(address);
            }
            if (addresses.Count == 0)
                throw new DongleException(DongleErrors.ERROR_NO_IDENTIFIER);
            addresses.Sort();
            byte[] hash = new SHA1CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(string.Join(",", addresses)));
            return BitConverter.ToString(hash).Replace("-", "");
        }
    }
}
