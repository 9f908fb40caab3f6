/*
 * Encrypts data for the tenant and decrypts data sent to this device or its user, using a hybrid
 * scheme. EncryptData and Decrypt mirror each other: AES with default settings for the payload,
 * and RSA OAEP-SHA1 for the concatenated AES key and IV. GenerateAndStoreNewKey must have stored
 * the device pair before GetMyPublicKey or DecryptDeviceData can work. The Settings key strings
 * are the state these methods share.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Ralletix.Mobile.App.Droid;
using Ralletix.Mobile.Core;
using Ralletix.Mobile.Shared;
using Xamarin.Forms;

[assembly: Dependency(typeof(DataEncryption_Android))]
namespace Ralletix.Mobile.App.Droid
{
    /// <summary>
    /// Data is encrypted with a fresh AES key, and that key (with its IV) with the receiver's RSA
    /// key, as an EncryptionDto. Keys are RSA XML strings kept in Settings: the device's own pair,
    /// the tenant's public key and the user's private key.
    /// </summary>
    public class DataEncryption_Android : IDataEncrpytion
    {
        public byte[] EncryptData(byte[] data)
        {
            using (var aes = Aes.Create())
            using (var rsa = RSA.Create())
            {
                // Only the tenant's public key is needed to encrypt.
                rsa.FromXmlString(Settings.TenantRsa);

                return new EncryptionDto()
                {
                    EncryptedData = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length),
                    EncryptedAESKey = rsa.Encrypt(aes.Key.Concat(aes.IV).ToArray(), RSAEncryptionPadding.OaepSHA1)
                }.ToBytes();
            }
        }

        public byte[] DecryptDeviceData(byte[] data)
        {
            return Decrypt(data, Settings.DeviceRsa);
        }

        public byte[] DecryptUserData(byte[] data)
        {
            return Decrypt(data, Settings.UserRsa);
        }

        public void GenerateAndStoreNewKey()
        {
            using (var rsa = RSA.Create(2048))
            {
                // true includes the private parameters, so the whole pair is kept in Settings.
                Settings.DeviceRsa = rsa.ToXmlString(true);
            }
        }

        public Object GetMyPublicKey()
        {
            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString(Settings.DeviceRsa);
                // false exports only the modulus and exponent, which is what is sent to the
                // tenant.
                return rsa.ToXmlString(false);
            }
        }

        private static byte[] Decrypt(byte[] data, string privateKey)
        {
            var dto = new EncryptionDto(data);

            using (var aes = Aes.Create())
            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString(privateKey);
                // This fails if the blob was encrypted for a different public key.
                var keyAndIv = rsa.Decrypt(dto.EncryptedAESKey, RSAEncryptionPadding.OaepSHA1);
                // Splits the blob as EncryptData built it: the first 32 bytes are the key, the
                // rest (16) the IV. A sender using another AES key size would break this split.
                aes.Key = keyAndIv.Take(32).ToArray();
                aes.IV = keyAndIv.Skip(32).ToArray();

                // The mode and padding are the Aes defaults, matching EncryptData's encryptor.
                return aes.CreateDecryptor().TransformFinalBlock(dto.EncryptedData, 0, dto.EncryptedData.Length);
            }
        }
    }
}
