/*
 * Keeps the app's pairing, tenant, user and session values on the device: most go through the
 * cross-platform settings store, and the two cookie values go through secure storage. Each
 * property reads its own key and falls back to an empty string, Guid.Empty, false, zero or
 * DateTime.MinValue when nothing is stored, so a cleared value and a never-written one read the
 * same. MigrateOldSettings moves values from the older Xamarin.Forms application properties into
 * these properties and then stamps the settings version. Revoke blanks the paired state, clears
 * the session through RemoveSession and turns HasAccess off.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;
using System;
using Plugin.SecureStorage;

namespace Ralletix.Mobile.Core
{
    public static class Settings
    {
        /// <summary>
        /// Version that MigrateOldSettings stamps once migration has run; a stored SettingsVersion
        /// equal to this value makes the migration a no-op.
        /// </summary>
        const int CurrentSettingsVersion = 2;
        /// <summary>
        /// Each key string is the name a value is stored under. Changing one makes existing
        /// installs read the default instead of the saved value, and for keys MigrateOldSettings
        /// also uses, the old application property with that name stops matching.
        /// </summary>
        const string SettingsVersionKey = "SettingsVersion";
        const string RevokedViaNotificationKey = "RecokedViaNotification";
        const string HasAccessKey = "HasAccess";
        const string TenantNameKey = "TenantName";
        const string LoginLogoUrlKey = "LoginLogoUrl";
        const string PairingInProgressKey = "PairingInProgress";
        const string AccessWasRevokedKey = "AccessWasRevoked";
        const string LastTimeValidatedKey = "LastTimeValidatedKey";
        const string RevokedFromNotificationNotForegroundKey = "RevokedFromNotificationNotForegroundKey";
        const string DeviceGuidKey = "DeviceGuid";
        const string AccessGuidKey = "AccessGuid";
        const string UserGuidKey = "UserGuid";
        const string PNSTokenKey = "PNSToken";
        const string UserNameKey = "UserName";
        const string DeviceRsaKey = "MyKey";
        const string UserRsaKey = "MyUserKey";
        const string TenantRsaKey = "TheirKey";
        /// <summary>
        /// These two keys are used with CrossSecureStorage rather than the settings store; see
        /// AuthCookie and FCookie.
        /// </summary>
        const string SecureAuthCookieKey = "SecureAuthCookieKey";
        const string SecureFCookieKey = "SecureFCookieKey";
        const string BaseUrlKey = "BaseUrl";

        /// <summary>
        /// Resolved on every access rather than cached; every property except the two cookies reads
        /// and writes through it.
        /// </summary>
        static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        /// <summary>
        /// Returns the app to the unpaired state by writing back the same empty, Guid.Empty and
        /// DateTime.MinValue values the getters return by default, so later reads look as if
        /// nothing had been stored. DeviceGuid, TenantRsa, PairingInProgress and
        /// RevokedViaNotification are not touched. With setRevokeFlag true it records
        /// AccessWasRevoked; with false it leaves whatever value that flag already had, and it
        /// never resets it.
        /// </summary>
        public static void Revoke(bool setRevokeFlag)
        {
            AccessGuid = Guid.Empty;
            BaseUrl = string.Empty;
            PNSToken = string.Empty;
            UserRsa = string.Empty;
            DeviceRsa = string.Empty;
            LoginLogoUrl = string.Empty;
            TenantName = string.Empty;
            UserName = string.Empty;
            UserGuid = Guid.Empty;
            LastTimeValidated = DateTime.MinValue;
            RevokedFromNotificationNotForeground = false;
            // RemoveSession swallows secure-storage exceptions, so HasAccess is still set to false
            // below even when clearing the cookies fails.
            RemoveSession();
            HasAccess = false;

            if (setRevokeFlag)
            {
                AccessWasRevoked = true;
            }
        }

        /// <summary>
        /// Clears both cookies in secure storage. Both writes share one try block, so if the
        /// AuthCookie write throws, FCookie is left unchanged and the exception is discarded.
        /// </summary>
        public static void RemoveSession()
        {
            try
            {
                AuthCookie = string.Empty;
                FCookie = string.Empty;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the upgrade once per version change. Example: a fresh or pre-versioning install
        /// reads SettingsVersion as 0, so it copies and removes the old
        /// Application.Current.Properties entries and then stores 2. A stored 1 skips the copy and
        /// is only stamped 2, and a stored 2 does nothing. Application.Current must be set when the
        /// copy runs.
        /// </summary>
        public static void MigrateOldSettings()
        {
            if (SettingsVersion != CurrentSettingsVersion)
            {
                // Zero or less means SettingsVersion was never written, so values may still sit in
                // the older application properties.
                if (SettingsVersion <= 0)
                {
                    //<v1.0 settings
                    var haveAccessString = HasAccessKey;

                    // Each block follows one pattern: an entry that is present and has non-empty
                    // text is converted and written to the new property, and the entry is removed
                    // whether or not it was copied. Boolean.Parse and new Guid throw on malformed
                    // text. The exception then leaves later entries in place and SettingsVersion
                    // unstamped, so the next call repeats the migration over the entries still
                    // present.
                    if (Application.Current.Properties.ContainsKey(haveAccessString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[haveAccessString].ToString()))
                        {
                            HasAccess = Boolean.Parse(Application.Current.Properties[haveAccessString].ToString());
                        }

                        Application.Current.Properties.Remove(haveAccessString);
                    }

                    var deviceGuidString = DeviceGuidKey;

                    if (Application.Current.Properties.ContainsKey(deviceGuidString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[deviceGuidString].ToString()))
                        {
                            DeviceGuid = new Guid(Application.Current.Properties[deviceGuidString].ToString());
                        }

                        Application.Current.Properties.Remove(deviceGuidString);
                    }

                    var baseUrlString = BaseUrlKey;

                    if (Application.Current.Properties.ContainsKey(baseUrlString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[baseUrlString].ToString()))
                        {
                            BaseUrl = Application.Current.Properties[baseUrlString].ToString();
                        }

                        Application.Current.Properties.Remove(baseUrlString);
                    }

                    var accessGuidString = AccessGuidKey;

                    if (Application.Current.Properties.ContainsKey(accessGuidString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[accessGuidString].ToString()))
                        {
                            AccessGuid = new Guid(Application.Current.Properties[accessGuidString].ToString());
                        }

                        Application.Current.Properties.Remove(accessGuidString);
                    }

                    // UserGuid is filled from the old "UserKey" entry, not from an entry named
                    // UserGuidKey.
                    var userGuidString = "UserKey";

                    if (Application.Current.Properties.ContainsKey(userGuidString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[userGuidString].ToString()))
                        {
                            UserGuid = new Guid(Application.Current.Properties[userGuidString].ToString());
                        }

                        Application.Current.Properties.Remove(userGuidString);
                    }

                    var pnsTokenString = PNSTokenKey;

                    if (Application.Current.Properties.ContainsKey(pnsTokenString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[pnsTokenString].ToString()))
                        {
                            PNSToken = Application.Current.Properties[pnsTokenString].ToString();
                        }

                        Application.Current.Properties.Remove(pnsTokenString);
                    }

                    var userNameString = UserNameKey;

                    if (Application.Current.Properties.ContainsKey(userNameString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[userNameString].ToString()))
                        {
                            UserName = Application.Current.Properties[userNameString].ToString();
                        }

                        Application.Current.Properties.Remove(userNameString);
                    }

                    var tenantNameString = TenantNameKey;

                    if (Application.Current.Properties.ContainsKey(tenantNameString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[tenantNameString].ToString()))
                        {
                            TenantName = Application.Current.Properties[tenantNameString].ToString();
                        }

                        Application.Current.Properties.Remove(tenantNameString);
                    }

                    var loginLogoUrlKey = LoginLogoUrlKey;

                    if (Application.Current.Properties.ContainsKey(loginLogoUrlKey))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[loginLogoUrlKey].ToString()))
                        {
                            LoginLogoUrl = Application.Current.Properties[loginLogoUrlKey].ToString();
                        }

                        Application.Current.Properties.Remove(loginLogoUrlKey);
                    }

                    // Pairing progress is not carried over; the old entry is only discarded.
                    var pairingInProgress = PairingInProgressKey;

                    if (Application.Current.Properties.ContainsKey(pairingInProgress))
                    {
                        Application.Current.Properties.Remove(pairingInProgress);
                    }

                    // This old entry has no matching property here and is only removed.
                    var bypassLogin = "BypassLoginScreen";
                    if (Application.Current.Properties.ContainsKey(bypassLogin))
                    {
                        Application.Current.Properties.Remove(bypassLogin);
                    }

                    var accessRevokedString = AccessWasRevokedKey;

                    if (Application.Current.Properties.ContainsKey(accessRevokedString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[accessRevokedString].ToString()))
                        {
                            AccessWasRevoked = Boolean.Parse(Application.Current.Properties[accessRevokedString].ToString());
                        }

                        Application.Current.Properties.Remove(accessRevokedString);
                    }

                    var deviceRsaString = DeviceRsaKey;

                    if (Application.Current.Properties.ContainsKey(deviceRsaString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[deviceRsaString].ToString()))
                        {
                            DeviceRsa = Application.Current.Properties[deviceRsaString].ToString();
                        }

                        Application.Current.Properties.Remove(deviceRsaString);
                    }

                    var userRsaString = UserRsaKey;

                    if (Application.Current.Properties.ContainsKey(userRsaString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[userRsaString].ToString()))
                        {
                            UserRsa = Application.Current.Properties[userRsaString].ToString();
                        }

                        Application.Current.Properties.Remove(userRsaString);
                    }

                    var tenantRsaString = TenantRsaKey;

                    if (Application.Current.Properties.ContainsKey(tenantRsaString))
                    {
                        if (!String.IsNullOrEmpty(Application.Current.Properties[tenantRsaString].ToString()))
                        {
                            TenantRsa = Application.Current.Properties[tenantRsaString].ToString();
                        }

                        Application.Current.Properties.Remove(tenantRsaString);
                    }

                    // Persists the removals. The returned task is not awaited, so the version is
                    // stamped before the save completes.
                    Application.Current.SavePropertiesAsync();
                }

                // Reached for any version other than 2, including values above it, so a higher
                // stored version is rewritten to 2.
                SettingsVersion = CurrentSettingsVersion;
            }
        }

        /// <summary>
        /// Stored schema version; 0 when never written, which MigrateOldSettings treats as needing
        /// migration.
        /// </summary>
        public static int SettingsVersion
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(SettingsVersionKey, 0);
            }

            set
            {
                AppSettings.AddOrUpdateValue(SettingsVersionKey, value);
            }
        }

        /// <summary>
        /// False when unset; Revoke does not reset it.
        /// </summary>
        public static bool RevokedViaNotification
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(RevokedViaNotificationKey, false);
            }

            set
            {
                AppSettings.AddOrUpdateValue(RevokedViaNotificationKey, value);
            }
        }

        /// <summary>
        /// False when unset. Revoke sets it to false after clearing the session, and migration
        /// copies it from the old entry through Boolean.Parse.
        /// </summary>
        public static bool HasAccess
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(HasAccessKey, false);
            }

            set
            {
                AppSettings.AddOrUpdateValue(HasAccessKey, value);
            }
        }

        public static string TenantName
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(TenantNameKey, string.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(TenantNameKey, value);
            }
        }

        public static string LoginLogoUrl
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(LoginLogoUrlKey, string.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(LoginLogoUrlKey, value);
            }
        }

        /// <summary>
        /// False when unset. Neither Revoke nor migration sets it; migration only deletes the old
        /// entry.
        /// </summary>
        public static bool PairingInProgress
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(PairingInProgressKey, false);
            }

            set
            {
                AppSettings.AddOrUpdateValue(PairingInProgressKey, value);
            }
        }

        /// <summary>
        /// Within this class it is set only by Revoke(true) and by migration, and nothing here
        /// clears it.
        /// </summary>
        public static bool AccessWasRevoked
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(AccessWasRevokedKey, false);
            }

            set
            {
                AppSettings.AddOrUpdateValue(AccessWasRevokedKey, value);
            }
        }

        /// <summary>
        /// DateTime.MinValue means never validated, and Revoke writes that value back.
        /// </summary>
        public static DateTime LastTimeValidated
        {
            get
            {
                return AppSettings.GetValueOrDefault<DateTime>(LastTimeValidatedKey, DateTime.MinValue);
            }

            set
            {
                AppSettings.AddOrUpdateValue(LastTimeValidatedKey, value);
            }
        }

        /// <summary>
        /// Revoke resets it to false.
        /// </summary>
        public static bool RevokedFromNotificationNotForeground
        {
            get
            {
                return AppSettings.GetValueOrDefault<bool>(RevokedFromNotificationNotForegroundKey, false);
            }

            set
            {
                AppSettings.AddOrUpdateValue(RevokedFromNotificationNotForegroundKey, value);
            }
        }

        /// <summary>
        /// Revoke leaves it unchanged, so it outlives the other pairing values it clears.
        /// </summary>
        public static Guid DeviceGuid
        {
            get
            {
                return AppSettings.GetValueOrDefault<Guid>(DeviceGuidKey, Guid.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(DeviceGuidKey, value);
            }
        }

        public static Guid AccessGuid
        {
            get
            {
                return AppSettings.GetValueOrDefault<Guid>(AccessGuidKey, Guid.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(AccessGuidKey, value);
            }
        }

        public static Guid UserGuid
        {
            get
            {
                return AppSettings.GetValueOrDefault<Guid>(UserGuidKey, Guid.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(UserGuidKey, value);
            }
        }

        /// <summary>
        /// Empty when unset; Revoke clears it.
        /// </summary>
        public static string PNSToken
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(PNSTokenKey, string.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(PNSTokenKey, value);
            }
        }

        public static string UserName
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(UserNameKey, string.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(UserNameKey, value);
            }
        }

        public static string DeviceRsa
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(DeviceRsaKey, string.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(DeviceRsaKey, value);
            }
        }

        public static string UserRsa
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(UserRsaKey, string.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(UserRsaKey, value);
            }
        }

        /// <summary>
        /// Not cleared by Revoke, unlike DeviceRsa and UserRsa.
        /// </summary>
        public static string TenantRsa
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(TenantRsaKey, string.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(TenantRsaKey, value);
            }
        }

        /// <summary>
        /// Kept in secure storage. The getter turns any storage exception into an empty string, the
        /// same value as an absent cookie. The setter does not catch, so callers see write failures
        /// unless they catch them, as RemoveSession does.
        /// </summary>
        public static string AuthCookie
        {
            get
            {
                try
                {
                    return CrossSecureStorage.Current.GetValue(SecureAuthCookieKey, string.Empty);
                }
                catch
                {
                    return string.Empty;
                }
            }

            set
            {
                CrossSecureStorage.Current.SetValue(SecureAuthCookieKey, value);
            }
        }

        /// <summary>
        /// Same storage and error handling as AuthCookie, under its own secure key.
        /// </summary>
        public static string FCookie
        {
            get
            {
                try
                {
                    return CrossSecureStorage.Current.GetValue(SecureFCookieKey, string.Empty);
                }
                catch
                {
                    return string.Empty;
                }

            }

            set
            {
                CrossSecureStorage.Current.SetValue(SecureFCookieKey, value);
            }
        }

        /// <summary>
        /// Empty string when unset or after Revoke.
        /// </summary>
        public static string BaseUrl
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(BaseUrlKey, string.Empty);
            }

            set
            {
                AppSettings.AddOrUpdateValue(BaseUrlKey, value);
            }
        }
    }
}
