// Stand-in for the Steam client API (Steamworks.NET shape): SteamAPI, SteamUtils and the call result /
// callback dispatch. The stand-in is the client: Init succeeds, the user is signed in and no restart is needed.
// Calls record their results when made; those results reach their CallResult<T> / Callback<T> handlers on the
// next SteamAPI.RunCallbacks(). Its data lives in STEAM_STANDIN_DIR, by default "SteamStandIn" in the working folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init()
		{
			return true;
		}

		/// <summary>The app runs under the stand-in client with the id it names here, so no restart is needed.</summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			SteamUtils.AppId = unOwnAppID;
			return false;
		}

		public static void RunCallbacks()
		{
			StandIn.Run();
		}

		public static void Shutdown()
		{
		}
	}

	public static class SteamUtils
	{
		internal static AppId_t AppId;

		public static AppId_t GetAppID()
		{
			return AppId;
		}
	}

	public sealed class CallResult<T> where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate func;
		private ulong call;

		public CallResult(APIDispatchDelegate func)
		{
			this.func = func;
		}

		/// <summary>Waits for the given call; a call this result waited for before is dropped.</summary>
		public void Set(SteamAPICall_t hAPICall)
		{
			lock (StandIn.Sync)
			{
				StandIn.Waiting.Remove(call);
				call = hAPICall.m_SteamAPICall;
				StandIn.Waiting[call] = r => func(r is T ? (T)r : default(T), !(r is T));
			}
		}
	}

	public sealed class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate(T param);

		private Callback()
		{
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			lock (StandIn.Sync)
				StandIn.Listeners.Add(r => { if (r is T) func((T)r); });
			return new Callback<T>();
		}
	}

	/// <summary>The stand-in client's folder and its queues of finished calls and posted callbacks.</summary>
	internal static class StandIn
	{
		internal static readonly object Sync = new object();
		internal static readonly Dictionary<ulong, Action<object>> Waiting = new Dictionary<ulong, Action<object>>();
		internal static readonly List<Action<object>> Listeners = new List<Action<object>>();
		private static List<KeyValuePair<ulong, object>> finished = new List<KeyValuePair<ulong, object>>();
		private static List<object> posted = new List<object>();
		private static ulong lastCall;

		/// <summary>Path inside the stand-in folder; the folders on the way are created.</summary>
		internal static string PathOf(params string[] parts)
		{
			string root = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR");
			if (string.IsNullOrEmpty(root))
				root = Path.Combine(Environment.CurrentDirectory, "SteamStandIn");
			string path = Path.Combine(new[] { root }.Concat(parts).ToArray());
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			return path;
		}

		internal static SteamAPICall_t Finish(object result)
		{
			lock (Sync)
			{
				finished.Add(new KeyValuePair<ulong, object>(++lastCall, result));
				return new SteamAPICall_t(lastCall);
			}
		}

		internal static void Post(object callback)
		{
			lock (Sync)
				posted.Add(callback);
		}

		/// <summary>Hands what finished so far to its handlers; calls made by the handlers finish on the next run.</summary>
		internal static void Run()
		{
			List<KeyValuePair<ulong, object>> results;
			List<object> callbacks;
			List<Action<object>> listeners;
			lock (Sync)
			{
				results = finished;
				callbacks = posted;
				finished = new List<KeyValuePair<ulong, object>>();
				posted = new List<object>();
				listeners = Listeners.ToList();
			}

			foreach (object callback in callbacks)
				foreach (Action<object> listener in listeners)
					listener(callback);

			foreach (var result in results)
			{
				Action<object> handler;
				lock (Sync)
				{
					if (Waiting.TryGetValue(result.Key, out handler))
						Waiting.Remove(result.Key);
				}
				if (handler != null)
					handler(result.Value);
			}
		}
	}
}
