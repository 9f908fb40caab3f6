using System;

namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Platform logging contract taking a type, tag and message, optionally with an exception.
    /// </summary>
    public interface IDeviceLogger
    {
        void Log(string type, string tag, string message);
        void LogException(string type, string tag, string message, Exception e);
    }
}
