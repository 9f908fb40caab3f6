// Stand-in for the Oak intranet ("tenant") server: pairing by QR token or typed code, device
// access (sign-in, validation, branding, revoke), a small portal behind a session cookie, and
// admin calls that make pairing codes and QR images and send push messages through the Firebase
// stand-in's folder. State is kept in state.json under OAK_TENANT_DATA.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Ralletix.Mobile.Shared;
using StbImageWriteSharp;
using ZXing;

// Keeps one Tenant object, loaded from state.json, that every handler shares under lock(state),
// and Save writes the whole object back after each change. Device calls carry an encrypted
// AccessDTO. FindAccess decrypts it with the tenant's RSA key and matches it to a device that is
// not revoked. Replies are encrypted to the device's or the user's public key with the
// AES-under-RSA scheme in Crypto. Portal pages look for the OakSession cookie among the sessions
// that SigninDevice stored.
string dataDir = Environment.GetEnvironmentVariable("OAK_TENANT_DATA") ?? "/tmp/oak-tenant";
string firebaseDir = Environment.GetEnvironmentVariable("OAK_FIREBASE_DIR") ?? Path.Combine(Path.GetTempPath(), "oak-firebase");
const string TenantName = "Oak";
const string Host = "https://oak.tenants.example";
var state = Tenant.Load(Path.Combine(dataDir, "state.json"));

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(
	X509Certificate2.CreateFromPemFile(Path.Combine(dataDir, "tenant.crt"), Path.Combine(dataDir, "tenant.key")))));
var app = builder.Build();

Device FindAccess(string encrypted)
{
	try
	{
		var access = new AccessDTO(Crypto.Decrypt(JsonConvert.DeserializeObject<byte[]>(encrypted), state.TenantRsa));
		lock (state)
		{
			return state.Devices.FirstOrDefault(d => d.AccessGuid == access.accessGuid && d.DeviceId == access.deviceId && !d.Revoked);
		}
	}
	catch (Exception)
	{
		return null;
	}
}

string Reply(byte[] plain, string publicKey) => JsonConvert.SerializeObject(Crypto.Encrypt(plain, publicKey));

string Page(string title, string body) => "<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1>" + body + "</body></html>";

User SessionUser(HttpContext context)
{
	lock (state)
	{
		var session = context.Request.Cookies["OakSession"];
		var device = session == null ? null : state.Devices.FirstOrDefault(d => d.Sessions.Contains(session) && !d.Revoked);
		return device == null ? null : state.Users.First(u => u.Name == device.User);
	}
}

app.MapPost("/Pairing/PairDevice", (HttpRequest request) =>
{
	var connection = JsonConvert.DeserializeObject<ConnectionDTO>(request.Form["dto"]);
	var paired = new PairedDTO();
	lock (state)
	{
		var code = state.Codes.FirstOrDefault(c => connection.ManualPairing ? c.Code == connection.TokenValue : c.Token == connection.Token);
		if (code == null)
		{
			paired.ErrorCode = PairingErrorCode.NoToken;
		}
		else if (code.Expires < DateTime.UtcNow)
		{
			paired.ErrorCode = PairingErrorCode.TokenTimeout;
		}
		else
		{
			var user = state.Users.First(u => u.Name == code.User);
			var device = new Device { AccessGuid = Guid.NewGuid(), DeviceId = connection.DeviceId, User = user.Name, PublicKey = connection.PublicKey };
			state.Codes.Remove(code);
			state.Devices.Add(device);
			state.Save();
			paired = new PairedDTO
			{
				Token = device.AccessGuid, UserKey = user.Guid, UserName = user.Name, IntranetName = TenantName,
				LogoUrl = Host + "/logo.png", UserPrivateKey = user.Rsa, TenantPublicKey = Crypto.PublicKey(state.TenantRsa)
			};
		}
	}
	return Reply(paired.ToBytes(), connection.PublicKey);
});

app.MapPost("/Pairing/RevokeDeviceAccess", (HttpRequest request) =>
{
	var device = FindAccess(request.Form["accessDto"]);
	lock (state)
	{
		if (device != null)
		{
			device.Revoked = true;
			state.Save();
		}
	}
	return Results.Ok();
});

app.MapPost("/Pairing/ValidateAccess", (HttpRequest request) =>
	JsonConvert.SerializeObject(new ValidationDTO(FindAccess(request.Form["accessDto"]) == null ? ValidationError.NoDevice : ValidationError.NoError, TenantName)));

app.MapPost("/Pairing/BrandingInfo", (HttpRequest request) =>
{
	var device = FindAccess(request.Form["accessDto"]);
	return device == null ? Results.NotFound() : Results.Text(Reply(new LoggedInPageDTO { LogoUrl = Host + "/logo.png", UserName = device.User, TenantName = TenantName }.ToBytes(), device.PublicKey));
});

app.MapGet("/logo.png", () => Results.File(Png(new byte[] { 26, 134, 202, 255 }, 1, 1), "image/png"));

