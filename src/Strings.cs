/// <summary>
/// Holds shared string constants for media kinds, layout and audio format tags, and download status
/// labels, including a connection-waiting label that is picked each time it is read.
/// </summary>
public class Strings
{
    public const string VIDEO = "VIDEO";
    public const string GALLERY = "GALLERY";
    public const string IMAGE = "IMAGE";

    public const string MONO = "mono";
    public const string LINEAR = "linear";

    public const string DOWNLOADING = "Queued...";
    private const string WAITING_FOR_WIFI = "Waiting for\nWi-Fi...";
    private const string WAITING_FOR_INTERNET = "Waiting for\ninternet...";
    /// <summary>
    /// Evaluated on every read, so the label follows the current Wi-Fi-only setting; when that
    /// setting is true it returns the Wi-Fi text.
    /// </summary>
    public static string WAITING_FOR_CONNECTION { get { return DownloadManager.instance.downloadOverWifiOnly ? WAITING_FOR_WIFI : WAITING_FOR_INTERNET; } }

    public const string TBE = "TBE";
    public const string AMBIX = "AMBIX";
    public const string STEREO = "STEREO";

    public const string OPUS = "OPUS";
    public const string AAC = "AAC";
}
