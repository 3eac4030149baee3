using UnityEngine;

/// <summary>
/// Shared helpers; the GameObject ones are extension methods too, e.g. gameObject.IsInLayerMask(mask).
/// </summary>
public static class Utilities
{
	public static bool IsInLayerMask(this GameObject obj, LayerMask mask)
	{
		return 0 != (mask.value & (1 << obj.layer));
	}

	/// <summary>
	/// Sets the object and every descendant active or inactive, children first.
	/// </summary>
	public static void ActiveRecursively(Transform root, bool active)
	{
		foreach (Transform child in root)
		{
			ActiveRecursively(child, active);
		}
		root.gameObject.SetActive(active);
	}

	public static bool AreFloatsEqual(float a, float b)
	{
		return Mathf.Abs(a - b) < 0.00001f;
	}

	/// <summary>
	/// Draws an X of the given size centred on position, in the XY plane.
	/// </summary>
	public static void DebugDrawX(Vector3 position, Color color, float size, float duration = 0f)
	{
		float half = size * 0.5f;
		Debug.DrawLine(position + new Vector3(-half, -half, 0f), position + new Vector3(half, half, 0f), color, duration);
		Debug.DrawLine(position + new Vector3(-half, half, 0f), position + new Vector3(half, -half, 0f), color, duration);
	}

	/// <summary>
	/// True when, on each axis asked for, the point lies between A and B (inside the box they span).
	/// Example: (5,0,0) lies between (0,0,0) and (10,0,0) on x and y; (5,1,0) does not.
	/// </summary>
	public static bool IsPointBetweenAB(Vector3 point, Vector3 a, Vector3 b, bool useX, bool useY, bool useZ, bool inclusive)
	{
		return (!useX || IsBetween(point.x, a.x, b.x, inclusive))
			&& (!useY || IsBetween(point.y, a.y, b.y, inclusive))
			&& (!useZ || IsBetween(point.z, a.z, b.z, inclusive));
	}

	static bool IsBetween(float value, float a, float b, bool inclusive)
	{
		float min = Mathf.Min(a, b), max = Mathf.Max(a, b);
		return inclusive ? (value >= min && value <= max) : (value > min && value < max);
	}

	/// <summary>
	/// Instantiates the prefab and gives the instance a PrefabPointer to it.
	/// </summary>
	public static GameObject InstantiatePrefab(GameObject prefab)
	{
		GameObject instance = Object.Instantiate(prefab);
		PrefabPointer pointer = instance.GetComponent<PrefabPointer>();
		if (null == pointer)
		{
			pointer = instance.AddComponent<PrefabPointer>();
		}
		pointer.SetPrefab(prefab);
		return instance;
	}

	public static void Log(Object context, string message)
	{
		Debug.Log(((null != context) ? context.name : "null") + ": " + message);
	}

	/// <summary>
	/// Screen position of a world point, measured from the screen centre, for a UI element anchored at
	/// the centre of a screen-space canvas.
	/// </summary>
	public static Vector2 ConvertGameObjectPositionToRectTransformAnchoredPosition(Vector3 worldPosition)
	{
		Vector3 screenPoint = Camera.main.WorldToScreenPoint(worldPosition);
		return new Vector2(screenPoint.x - Screen.width * 0.5f, screenPoint.y - Screen.height * 0.5f);
	}
}
