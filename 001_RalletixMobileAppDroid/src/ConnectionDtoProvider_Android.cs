/*
 * Describes this device to the tenant: its stored id, its platform, its maker and model, the
 * device's own public RSA key from the encryption provider, and the current Firebase push token.
 * That token can still be null if Firebase has not issued one.
 */
using System;
using Android.OS;
using Firebase.Iid;
using Ralletix.Mobile.App.Droid;
using Ralletix.Mobile.Core;
using Ralletix.Mobile.Shared;
using Xamarin.Forms;

[assembly: Dependency(typeof(ConnectionDtoProvider_Android))]
namespace Ralletix.Mobile.App.Droid
{
    public class ConnectionDtoProvider_Android : IConnectionDtoProvider
    {
        /// <summary>
        /// A device that has no id yet gets a new one; the caller stores it.
        /// </summary>
        public ConnectionDTO Get()
        {
            // Until an id is stored, each call makes a different new Guid.
            return new ConnectionDTO()
            {
                DeviceId = Settings.DeviceGuid != Guid.Empty ? Settings.DeviceGuid : Guid.NewGuid(),
                Platform = Constants.OSType.Android,
                Description = Build.Manufacturer + " " + Build.Model,
                PublicKey = (string)Core.App.EncryptionProvider.GetMyPublicKey(),
                PNSToken = FirebaseInstanceId.Instance.Token
            };
        }
    }
}
