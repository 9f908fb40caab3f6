using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Ralletix.Mobile.Tests
{
	/// <summary>
	/// Runs the app on the device stand-in as the README's start command does, types commands and
	/// waits for what the screen prints.
	/// </summary>
	public sealed class DeviceSession : IDisposable
	{
		private readonly Process _process;
		private readonly StringBuilder _output = new StringBuilder();
		/// <summary>
		/// Index in the output just past the last WaitFor match; every search starts here.
		/// </summary>
		private int _mark;

		public static string Root
		{
			get
			{
				var dir = new DirectoryInfo(AppContext.BaseDirectory);
				// Walks up from the test binary folder to the first folder holding a .slnx file.
				while (!dir.GetFiles("*.slnx").Any())
				{
					dir = dir.Parent;
				}
				return dir.FullName;
			}
		}

		public static string NewFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "oak-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public string AppData { get; private set; }

		public string Output
		{
			get
			{
				lock (_output)
				{
					return _output.ToString();
				}
			}
		}

		public string DeviceGuid
		{
			get { return File.ReadAllLines(Path.Combine(AppData, "settings.txt")).First(l => l.StartsWith("DeviceGuid=")).Substring("DeviceGuid=".Length); }
		}

		public DeviceSession(string appData, string args = "", params (string, string)[] settings)
		{
			// The folder above the test output folder is named after the build configuration, and
			// the device build is looked up under the same configuration.
			string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
			var info = new ProcessStartInfo("dotnet", Path.Combine(Root, "stubs/Device/bin", configuration, "net10.0/Device.dll") + " " + args)
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				UseShellExecute = false
			};
			AppData = appData;
			info.Environment["OAK_APP_DATA"] = appData;
			foreach (var (name, value) in settings)
			{
				info.Environment[name] = value;
			}
			_process = Process.Start(info);
			// Each line, including the null that ends the stream, is appended under the same lock
			// that WaitFor and Output take.
			_process.OutputDataReceived += (s, e) =>
			{
				lock (_output)
				{
					_output.AppendLine(e.Data);
				}
			};
			_process.BeginOutputReadLine();
		}

		public void Send(string command)
		{
			_process.StandardInput.WriteLine(command);
			_process.StandardInput.Flush();
		}

		/// <summary>Waits for text printed after the last match, and returns the output up to it.</summary>
		public string WaitFor(string text, int seconds = 30)
		{
			var until = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < until)
			{
				lock (_output)
				{
					string all = _output.ToString();
					int at = all.IndexOf(text, _mark, StringComparison.Ordinal);
					if (at >= 0)
					{
						// If _mark is 10 and a 5-character text is found at 20, seen holds
						// characters 10 to 24 and _mark becomes 25.
						string seen = all.Substring(_mark, at + text.Length - _mark);
						_mark = at + text.Length;
						return seen;
					}
				}
				Thread.Sleep(50);
			}
			lock (_output)
			{
				throw new TimeoutException("'" + text + "' not shown; output after the last match:\n" + _output.ToString().Substring(_mark));
			}
		}

		/// <summary>The screen once it shows what the test waits for, or as it is after the time.</summary>
		public string Screen(Func<string, bool> shows, int seconds = 10)
		{
			var until = DateTime.UtcNow.AddSeconds(seconds);
			while (true)
			{
				// Each round asks for a fresh print and keeps only its last screen block; once the
				// deadline has passed, the latest screen is returned even if the check fails.
				Send("screen");
				string seen = WaitFor("\n---- end ----");
				seen = seen.Substring(seen.LastIndexOf("---- screen ----"));
				if (shows(seen) || DateTime.UtcNow > until)
				{
					return seen;
				}
				Thread.Sleep(200);
			}
		}

		/// <summary>A new device paired with the tenant by typed code, showing the portal.</summary>
		public static DeviceSession Paired(string user, string data = null, params (string, string)[] settings)
		{
			var device = new DeviceSession(data ?? NewFolder(), "", settings);
			device.WaitFor("button: [I can't scan a code]");
			device.Send("tap I can't scan a code");
			device.WaitFor("page: ManualPairingPage");
			device.Send("type 1 oak");
			device.Send("type 2 " + Tenant.NewPairing(user).Code);
			device.Send("tap Pair device");
			device.WaitFor("web: https://oak.tenants.example/ \"Home\"");
			return device;
		}

		/// <summary>The storage of a device that was paired and then closed.</summary>
		public static string PairedAndClosed(string user)
		{
			using (var device = Paired(user))
			{
				// Quitting and waiting for the exit happen before the folder is handed back, so a
				// later session does not share it with a running process.
				device.Send("quit");
				device.Exited();
				return device.AppData;
			}
		}

		public bool Exited(int seconds = 10)
		{
			return _process.WaitForExit(seconds * 1000);
		}

		public void Dispose()
		{
			if (!_process.HasExited)
			{
				// Kill(true) also ends any child processes of the device.
				_process.Kill(true);
			}
		}
	}
}
