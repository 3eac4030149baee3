/*
 * Answers the BlocksPlayer query on this object by writing its inspector flag into the caller's
 * ref bool, but only while the component is enabled.
 */
using UnityEngine;
using System.Xml.Serialization;

public class BlockPlayerMovementListener : MonoBehaviour
{
    public bool blocksPlayerMovement = true;

    protected virtual void OnEnable() {
        Messenger<bool>.AddListener(gameObject, MsgKeys.BlocksPlayer, OnBlocksPlayer);
    }

    protected virtual void OnDisable() {
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.BlocksPlayer, OnBlocksPlayer);
    }

    protected void OnBlocksPlayer(ref bool doesBlockPlayer) {
        doesBlockPlayer = blocksPlayerMovement;
    }

}
