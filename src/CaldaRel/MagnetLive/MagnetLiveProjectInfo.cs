/*
 * Holds the per-project MagnetLive settings: a QR code string and a topic-sync flag.
 */
namespace CaldaRel.MagnetLive
{
    public class MagnetLiveProjectInfo
    {
        public string QrCode { get; set; }

        public bool EnabledTopicsSync { get; set; }

        public MagnetLiveProjectInfo()
        {
            QrCode = string.Empty;
            EnabledTopicsSync = false;
        }
    }
}