app.MapPost("/Notification/ResetCount", (HttpRequest request) =>
{
	var device = FindAccess(request.Form["accessDto"]);
	Console.WriteLine(device == null ? "reset count: unknown access" : "reset count: " + device.User);
	return device == null ? Results.NotFound() : Results.Ok();
});

app.MapGet("/Account/SigninDevice", (HttpContext context, string accessDto, string returnUrl) =>
{
	var device = FindAccess(accessDto);
	if (device == null)
	{
		return Results.Redirect("/Account/Login");
	}
	string session = Guid.NewGuid().ToString("N");
	lock (state)
	{
		device.Sessions.Add(session);
		state.Save();
	}
	context.Response.Cookies.Append("OakSession", session);
	return Results.Redirect(string.IsNullOrEmpty(returnUrl) ? "/" : returnUrl);
});

app.MapGet("/Account/LogOut", (HttpContext context) =>
{
	lock (state)
	{
		state.Devices.ForEach(d => d.Sessions.Remove(context.Request.Cookies["OakSession"] ?? ""));
		state.Save();
	}
	context.Response.Cookies.Delete("OakSession");
	return Results.Redirect("/Account/Login?logout=true");
});

app.MapGet("/Account/Login", () => Results.Content(Page("Sign in", "<form method=\"post\"><input name=\"user\"></form>"), "text/html"));

app.MapPost("/Upload", async (HttpContext context) =>
{
	if (SessionUser(context) == null)
	{
		return Results.Redirect("/Account/Login?ReturnUrl=%2FUpload");
	}
	var form = await context.Request.ReadFormAsync();
	var file = form.Files.FirstOrDefault();
	return Results.Content(Page("Upload", file == null ? "<p>No file received.</p>" : "<p>Received " + WebUtility.HtmlEncode(file.FileName) + " (" + file.Length + " bytes).</p><a href=\"/\">Home</a>"), "text/html");
});

// Portal pages: without a session, the tenant sends the browser to its login page.
app.MapGet("/{**path}", (HttpContext context, string path) =>
{
	var user = SessionUser(context);
	if (user == null)
	{
		return Results.Redirect("/Account/Login?ReturnUrl=" + Uri.EscapeDataString(context.Request.Path + context.Request.QueryString));
	}
	switch ((path ?? "").ToLowerInvariant())
	{
		case "":
			return Results.Content(Page("Home", "<p>Welcome, " + user.Name + ".</p><a href=\"/Documents\">Documents</a> <a href=\"app://download/Files/report.txt\">Download report</a> <a href=\"https://www.example.org/\">Outside site</a> <a href=\"/Upload\">Upload a file</a> <a href=\"/Account/LogOut\">Sign out</a>"), "text/html");
		case "documents":
			return Results.Content(Page("Documents", "<p>Policies and forms.</p><a href=\"/\">Home</a>"), "text/html");
		case "upload":
			return Results.Content(Page("Upload", "<form method=\"post\" action=\"/Upload\" enctype=\"multipart/form-data\"><input type=\"file\" name=\"file\"></form>"), "text/html");
		case "files/report.txt":
			return Results.Text("Quarterly report for " + user.Name + "\n");
		case "notification/open":
			return Results.Content(Page("Notification", "<p>Notification " + WebUtility.HtmlEncode(context.Request.Query["guid"]) + "</p>"), "text/html");
		case "notification/opengroup":
			return Results.Content(Page("Conversation", "<p>Group " + WebUtility.HtmlEncode(context.Request.Query["groupId"]) + "</p>"), "text/html");
		default:
			return Results.Content(Page("Page " + WebUtility.HtmlEncode(path), "<a href=\"/\">Home</a>"), "text/html");
	}
});

// Admin calls, from this machine only (what an intranet administrator does on the intranet).
app.MapGet("/Admin/NewPairing", (string user, int? minutes) =>
{
	lock (state)
	{
		var owner = state.User(user);
		var code = new PairingCode { User = owner.Name, Code = RandomNumberGenerator.GetInt32(100000, 999999).ToString(), Token = Guid.NewGuid(), Expires = DateTime.UtcNow.AddMinutes(minutes ?? 10) };
		state.Codes.Add(code);
		state.Save();
		var payload = JsonConvert.SerializeObject(new PairingDTO { BaseUrl = "oak", RelativeUrl = "/Pairing/PairDevice", Token = code.Token });
		var pixels = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = { Width = 300, Height = 300 } }.Write(payload);
		string image = Path.Combine(dataDir, "pairing-" + code.Code + ".png");
		File.WriteAllBytes(image, Png(pixels.Pixels, pixels.Width, pixels.Height));
		return "code: " + code.Code + "\nqr: " + image + "\n";
	}
});

app.MapGet("/Admin/ExpireSessions", () =>
{
	lock (state)
	{
		state.Devices.ForEach(d => d.Sessions.Clear());
		state.Save();
	}
	return "sessions expired\n";
});

