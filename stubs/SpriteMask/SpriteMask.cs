// Stand-in for the sprite masking plug-in: a mask component that holds its settings; nothing is drawn.
// Like the plug-in, it brings a renderer and mesh filter to its object when added.
using UnityEngine;

public class SpriteMask : MonoBehaviour {
	public enum Type { Rectangle, Custom }

	public Type type;
	public Vector2 size;
	public Vector2 pivot = new Vector2(0.5f, 0.5f);

	void Awake() {
		if (null == GetComponent<Renderer>()) gameObject.AddComponent<Renderer>();
		if (null == GetComponent<MeshFilter>()) gameObject.AddComponent<MeshFilter>();
	}

	public void updateSprites() { }
	public void update() { }
}
