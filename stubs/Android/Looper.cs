// Stand-in for Android's main looper: one main thread with a SynchronizationContext, which
// Device.BeginInvokeOnMainThread posts to.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace AndroidStub
{
	public class Looper : SynchronizationContext
	{
		private static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
		private static Thread _thread;
		public static readonly Looper Main = new Looper();

		/// <summary>Called after each posted action, so the screen can be redrawn.</summary>
		public static Action Idle;

		public static bool IsMainThread
		{
			get { return Thread.CurrentThread == _thread; }
		}

		public static void Post(Action action)
		{
			_queue.Add(action);
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			Post(() => d(state));
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (IsMainThread)
			{
				d(state);
				return;
			}
			var done = new ManualResetEventSlim();
			Post(() => { try { d(state); } finally { done.Set(); } });
			done.Wait();
		}

		/// <summary>Runs the loop on the calling thread until Quit.</summary>
		public static void Loop()
		{
			_thread = Thread.CurrentThread;
			SetSynchronizationContext(Main);
			foreach (var action in _queue.GetConsumingEnumerable())
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Console.WriteLine("crash: " + e);
				}
				if (Idle != null)
				{
					Idle();
				}
			}
		}

		public static void Quit()
		{
			_queue.CompleteAdding();
		}
	}
}
