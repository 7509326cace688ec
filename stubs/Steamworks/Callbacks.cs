// Stand-in for Steamworks.NET / the Steam client: callbacks and call results, delivered by SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Steamworks
{
	/// <summary>A handler for one broadcast callback type; runs from SteamAPI.RunCallbacks.</summary>
	public sealed class Callback<T> : IDisposable
	{
		public delegate void DispatchDelegate(T param);
		private DispatchDelegate func;

		public static Callback<T> Create(DispatchDelegate func)
		{
			var callback = new Callback<T> { func = func };
			Dispatcher.Register(typeof(T), callback);
			return callback;
		}

		internal void Invoke(object param) { func?.Invoke((T)param); }

		public void Dispose() { Dispatcher.Unregister(typeof(T), this); }
	}

	/// <summary>Receives the results of API calls handed to Set; each call keeps the handler it was set with.</summary>
	public sealed class CallResult<T> : IDisposable
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		private APIDispatchDelegate func;

		public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T> { func = func };

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			APIDispatchDelegate handler = func ?? this.func;
			Dispatcher.SetHandler(hAPICall, this, (result, failed) => handler?.Invoke((T)result, failed));
		}

		public void Dispose() { Dispatcher.DropHandlers(this); }
	}

	/// <summary>
	/// The client's callback queue. Broadcast callbacks and call results are queued when the API call is
	/// made and delivered, in order, by the next RunCallbacks. Results of local work (FileWriteAsync)
	/// are complete at once, so IsAPICallCompleted/GetAPICallResult can read them straight away.
	/// </summary>
	internal static class Dispatcher
	{
		private sealed class Call
		{
			public object Result;
			public bool Done;
			public object Owner;
			public Action<object, bool> Handler;
		}

		private static readonly object gate = new object();
		private static readonly Queue<Action> queue = new Queue<Action>();
		private static readonly Dictionary<Type, List<object>> callbacks = new Dictionary<Type, List<object>>();
		private static readonly Dictionary<ulong, Call> calls = new Dictionary<ulong, Call>();
		private static ulong lastCall;

		public static void Register(Type type, object callback)
		{
			lock (gate)
			{
				if (!callbacks.TryGetValue(type, out var list))
					callbacks[type] = list = new List<object>();
				list.Add(callback);
			}
		}

		public static void Unregister(Type type, object callback)
		{
			lock (gate)
				if (callbacks.TryGetValue(type, out var list))
					list.Remove(callback);
		}

		/// <summary>Queues a broadcast callback for every Callback&lt;T&gt; registered when it is delivered.</summary>
		public static void Post<T>(T param)
		{
			lock (gate)
				queue.Enqueue(() =>
				{
					object[] targets;
					lock (gate)
						targets = callbacks.TryGetValue(typeof(T), out var list) ? list.ToArray() : Array.Empty<object>();
					foreach (Callback<T> callback in targets)
						callback.Invoke(param);
				});
		}

		/// <summary>Starts an API call whose result is <paramref name="result"/>.</summary>
		public static SteamAPICall_t Start<T>(T result, bool completeNow = false)
		{
			lock (gate)
			{
				ulong id = ++lastCall;
				calls[id] = new Call { Result = result, Done = completeNow };
				if (!completeNow)
					queue.Enqueue(() => Complete(id));
				return new SteamAPICall_t(id);
			}
		}

		private static void Complete(ulong id)
		{
			Call call;
			lock (gate)
			{
				if (!calls.TryGetValue(id, out call))
					return;
				call.Done = true;
				if (call.Handler == null)
					return;
				calls.Remove(id);
			}
			call.Handler(call.Result, false);
		}

		public static void SetHandler(SteamAPICall_t handle, object owner, Action<object, bool> handler)
		{
			lock (gate)
			{
				if (!calls.TryGetValue(handle.m_SteamAPICall, out var call))
					return;
				call.Owner = owner;
				call.Handler = handler;
				if (call.Done)
					queue.Enqueue(() => Complete(handle.m_SteamAPICall));
			}
		}

		public static void DropHandlers(object owner)
		{
			lock (gate)
				foreach (var call in calls.Values)
					if (call.Owner == owner)
					{
						call.Owner = null;
						call.Handler = null;
					}
		}

		public static bool IsCompleted(SteamAPICall_t handle, out bool failed)
		{
			lock (gate)
			{
				bool known = calls.TryGetValue(handle.m_SteamAPICall, out var call);
				failed = !known;
				return known && call.Done;
			}
		}

		public static ESteamAPICallFailure FailureReason(SteamAPICall_t handle)
		{
			lock (gate)
				return calls.ContainsKey(handle.m_SteamAPICall) ? ESteamAPICallFailure.k_ESteamAPICallFailureNone : ESteamAPICallFailure.k_ESteamAPICallFailureInvalidHandle;
		}

		/// <summary>Copies a completed result into unmanaged memory and consumes it, as GetAPICallResult does.</summary>
		public static bool ReadResult(SteamAPICall_t handle, IntPtr pCallback, int cubCallback, int iCallbackExpected, out bool failed)
		{
			lock (gate)
			{
				failed = true;
				if (!calls.TryGetValue(handle.m_SteamAPICall, out var call) || !call.Done)
					return false;
				Type type = call.Result.GetType();
				object id = type.GetField("k_iCallback")?.GetValue(null);
				if (!(id is int expected) || expected != iCallbackExpected || Marshal.SizeOf(type) != cubCallback)
					return false;
				Marshal.StructureToPtr(call.Result, pCallback, false);
				calls.Remove(handle.m_SteamAPICall);
				failed = false;
				return true;
			}
		}

		/// <summary>Delivers what was queued before this call; what the handlers queue waits for the next one.</summary>
		public static void Run()
		{
			Action[] pending;
			lock (gate)
			{
				pending = queue.ToArray();
				queue.Clear();
			}
			foreach (Action action in pending)
			{
				try { action(); }
				catch (Exception e) { Console.Error.WriteLine("[Steam] Exception in a callback: " + e); }
			}
		}

		public static void Clear()
		{
			lock (gate)
			{
				queue.Clear();
				calls.Clear();
			}
		}
	}
}
