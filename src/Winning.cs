using UnityEngine;


//===========================================================================================================================================================================
// Winning:  Contains all the things that the BALL/PLAYER does when they reach the target.
//===========================================================================================================================================================================
public class Winning : MonoBehaviour
{

    public BasicEffect m_WinEffect;
    public Vector3 m_CameraOffset;
     
    void OnEnable()
    {
        // Regsiter the listener when the parent or this game object is enabled
        // Registering an event in OnEnable and then unregisering that event in OnDisable
        // is a good practice to ensure that you don't have dangling listeners
        // that null reference exception when the registered object is destroyed.
        Messenger.AddListener(gameObject, "Success", OnSuccess);
    }
    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "Success", OnSuccess);
    }

    void OnSuccess()
    {
        // Clears any rotation before the effect plays on this object.
        transform.rotation = Quaternion.identity;

        if (null != m_WinEffect)
        {
            BasicEffect.PlayEffect(gameObject, m_WinEffect);
        }

        // manage camera.
        Vector3 position = transform.position + m_CameraOffset;
        // X and y follow this object plus the offset. Depth keeps the camera's current z plus the
        // offset z instead. Object (3,4,0), offset (0,1,-2) and camera z -10 give (3,5,-12).
        position.z = Camera.main.transform.position.z + m_CameraOffset.z;
        Messenger<Vector3>.BroadcastToAllListeners("CenterCamera", ref position);
    }

}
