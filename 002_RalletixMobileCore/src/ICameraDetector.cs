namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Platform contract reporting camera presence and whether camera access is granted.
    /// </summary>
    public interface ICameraDetector
    {
        bool HasAccessToCamera();
        bool HasCamera();
    }
}
