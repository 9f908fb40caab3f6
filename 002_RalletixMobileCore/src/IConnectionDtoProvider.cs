using Ralletix.Mobile.Shared;

namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Platform contract that supplies the current connection description as a shared DTO.
    /// </summary>
    public interface IConnectionDtoProvider
    {
        ConnectionDTO Get();
    }
}
