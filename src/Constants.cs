/*
 * Central read-only values: the site address chosen by configuration or by server region, file and
 * directory paths, limits and the client version, along with enums used across the app.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace ESOTradeDesktop
{
    public static class Constants
    {
        private static readonly Uri EUSiteUri = new Uri("https://eu.market-portal.example");
        private static readonly Uri NASiteUri = new Uri("https://us.market-portal.example");

        public static Uri SiteUri
        {
            get
            {
                // The SiteUri setting, when set, points the client at another site (a local stand-in).
                // Else SiteUri is null when the region is neither EU nor NA, so callers must check
                // for null.
                string configured = ConfigurationManager.AppSettings["SiteUri"];
                // If the value is not a valid absolute URI, the Uri constructor throws here on
                // every read.
                if (!string.IsNullOrEmpty(configured))
                    return new Uri(configured);
                switch (ServerRegion)
                {
                    case ServerRegion.EU:
                        return EUSiteUri;
                    case ServerRegion.NA:
                        return NASiteUri;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Resolved once against the process's current directory at the moment the class is first
        /// used, so a different working directory gives a different folder.
        /// </summary>
        public static readonly String SavedVariableDirectory = Path.GetFullPath("../../../SavedVariables");
        public static readonly String ApplicationName = Resources.StringResource.ApplicationName;
        public static readonly String UpdaterDir = "Updater";
        public static readonly String UpdaterPath = Path.Combine(UpdaterDir, @"AutoUpdate.exe");
        public static readonly String AddonDirectory = Path.GetFullPath("../");
        public const String ItemLookUpTablePattern = @"ItemLookUpTable_*.lua";
        public const String SavedVariableFileName = "TamrielTradeCentre.lua";
        /// <summary>
        /// MainWindowViewModel trims its message log to this size.
        /// </summary>
        public const int MessageListMaxCount = 100;
        public const int PostBatchSize = 100;
        public const int MinSupportedSavedVarVersion = 7;
        public static readonly ServerRegion ServerRegion = Util.GetServerRegion();
        /// <summary>
        /// Static initializers run in textual order, so this line must stay below AddonDirectory,
        /// just as UpdaterPath must stay below UpdaterDir.
        /// </summary>
        public static readonly String PriceTablePath = Path.Combine(AddonDirectory, "PriceTable.lua");
        public static readonly Version ClientVersion = Assembly.GetExecutingAssembly().GetName().Version;
    }

    public enum MessageType {
        Normal,
        Warning,
        Error,
        Success,
        Info
    }

    public enum ServerRegion {
        NA,
        EU,
        Unknown
    }

    /// <summary>
    /// Stored in settings as its int value (None 0, StartWithWindows 1, StartESO 2), so reordering
    /// the members changes what saved settings mean.
    /// </summary>
    public enum AutoStartMethod {
        None,
        StartWithWindows,
        StartESO
    }
}
