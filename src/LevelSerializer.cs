/*
 * Saves and restores a level's registered objects and chosen global values in PlayerPrefs. Objects
 * join or leave a list through RegisterSerialized and UnRegisterSerialized messages; Save runs on
 * SaveGameState and, when m_DoAutoSave is set, on disable. Start first fetches a per-level key
 * prefix by message, then Load recreates each saved object from m_PrefabList, lets it read its own
 * data under a key root, and pushes stored global values back through Set messages.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Keeps track of all objects of LevelSerialized type within the scene, as well as being responsible for level save and load
/// </summary>
public class LevelSerializer : MonoBehaviour
{
  void Start()
  {
    // Listeners may fill the prefix by ref; without one, every level uses the same keys.
    Messenger<string>.BroadcastToAllListeners("GetLevelPrefix", ref m_LevelPrefix);
    if (m_LevelPrefix.Length <= 0)
    {
      Debug.Log("Unset Level Prefix, collision may occur");
    }
  
    Load();
  }

  void OnEnable()
  {
    Messenger.AddListener(gameObject, "SaveGameState", Save);
    Messenger<LevelSerialized>.AddListener(gameObject, "RegisterSerialized", OnRegisterSerialized);  
    Messenger<LevelSerialized>.AddListener(gameObject, "UnRegisterSerialized", OnUnRegisterSerialized);
  }
  void OnDisable()
  {
     Messenger.RemoveListener(gameObject, "SaveGameState", Save);
    Messenger<LevelSerialized>.RemoveListener(gameObject, "RegisterSerialized", OnRegisterSerialized);
    Messenger<LevelSerialized>.RemoveListener(gameObject, "UnRegisterSerialized", OnUnRegisterSerialized);

    if (m_DoAutoSave)
    {
      Save();
    }
  }

  void Load()
  {
    // Saves with no stored version load as version 1.
    int ver = PlayerPrefs.GetInt(m_VersionKey, 1);
    int loadedObjects = PlayerPrefs.GetInt(m_LevelPrefix + m_NumObjectsKey, 0);
    
    // Key layout for prefix L3 and object 2: the count under L3NumObjs, the prefab index under
    // L3pf2, and the object's data under the root L3,2.
    for (int i = 0; i < loadedObjects; ++i)
    {
      int prefabIndex = PlayerPrefs.GetInt(m_LevelPrefix + m_PrefabIndexKey + i, -1);
      // Missing entries read -1 and are skipped, as are indices past the end of a shortened list.
      if (prefabIndex >=0 && prefabIndex < m_PrefabList.Length)
      {
        string keyRoot = m_LevelPrefix + "," + i;
        Messenger<string, int>.Broadcast(Utilities.InstantiatePrefab(m_PrefabList[prefabIndex]), "LoadFromString", ref keyRoot, ref ver);
      }
    }
    foreach (string field in m_GlobalMessageFields)
    {
      // NaN marks an absent value; e.g. field Score is read from L3,Score and sent as SetScore.
      float val = PlayerPrefs.GetFloat(m_LevelPrefix + "," + field, float.NaN);
      if (!float.IsNaN(val))
      {
        Messenger<float>.BroadcastToAllListeners("Set"+field, ref val);
      }
    }
  }
  private int GetPrefabIndexFromObject(GameObject SearchObject)
  {
    // Starts as the object itself; a GetCreationPrefab listener can swap in its source prefab for
    // the reference comparison below.
    GameObject proto = SearchObject;
    Messenger<GameObject>.Broadcast(SearchObject, "GetCreationPrefab", ref proto);
    for (int i = 0 ; i < m_PrefabList.Length; ++i)
    {
      if( m_PrefabList[i] == proto )
      {
        return i;
      }
    }
    Utilities.Log(proto, "GetPrefabIndexFromObject couldn't find object in LevelSerializer, please inspect it");
    return -1;
  }
  void Save()
  {
    PlayerPrefs.SetInt(m_VersionKey, m_Version);
    int NumObjects = m_RegisteredObjects.Count;
    // Only this count bounds Load, so entries left from a larger earlier save stay in PlayerPrefs
    // but are not read.
    PlayerPrefs.SetInt(m_LevelPrefix + m_NumObjectsKey, NumObjects);

    for (int i = 0; i < NumObjects; ++i)
    {
      GameObject iter = m_RegisteredObjects[i] as GameObject;

      int prefabIndex = GetPrefabIndexFromObject(iter);
      // When no prefab matched, -1 is stored here and Load skips that entry.
      PlayerPrefs.SetInt(m_LevelPrefix + m_PrefabIndexKey + i, prefabIndex);
      
      string keyRoot = m_LevelPrefix + "," + i;
      Messenger<string, int>.Broadcast(iter, "SaveToString", ref keyRoot, ref m_Version);
    }
    foreach (string field in m_GlobalMessageFields)
    {
      // If no Get listener answers, the value stays NaN and the previously stored value is kept.
      float val = float.NaN;
      Messenger<float>.BroadcastToAllListeners("Get" + field, ref val);
      if( !float.IsNaN(val) )
      {
        PlayerPrefs.SetFloat(m_LevelPrefix + "," + field , val);
      }
    }
  }
  void OnRegisterSerialized(ref LevelSerialized RegisteredObject)
  {
      m_RegisteredObjects.Add(RegisteredObject.gameObject);
  }
  void OnUnRegisterSerialized(ref LevelSerialized RegisteredObject)
  {
      m_RegisteredObjects.Remove(RegisteredObject.gameObject);
  }
    public bool m_DoAutoSave = true;
    /// <summary>
    /// Saved indices point into this array, so reordering or removing entries changes what existing
    /// saves load.
    /// </summary>
    public GameObject[] m_PrefabList = null;    // all objects that can be created  should be in here as it is used on load to generate the requested object
    string m_LevelPrefix = "";
    const string m_VersionKey = "LvlSrlVer";
    int m_Version = 1;
    const string m_NumObjectsKey = "NumObjs";   // how many objects are in the save file
    const string m_PrefabIndexKey = "pf";       // this is the index or the prefab list
    public string[] m_GlobalMessageFields;
    /// <summary>
    /// Holds GameObjects compared by reference; Remove drops only the first match.
    /// </summary>
    System.Collections.ArrayList m_RegisteredObjects = new System.Collections.ArrayList();
}
