// Stand-in for Firebase Cloud Messaging (Firebase.Iid, Firebase.Messaging) and its push
// service: a sender drops a message file into <OAK_FIREBASE_DIR>/<topic>/; the device polls the
// topics its instance is subscribed to and hands each message that arrived after the
// subscription to the app's service with the MESSAGING_EVENT filter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using AndroidStub;
using Newtonsoft.Json;

namespace Firebase.Iid
{
	public class FirebaseInstanceId
	{
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
		private string _token;

		public string Token
		{
			get
			{
				lock (this)
				{
					// The token is a random GUID made on first read and is never null, whereas the
					// real token comes from Firebase servers and can be null until registration
					// finishes.
					return _token ?? (_token = Guid.NewGuid().ToString("N"));
				}
			}
		}

		/// <summary>Drops the token and with it every topic subscription.</summary>
		public void DeleteInstanceId()
		{
			lock (this)
			{
				_token = null;
			}
			Firebase.Messaging.FirebaseMessaging.Instance.DropAll();
		}
	}
}

namespace Firebase.Messaging
{
	public class RemoteMessage
	{
		public string From { get; internal set; }
		public IDictionary<string, string> Data { get; internal set; }
	}

	public class FirebaseMessagingService : Service
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
	}

	public class FirebaseMessaging
	{
		public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
		private readonly Dictionary<string, DateTime> _topics = new Dictionary<string, DateTime>();
		private readonly HashSet<string> _delivered = new HashSet<string>();
		private Timer _poller;

		public static string Folder
		{
			get { return Phone.Setting("OAK_FIREBASE_DIR") ?? Path.Combine(Path.GetTempPath(), "oak-firebase"); }
		}

		public void SubscribeToTopic(string topic)
		{
			topic = topic.Replace("/topics/", "");
			lock (_topics)
			{
				if (!_topics.ContainsKey(topic))
				{
					_topics[topic] = DateTime.UtcNow;
					Phone.Print("firebase: subscribed to " + topic);
				}
				_poller = _poller ?? new Timer(_ => Poll(), null, 300, 300);
			}
		}

		internal void DropAll()
		{
			lock (_topics)
			{
				foreach (var topic in _topics.Keys)
				{
					Phone.Print("firebase: unsubscribed from " + topic);
				}
				_topics.Clear();
			}
		}

		private void Poll()
		{
			List<KeyValuePair<string, DateTime>> topics;
			lock (_topics)
			{
				topics = _topics.ToList();
			}
			foreach (var topic in topics)
			{
				var dir = new DirectoryInfo(Path.Combine(Folder, topic.Key));
				if (!dir.Exists)
				{
					continue;
				}
				foreach (var file in dir.GetFiles("*.json").Where(f => f.LastWriteTimeUtc >= topic.Value).OrderBy(f => f.Name))
				{
					if (_delivered.Add(file.FullName))
					{
						Deliver(topic.Key, JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file.FullName)));
					}
				}
			}
		}

		private static void Deliver(string topic, Dictionary<string, string> data)
		{
			var serviceType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
				.FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t)
					&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
			if (serviceType != null)
			{
				var service = (FirebaseMessagingService)Activator.CreateInstance(serviceType, true);
				service.OnMessageReceived(new RemoteMessage { From = "/topics/" + topic, Data = data });
			}
		}
	}
}
