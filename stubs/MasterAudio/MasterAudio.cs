// Stand-in for the audio manager plug-in: the sound calls the game makes. Nothing is heard and no sound
// lasts, so a group never has a voice playing.
using UnityEngine;

namespace DarkTonic.MasterAudio {
	public static class MasterAudio {
		public class AudioGroup {
			public int ActiveVoices { get { return 0; } }
		}

		public class AudioGroupInfo {
			public AudioGroup Group = new AudioGroup();
		}

		public static AudioGroupInfo GetGroupInfo(string sType) {
			return string.IsNullOrEmpty(sType) ? null : new AudioGroupInfo();
		}

		public static void PlaySound(string sType) { }
		public static void PlaySound3DAtVector3AndForget(string sType, Vector3 position) { }
		public static void PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans) { }
		public static void PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null) { }
		public static void StopAllOfSound(string sType) { }
		public static void FireCustomEvent(string customEventName, Transform originObject) { }
	}
}
