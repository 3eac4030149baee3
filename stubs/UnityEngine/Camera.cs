// Stand-in for the Unity engine: cameras and frustum tests.
// A camera looks along +z from its transform's position (its rotation is ignored, as the game is top-down
// in x/y). Screen points are pixels from the bottom-left of Screen.width x Screen.height, with z the
// distance in front of the camera.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
		public Color backgroundColor;

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Host.AllObjects)
					if (go.activeInHierarchy && go.tag == "MainCamera")
						foreach (Camera c in go.GetComponents<Camera>())
							if (c.enabled) return c;
				return null;
			}
		}

		// Half width and height of the view at depth z.
		Vector2 Half(float z)
		{
			float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * z;
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 d = position - transform.position;
			Vector2 h = Half(d.z);
			return new Vector3((d.x / h.x + 1f) * Screen.width / 2f, (d.y / h.y + 1f) * Screen.height / 2f, d.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector2 h = Half(position.z);
			return transform.position + new Vector3((position.x * 2f / Screen.width - 1f) * h.x, (position.y * 2f / Screen.height - 1f) * h.y, position.z);
		}
	}

	public static class GeometryUtility
	{
		// Left, right, bottom, top, near, far; normals point into the view.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Vector3 p = camera.transform.position;
			Plane[] planes = new Plane[6];
			if (camera.orthographic)
			{
				Vector2 h = new Vector2(camera.orthographicSize * camera.aspect, camera.orthographicSize);
				planes[0] = new Plane(Vector3.right, p - Vector3.right * h.x);
				planes[1] = new Plane(Vector3.left, p + Vector3.right * h.x);
				planes[2] = new Plane(Vector3.up, p - Vector3.up * h.y);
				planes[3] = new Plane(Vector3.down, p + Vector3.up * h.y);
			}
			else
			{
				float t = Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2f), a = t * camera.aspect;
				planes[0] = new Plane(new Vector3(1f, 0f, a).normalized, p);
				planes[1] = new Plane(new Vector3(-1f, 0f, a).normalized, p);
				planes[2] = new Plane(new Vector3(0f, 1f, t).normalized, p);
				planes[3] = new Plane(new Vector3(0f, -1f, t).normalized, p);
			}
			planes[4] = new Plane(Vector3.forward, p + Vector3.forward * camera.nearClipPlane);
			planes[5] = new Plane(Vector3.back, p + Vector3.forward * camera.farClipPlane);
			return planes;
		}

		// False when the box lies wholly behind any plane.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane plane in planes)
			{
				Vector3 n = plane.normal, c = bounds.center, e = bounds.extents;
				if (plane.GetDistanceToPoint(c) + Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z < 0f) return false;
			}
			return true;
		}
	}
}
