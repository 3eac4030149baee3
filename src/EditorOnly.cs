/*
 * Destroys its whole game object the moment Awake runs, unconditionally.
 */
using UnityEngine;

public class EditorOnly : MonoBehaviour
{
  public void Awake()
  {
    GameObject.Destroy(gameObject);
  }
}
