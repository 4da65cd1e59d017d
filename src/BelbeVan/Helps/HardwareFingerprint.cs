/*
 * Computes a machine identifier by joining the computer name and the operating system's machine ID
 * with a bar, then returning the SHA-256 hash as 64 uppercase hex characters. When that ID is
 * absent or unreadable, the platform part is an empty string, so the hash rests on the name alone.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace BelbeVan.Helps
{
    /// <summary>
    /// Mã máy ổn định: băm SHA-256 của tên máy và mã định danh của hệ điều hành.
    /// </summary>
    public static class HardwareFingerprint
    {
        public static string GetMachineId()
        {
            var source = Environment.MachineName + "|" + ReadPlatformMachineId();
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
        }

        private static string ReadPlatformMachineId()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                    return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null)?.ToString() ?? string.Empty;
                // Trim removes the trailing newline of /etc/machine-id, which would otherwise
                // change the hash.
                return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
