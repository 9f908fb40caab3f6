namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Platform contract that starts a download of the given URL on the device.
    /// </summary>
    public interface ICustomDownloadManager
    {
        void DownloadFromUrl(string url);
    }
}
