// Stand-in for ZXing.Net.Mobile (ZXing.Mobile and ZXing.Net.Mobile.Forms.Android): the camera
// shows the scanner's overlay and decodes the image the user points it at (a PNG, read with
// StbImageSharp) with ZXing.Net, in the formats the options ask for.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidStub;
using StbImageSharp;

namespace ZXing.Mobile
{
	public class MobileBarcodeScanningOptions
	{
		public List<BarcodeFormat> PossibleFormats { get; set; }
	}

	public class MobileBarcodeScanner
	{
		internal static MobileBarcodeScanner Active;
		private TaskCompletionSource<Result> _scan;
		private MobileBarcodeScanningOptions _options;

		public static void Initialize(global::Android.App.Application application) { }

		public bool UseCustomOverlay { get; set; }
		public global::Android.Views.View CustomOverlay { get; set; }

		internal IEnumerable<global::Android.Widget.Button> OverlayButtons
		{
			get
			{
				var group = CustomOverlay as global::Android.Views.ViewGroup;
				return UseCustomOverlay && group != null ? group.Children.OfType<global::Android.Widget.Button>() : Enumerable.Empty<global::Android.Widget.Button>();
			}
		}

		public Task<Result> Scan(MobileBarcodeScanningOptions options)
		{
			_options = options;
			_scan = new TaskCompletionSource<Result>();
			Active = this;
			return _scan.Task;
		}

		public void Cancel()
		{
			Finish(null);
		}

		private void Finish(Result result)
		{
			if (Active == this)
			{
				Active = null;
			}
			_scan?.TrySetResult(result);
		}

		/// <summary>The camera sees the image file: its code, read as a photo or else as a whole printed code, ends the scan; with none it goes on scanning.</summary>
		internal void See(string path)
		{
			var image = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
			var reader = new BarcodeReaderGeneric();
			reader.Options.PossibleFormats = _options?.PossibleFormats;
			reader.Options.TryHarder = true;
			var source = new RGBLuminanceSource(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
			var result = reader.Decode(source);
			if (result == null)
			{
				// One flat image stands for the camera's many frames: read it once more as a whole printed code.
				reader.Options.PureBarcode = true;
				result = reader.Decode(source);
			}
			if (result == null)
			{
				Phone.Print("camera: no code found");
				return;
			}
			Phone.Print("camera: read a " + result.BarcodeFormat + " code");
			Finish(result);
		}
	}
}

namespace ZXing.Net.Mobile.Forms.Android
{
	public static class Platform
	{
		public static void Init() { }
	}

	public static class PermissionsHandler
	{
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
	}
}
