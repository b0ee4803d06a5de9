using System;
using System.IO;

namespace Torritix.TechHub.Common
{
    /// <summary>
    ///     Known folders shared by multiple DTP processes
    /// </summary>
    public static class KnownFolders
    {
        /// <summary>
        /// Static fields initialize in declaration order, so each base path must be declared above
        /// the paths built from it. Example: Logs is CommonApplicationData\Torritix\DTP\Logs.
        /// </summary>
        public static readonly string CommonTorritixData =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix");

        public static readonly string TorritixTechHubPlatform = Path.Combine(CommonTorritixData, "DTP");
        public static readonly string Logs = Path.Combine(TorritixTechHubPlatform, "Logs");
        public static readonly string Clients = Path.Combine(TorritixTechHubPlatform, "Clients");
        public static readonly string Database = Path.Combine(TorritixTechHubPlatform, "DB");
        public static readonly string SecureStore = Path.Combine(Database, "SecureStore");
        public static readonly string Astra = Path.Combine(TorritixTechHubPlatform, "Astra");
    }
}
