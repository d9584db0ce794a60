/*
 * Holds where a configuration comes from and how to read it, built through one static factory per
 * location kind.
 */
using System;

namespace WebConfig
{
    public class Options
    {
        public enum LocationEnum
        {
            Web,
            File,
            Asset
        }

        /// <summary>
        /// An instance made here keeps its defaults, because the setters are private: Location Web,
        /// a null Address, a zero timeout and IsCrypted false.
        /// </summary>
        public Options()
        {
        }

        public LocationEnum Location { get; private set; }
        public string Address { get; private set; }
        public TimeSpan DownloadTimeout { get; private set; }
        public bool IsCrypted { get; private set; }

        public static Options FromWebUrl(string url, TimeSpan downLoadTimeout, bool isCrypted)
        {
            var options = new Options();
            options.Location = LocationEnum.Web;
            options.Address = url;
            options.DownloadTimeout = downLoadTimeout;
            options.IsCrypted = isCrypted;
            return options;
        }

        /// <summary>
        /// File options leave DownloadTimeout at zero because only the web factory sets it.
        /// </summary>
        public static Options FromFilePath(string filePath, bool isCrypted)
        {
            var options = new Options();
            options.Location = LocationEnum.File;
            options.Address = filePath;
            options.IsCrypted = isCrypted;
            return options;
        }

        public static Options FromAssetPath(string assetPath)
        {
            var options = new Options();
            options.Location = LocationEnum.Asset;
            options.Address = assetPath;
            // Asset sources are never encrypted, so the flag is fixed here rather than taken as a
            // parameter.
            options.IsCrypted = false;
            return options;
        }
    }
}
