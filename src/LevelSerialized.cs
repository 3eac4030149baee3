using UnityEngine;

/// <summary>
/// An object the LevelSerializer saves and restores: registers itself while enabled and keeps its
/// transform under the key root it is given.
/// </summary>
public class LevelSerialized : MonoBehaviour
{
  void OnEnable()
  {
    Messenger<string, int>.AddListener(gameObject, "SaveToString", OnSaveToString);
    Messenger<string, int>.AddListener(gameObject, "LoadFromString", OnLoadFromString);
    Messenger<GameObject>.AddListener(gameObject, "GetCreationPrefab", OnGetCreationPrefab);
    LevelSerialized self = this;
    Messenger<LevelSerialized>.BroadcastToAllListeners("RegisterSerialized", ref self);
  }
  void OnDisable()
  {
    Messenger<string, int>.RemoveListener(gameObject, "SaveToString", OnSaveToString);
    Messenger<string, int>.RemoveListener(gameObject, "LoadFromString", OnLoadFromString);
    Messenger<GameObject>.RemoveListener(gameObject, "GetCreationPrefab", OnGetCreationPrefab);
    LevelSerialized self = this;
    Messenger<LevelSerialized>.BroadcastToAllListeners("UnRegisterSerialized", ref self);
  }
  /// <summary>
  /// Position, raw rotation and scale go under KeyRoot,0 to KeyRoot,9.
  /// </summary>
  void OnSaveToString(ref string KeyRoot, ref int Version)
  {
    Vector3 p = transform.position;
    Quaternion r = transform.rotation;
    Vector3 s = transform.localScale;
    float[] values = { p.x, p.y, p.z, r.x, r.y, r.z, r.w, s.x, s.y, s.z };
    for (int i = 0; i < values.Length; ++i)
    {
      PlayerPrefs.SetFloat(KeyRoot + "," + i, values[i]);
    }
  }
  void OnLoadFromString(ref string KeyRoot, ref int Version)
  {
    float[] v = new float[10];
    for (int i = 0; i < v.Length; ++i)
    {
      v[i] = PlayerPrefs.GetFloat(KeyRoot + "," + i, 0f);
    }
    transform.position = new Vector3(v[0], v[1], v[2]);
    transform.rotation = new Quaternion(v[3], v[4], v[5], v[6]);
    transform.localScale = new Vector3(v[7], v[8], v[9]);
  }
  /// <summary>
  /// Answers with the prefab this instance was made from, when it knows it through a PrefabPointer.
  /// </summary>
  void OnGetCreationPrefab(ref GameObject Prefab)
  {
    PrefabPointer pointer = GetComponent<PrefabPointer>();
    if (null != pointer)
    {
      Prefab = pointer.m_Prefab;
    }
  }
}
