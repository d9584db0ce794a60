// Stand-in for the Unity engine (UnityEngine.SystemInfo): describes this machine plainly.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Values come from .NET's Environment or are fixed, whereas Unity queries the hardware: system
    /// memory is always 4096 MB and graphics memory is always 0.
    /// </summary>
    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        /// A stable id for this machine: a hash of its name.
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        public static string deviceModel { get { return "Stand-in PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return 4096; } }
        public static string graphicsDeviceName { get { return "None"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static bool supportsVibration { get { return false; } }
    }
}
