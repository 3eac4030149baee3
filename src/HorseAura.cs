/*
 * Relays trigger enter and stay events from this collider to the horse that GameManager returns,
 * so this collider can damage it too.
 */
using UnityEngine;

public class HorseAura : MonoBehaviour
{
    Horse myHorse;

	void Start()
	{
        myHorse = GameManager.instance.GetTheHorse();
	}

    void OnTriggerEnter( Collider other )
    {
        if (null != myHorse)
            myHorse.OnTriggerEnter( other );
    }

    void OnTriggerStay( Collider other )
    {
        if (null != myHorse)
            myHorse.OnTriggerStay( other );
    }
}
