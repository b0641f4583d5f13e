// Part of the stand-in for the Unity engine (see Object.cs): the player loop's clock and flags, the
// log, the profiler's types and the attributes that src/ puts on its classes.
using System;

namespace UnityEngine {
	public static class Application {
		/// <summary>
		/// The host plays the scene.
		/// </summary>
		public static bool isPlaying { get { return true; } }
	}

	/// <summary>
	/// Set by the host each frame.
	/// </summary>
	public static class Time {
		public static float time { get; set; }
		public static float deltaTime { get; set; }
	}

	public static class SystemInfo {
		public static bool supportsInstancing { get { return true; } }
	}

	public static class Debug {
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}

	public class SerializeField : Attribute { }
	public class HideInInspector : Attribute { }
	public class DisallowMultipleComponent : Attribute { }
	public class ExecuteInEditMode : Attribute { }

	public class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) { }
	}

	public class CreateAssetMenuAttribute : Attribute {
		public string menuName { get; set; }
	}
}

namespace UnityEngine.Serialization {
	public class FormerlySerializedAsAttribute : Attribute {
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}

namespace UnityEngine.Profiling {
	public static class Profiler { }

	public class Recorder { }

	public class CustomSampler {
		public string name { get; private set; }

		public static CustomSampler Create(string name) { return new CustomSampler { name = name }; }
		public Recorder GetRecorder() { return new Recorder(); }
	}
}
