// Stand-in for UnityEngine's player: Application, Debug, Screen, Input, JsonUtility, and the frame loop (Host).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
	public enum LogType { Error, Log, Exception }
	public enum RuntimePlatform { WindowsPlayer, LinuxPlayer }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
	public enum KeyCode { None, Return, Space }

	public static class Application
	{
		public delegate void LogCallback (string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event Action quitting;

		public static string dataPath { get; set; }
		public static string version { get; set; }
		public static string productName => "SchoolApp";
		public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>
		/// A Unity player shuts down on Quit, but this stub only sets Host.quitRequested and raises
		/// quitting, so the process keeps running.
		/// </summary>
		public static void Quit ()
		{
			Host.quitRequested = true;
			quitting?.Invoke();
		}

		/// <summary>
		/// Unity opens the URL, for example in a browser, but this stub only logs it.
		/// </summary>
		public static void OpenURL (string url) => Debug.Log("OpenURL " + url);

		internal static void Log (string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

		internal static void Reset ()
		{
			logMessageReceived = null;
			quitting = null;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}
	}

	public static class Debug
	{
		public static void Log (object message)
		{
			Console.WriteLine(message);
			Application.Log(message?.ToString(), Environment.StackTrace, LogType.Log);
		}

		public static void LogError (object message)
		{
			Console.Error.WriteLine(message);
			Application.Log(message?.ToString(), Environment.StackTrace, LogType.Error);
		}

		public static void LogException (Exception e)
		{
			Console.Error.WriteLine(e);
			Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? string.Empty, LogType.Exception);
		}
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; private set; }

		public static void SetResolution (int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class Input
	{
		static KeyCode pressed;

		public static Vector3 mousePosition { get; set; }
		public static bool anyKeyDown => pressed != KeyCode.None;
		public static bool GetKeyDown (KeyCode key) => pressed == key;

		/// <summary>Host: the key is down for the next frame.</summary>
		public static void Press (KeyCode key) => pressed = key;
		internal static void Release () => pressed = KeyCode.None;
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static string ToJson (object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
		public static T FromJson<T> (string json) => JsonSerializer.Deserialize<T>(json, options);

		/// <summary>
		/// Unity keeps the current value of any field missing from the JSON. This stub copies every
		/// public field from a newly read object, so a missing field takes its initial value
		/// instead.
		/// </summary>
		public static void FromJsonOverwrite (string json, object objectToOverwrite)
		{
			object read = JsonSerializer.Deserialize(json, objectToOverwrite.GetType(), options);
			foreach (var field in objectToOverwrite.GetType().GetFields()) field.SetValue(objectToOverwrite, field.GetValue(read));
		}
	}

	/// <summary>The engine's part that the host drives: the main thread's SynchronizationContext, coroutines, frames.</summary>
	public static class Host
	{
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly MainThreadContext context = new MainThreadContext();
		public static bool quitRequested;

		/// <summary>Work is under way: async void methods running, continuations queued or coroutines ready to step.</summary>
		public static bool Busy => context.operations > 0 || !context.queue.IsEmpty || coroutines.Exists(c => c.Ready);

		/// <summary>Makes this thread the main thread, with an empty scene.</summary>
		public static void Start ()
		{
			SynchronizationContext.SetSynchronizationContext(context);
			foreach (GameObject go in Object.scene.ToArray()) go.Remove();
			coroutines.Clear();
			context.queue.Clear();
			context.operations = 0;
			quitRequested = false;
			Application.Reset();
			Screen.SetResolution(1920, 1080, false);
		}

		public static void Frame ()
		{
			context.Run();
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.Ready) c.Step();
			}
			coroutines.RemoveAll(c => c.done);
			Input.Release();
		}

		sealed class MainThreadContext : SynchronizationContext
		{
			internal readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
			internal int operations;

			public override void Post (SendOrPostCallback d, object state) => queue.Enqueue((d, state));
			public override void Send (SendOrPostCallback d, object state) => d(state);
			public override void OperationStarted () => Interlocked.Increment(ref operations);
			public override void OperationCompleted () => Interlocked.Decrement(ref operations);
			public override SynchronizationContext CreateCopy () => this;

			internal void Run ()
			{
				for (int n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--)
				{
					try
					{
						work.Item1(work.Item2);
					} catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
	}
}
