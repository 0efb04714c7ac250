/*
 * Hashes the machine name, processor count, OS version string and the non-empty, non-zero MAC
 * addresses with SHA-1, and returns the hash as dash-separated hex pairs. Sorting the MACs keeps
 * the result independent of the order in which interfaces are listed.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace UniqID
{
    public static class ThumbPrint
    {
        public static String Value()
        {
            String macs = String.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString()).Where(m => m != "" && m != "000000000000").OrderBy(m => m));
            String id = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.VersionString + "|" + macs;
            using (SHA1 sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(id)));
        }
    }
}
