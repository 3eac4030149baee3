using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows dynamically spawned sprite masks for a single frame each, at most maxSpriteMasksAtOnce per
/// frame, then disables them.
/// </summary>
public class SpriteMaskManager : MonoBehaviour
{
    private Queue<SpriteMask> queuedMasksToFlashUpdate;
    private Queue<SpriteMask> queuedMasksToDisable;
    public int maxSpriteMasksAtOnce = 30;

    void Awake()
    {
        queuedMasksToFlashUpdate = new Queue<SpriteMask>();
        queuedMasksToDisable = new Queue<SpriteMask>();
    }

    void OnEnable()
    {
        Messenger<SpriteMask>.AddListener( gameObject, MsgKeys.SpriteMaskSpawned, OnSpriteMaskSpawned );
    }

    void OnDisable()
    {
        Messenger<SpriteMask>.RemoveListener( gameObject, MsgKeys.SpriteMaskSpawned, OnSpriteMaskSpawned );
    }

    void Update()
    {
        // disable any already updated masks
        foreach( SpriteMask mask in queuedMasksToDisable )
        {
            if( null != mask )
            {
                mask.enabled = false;
            }
        }
        queuedMasksToDisable.Clear();

        // set a number of masks to flash their assigned spriterenderer, then queue it up for disabling 
        for( int i = 0; 0 < queuedMasksToFlashUpdate.Count &&
            i < maxSpriteMasksAtOnce; i++ )
        {
            SpriteMask mask = queuedMasksToFlashUpdate.Dequeue();
            if( null != mask )
            {
                // enable self, update etc need to be in this frame
                mask.enabled = true;
                mask.update();

                // enable renderers, they need to be visable this frame but will be disabled next
                mask.GetComponent<Renderer>().enabled = true;
                foreach( SpriteRenderer renderer in mask.GetComponentsInChildren<SpriteRenderer>() )
                {
                    renderer.enabled = true;
                }

                queuedMasksToDisable.Enqueue( mask );
            }
        }
    }

    /// <summary>
    /// Hides the mask's renderers at once and queues it to be shown later.
    /// </summary>
    private void OnSpriteMaskSpawned( ref SpriteMask mask )
    {
        // Objects with dynamically spawned spritemasks can have them immediately disabled
        if( null != mask )
        {
            mask.GetComponent<Renderer>().enabled = false;
            foreach( SpriteRenderer renderer in mask.GetComponentsInChildren<SpriteRenderer>() )
            {
                renderer.enabled = false;
            }

            queuedMasksToFlashUpdate.Enqueue( mask );
        }
    }

}
