namespace ESOTradeDesktop {
    public enum MessageType {
        Normal,
        Warning,
        Error,
        Success
    }

    /// <summary>
    /// Unknown is the default until a region is detected.
    /// </summary>
    public enum ServerRegion {
        NA,
        EU,
        Unknown
    }

    public enum AutoStartMethod {
        None,
        StartWithWindows,
        StartESO
    }
}
