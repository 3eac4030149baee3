// Stand-in for the multiple-tags plug-in: an object has its engine tag plus the tags listed in its
// MultiTags component.
using System.Collections.Generic;
using UnityEngine;

public class MultiTags : MonoBehaviour {
	public List<string> tags = new List<string>();

	internal override void OnCloned() { tags = new List<string>(tags); }
}

public static class MultiTagsHelperMethods {
	public static bool HasTag(this GameObject gameObject, string tag) {
		if (null == gameObject) return false;
		if (gameObject.tag == tag) return true;
		MultiTags mt = gameObject.GetComponent<MultiTags>();
		return null != mt && null != mt.tags && mt.tags.Contains(tag);
	}
}
