// Stand-in for the Unity engine: renderers, sprites, materials and meshes. They hold what they are given;
// nothing is drawn.
namespace UnityEngine
{
	public class Sprite : Object { }
	public class Material : Object { }
	public class MeshFilter : Component { }

	public class Renderer : Component
	{
		public bool enabled = true;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public Material sharedMaterial;
	}

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
		public Sprite sprite;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];
		public void SetVertexCount(int count) => System.Array.Resize(ref positions, count);
		public void SetPosition(int index, Vector3 position) => positions[index] = position;
		internal override void OnCloned() => positions = (Vector3[])positions.Clone();
	}
}