// Push: to a user's topic (encrypted with the user's key) or a device's (with the device's key).
app.MapGet("/Admin/Notify", (string user, string device, string title, string text, string group, string summaryTitle, string summaryText, bool? revoke) =>
{
	string topic, key;
	lock (state)
	{
		if (device != null)
		{
			var target = state.Devices.Last(d => d.DeviceId.ToString() == device);
			topic = Constants.NotificationTopics.DeviceTagPrefix + target.DeviceId;
			key = target.PublicKey;
		}
		else
		{
			var target = state.User(user);
			topic = Constants.NotificationTopics.UserTagPrefix + target.Guid;
			key = Crypto.PublicKey(target.Rsa);
		}
		// A revoke message follows the server revoking that access, as /Pairing/RevokeDeviceAccess does.
		if (revoke == true)
		{
			state.Devices.Where(d => device != null ? d.DeviceId.ToString() == device : d.User == user).ToList().ForEach(d => d.Revoked = true);
			state.Save();
		}
	}
	var dto = new NotificationDTO
	{
		Title = title ?? "", Text = text, NotificationGuid = Guid.NewGuid(), GroupId = group == null ? Guid.Empty : new Guid(group),
		GroupSummaryTitle = summaryTitle, GroupSummaryText = summaryText, GroupType = group == null ? 0 : (int)NotificationGroupType.Chat, Revoke = revoke ?? false
	};
	Directory.CreateDirectory(Path.Combine(firebaseDir, topic));
	File.WriteAllText(Path.Combine(firebaseDir, topic, DateTime.UtcNow.Ticks + "-" + dto.NotificationGuid + ".json"),
		JsonConvert.SerializeObject(new Dictionary<string, string> { { "dto", Reply(dto.ToBytes(), key) } }));
	return "sent to " + topic + ": " + dto.NotificationGuid + "\n";
});

app.Run();

static byte[] Png(byte[] rgba, int width, int height)
{
	var stream = new MemoryStream();
	new ImageWriter().WritePng(rgba, width, height, ColorComponents.RedGreenBlueAlpha, stream);
	return stream.ToArray();
}

/// <summary>The scheme both sides use: data under a fresh AES key, that key and IV under RSA (EncryptionDto).</summary>
static class Crypto
{
	public static string PublicKey(string privateKey)
	{
		using var rsa = RSA.Create();
		rsa.FromXmlString(privateKey);
		return rsa.ToXmlString(false);
	}

	public static byte[] Encrypt(byte[] data, string publicKey)
	{
		using var aes = Aes.Create();
		using var rsa = RSA.Create();
		rsa.FromXmlString(publicKey);
		return new EncryptionDto
		{
			EncryptedData = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length),
			EncryptedAESKey = rsa.Encrypt(aes.Key.Concat(aes.IV).ToArray(), RSAEncryptionPadding.OaepSHA1)
		}.ToBytes();
	}

	public static byte[] Decrypt(byte[] data, string privateKey)
	{
		var dto = new EncryptionDto(data);
		using var aes = Aes.Create();
		using var rsa = RSA.Create();
		rsa.FromXmlString(privateKey);
		var keyAndIv = rsa.Decrypt(dto.EncryptedAESKey, RSAEncryptionPadding.OaepSHA1);
		aes.Key = keyAndIv.Take(32).ToArray();
		aes.IV = keyAndIv.Skip(32).ToArray();
		return aes.CreateDecryptor().TransformFinalBlock(dto.EncryptedData, 0, dto.EncryptedData.Length);
	}
}

class User
{
	public string Name;
	public Guid Guid;
	public string Rsa;
}

class PairingCode
{
	public string User;
	public string Code;
	public Guid Token;
	public DateTime Expires;
}

class Device
{
	public Guid AccessGuid;
	public Guid DeviceId;
	public string User;
	public string PublicKey;
	public bool Revoked;
	public List<string> Sessions = new List<string>();
}

class Tenant
{
	public string TenantRsa;
	public List<User> Users = new List<User>();
	public List<PairingCode> Codes = new List<PairingCode>();
	public List<Device> Devices = new List<Device>();
	[JsonIgnore] public string FilePath;

	public static Tenant Load(string path)
	{
		var tenant = File.Exists(path) ? JsonConvert.DeserializeObject<Tenant>(File.ReadAllText(path)) : new Tenant { TenantRsa = RSA.Create(2048).ToXmlString(true) };
		tenant.FilePath = path;
		return tenant;
	}

	public User User(string name)
	{
		var user = Users.FirstOrDefault(u => u.Name == name);
		if (user == null)
		{
			user = new User { Name = name, Guid = Guid.NewGuid(), Rsa = RSA.Create(2048).ToXmlString(true) };
			Users.Add(user);
		}
		return user;
	}

	public void Save()
	{
		File.WriteAllText(FilePath, JsonConvert.SerializeObject(this));
	}
}
