using System;

namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Contract for encrypting bytes, decrypting device and user data separately, and managing a
    /// generated key pair.
    /// </summary>
    public interface IDataEncrpytion
    {
        byte[] EncryptData(byte[] data);
        byte[] DecryptDeviceData(byte[] data);
        byte[] DecryptUserData(byte[] data);
        void GenerateAndStoreNewKey();
        Object GetMyPublicKey();
    }
}
