// Stand-in for the Unity engine: Random, Debug, PlayerPrefs, Application, Screen, Input, Resources and the attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Random
	{
		/// <summary>
		/// Every run draws the same sequence from this fixed seed, whereas Unity seeds its
		/// generator randomly at startup.
		/// </summary>
		const int Seed = 12345;
		static System.Random rng = new System.Random(Seed);
		internal static void Reseed() { rng = new System.Random(Seed); }
		public static int Range(int min, int max) { return min == max ? min : min < max ? rng.Next(min, max) : rng.Next(max + 1, min + 1); }
		public static float Range(float min, float max) { return min + (max - min) * (float)(rng.Next(16777217) / 16777216.0); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		/// <summary>
		/// Draws nothing here, while Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
	}

	// Values persist in FilePath as "key=int:5" / "key=float:0.5" lines, written on every set.
	public static class PlayerPrefs
	{
		static string path, loadedFrom;
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static string FilePath
		{
			get { return path ?? Path.Combine(Environment.GetEnvironmentVariable("GAME_SAVE_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), "saves"), "PlayerPrefs.txt"); }
			set { path = value; }
		}

		public static int GetInt(string key, int defaultValue = 0) { object v; return Load().TryGetValue(key, out v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { object v; return Load().TryGetValue(key, out v) && v is float f ? f : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }

		static Dictionary<string, object> Load()
		{
			if (loadedFrom == FilePath) return values;
			loadedFrom = FilePath;
			values.Clear();
			if (File.Exists(loadedFrom))
				foreach (var line in File.ReadAllLines(loadedFrom))
				{
					int eq = line.LastIndexOf('='), colon = line.IndexOf(':', eq + 1);
					if (eq < 0 || colon < 0) continue;
					string key = line.Substring(0, eq), type = line.Substring(eq + 1, colon - eq - 1), text = line.Substring(colon + 1);
					int i; float f;
					if (type == "int" && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) values[key] = i;
					else if (type == "float" && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) values[key] = f;
				}
			return values;
		}

		/// <summary>
		/// Each set rewrites the whole file at once here, whereas Unity keeps changes in memory
		/// until PlayerPrefs.Save is called or the application quits.
		/// </summary>
		static void Set(string key, object value)
		{
			Load()[key] = value;
			var lines = new List<string>();
			foreach (var p in values)
				lines.Add(p.Key + "=" + (p.Value is int ? "int:" : "float:") + ((IFormattable)p.Value).ToString(null, CultureInfo.InvariantCulture));
			var dir = Path.GetDirectoryName(Path.GetFullPath(loadedFrom));
			Directory.CreateDirectory(dir);
			File.WriteAllLines(loadedFrom, lines);
		}
	}

	public static class Application
	{
		public static bool runInBackground { get; set; }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 720 here, while Unity reports the actual screen or window size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}

	public static class Input
	{
		// Set by the host (the device turned).
		public static DeviceOrientation deviceOrientation { get; set; }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	// Reads <app dir>/Resources/<name>.<any extension> (or the bare name) into a TextAsset.
	public static class Resources
	{
		public static Object Load(string name)
		{
			var dir = Path.Combine(AppContext.BaseDirectory, "Resources");
			var file = Path.Combine(dir, name);
			if (!File.Exists(file))
			{
				var found = Directory.Exists(Path.GetDirectoryName(file)) ? Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileName(name) + ".*") : new string[0];
				if (found.Length == 0) return null;
				file = found[0];
			}
			return new TextAsset { name = Path.GetFileName(name), text = File.ReadAllText(file) };
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	/// <summary>
	/// The header, min and max arguments are dropped here, while Unity keeps them in public fields
	/// of the attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}
