/*
 * Records which prefab an object came from; Is treats two pointers as the same when their prefabs
 * share an instance ID.
 */
using UnityEngine;

public class PrefabPointer : MonoBehaviour 
{
    public GameObject m_Prefab;

    public void SetPrefab(GameObject Prefab)
    {
        m_Prefab = Prefab; 
    }

    public int GetPrefabInstanceID()
    {
        return m_Prefab.GetInstanceID();
    }

    public string GetPrefabName()
    {
        return m_Prefab.name;
    }

    public bool Is(PrefabPointer TestPrefabPointer)
    {
        return GetPrefabInstanceID() == TestPrefabPointer.GetPrefabInstanceID();
    }
}
