/*
 * Global frame-rate settings; BasicEffectPriority reads m_NeedToPrioritize at Awake.
 */
using UnityEngine;

public static class _FPS
{
	public static float m_FPS_Threshold = 15.0f;
	public static float m_Current_FPS = 0.0f;
	public static bool m_NeedToPrioritize = true;
}
