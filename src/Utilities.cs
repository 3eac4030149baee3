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
	/// True when the point projects onto segment AB, comparing only the axes asked for; a and b on the
	/// same spot give false. Example: point (5,1,0) lies between (0,0,0) and (10,0,0) on x and y.
	/// </summary>
	public static bool IsPointBetweenAB(Vector3 point, Vector3 a, Vector3 b, bool useX, bool useY, bool useZ, bool inclusive)
	{
		Vector3 ab = b - a;
		Vector3 ap = point - a;
		float dot = (useX ? ab.x * ap.x : 0f) + (useY ? ab.y * ap.y : 0f) + (useZ ? ab.z * ap.z : 0f);
		float lengthSquared = (useX ? ab.x * ab.x : 0f) + (useY ? ab.y * ab.y : 0f) + (useZ ? ab.z * ab.z : 0f);
		if (lengthSquared <= 0f)
		{
			return false;
		}

		float t = dot / lengthSquared;
		return inclusive ? (t >= 0f && t <= 1f) : (t > 0f && t < 1f);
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
