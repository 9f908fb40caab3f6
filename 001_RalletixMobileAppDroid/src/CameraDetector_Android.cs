/*
 * Reports whether the device has a camera and whether the app may use it. When permission is
 * missing, it asks Android for it and returns false at once. The caller then has to check again
 * later.
 */
using Android.App;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Ralletix.Mobile.App.Droid;
using Ralletix.Mobile.Core;
using Xamarin.Forms;

[assembly: Dependency(typeof(CameraDetector_Android))]
namespace Ralletix.Mobile.App.Droid
{
    public class CameraDetector_Android : ICameraDetector
    {
        /// <summary>
        /// Passed with the permission request so that the answer can be matched to it.
        /// </summary>
        private const int CAMERA_REQUEST_CODE = 101;

        public bool HasCamera()
        {
            return Forms.Context.PackageManager.HasSystemFeature(PackageManager.FeatureCamera);
        }

        /// <summary>
        /// Without the permission, the user is asked for it and false is returned.
        /// </summary>
        public bool HasAccessToCamera()
        {
            if (ContextCompat.CheckSelfPermission(Forms.Context, Android.Manifest.Permission.Camera) == Permission.Granted)
            {
                return true;
            }

            // This cast needs Forms.Context to be an activity. The method returns false even if
            // the user goes on to grant the permission.
            ActivityCompat.RequestPermissions((Activity)Forms.Context, new string[] { Android.Manifest.Permission.Camera }, CAMERA_REQUEST_CODE);
            return false;
        }
    }
}
