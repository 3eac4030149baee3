using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns one object per child SpawnNode, remembering each node's first scale and colour so later
/// batches rebuild the same layout.
/// </summary>
public class SpawnerBatchByNodes : SpawnerBatch
{
    private List<SpawnNode> spawnNodes;
    public float chanceToSkipNode = 0.2f;

    /// <summary>
    /// Only direct children carrying a SpawnNode are collected, once, in Awake; nodes added later
    /// are never used.
    /// </summary>
    protected virtual void Awake()
    {
        spawnNodes = new List<SpawnNode>( transform.childCount );
        foreach( Transform child in transform )
        {
            SpawnNode node = child.GetComponent<SpawnNode>();
            if( null != node )
            {
                spawnNodes.Add( node );
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Messenger.AddListener( gameObject, MsgKeys.DoCull, DoCull );
        Messenger<bool>.AddListener( gameObject, MsgKeys.SetVoidState, OnSetVoidState );
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Messenger.RemoveListener( gameObject, MsgKeys.DoCull, DoCull );
        Messenger<bool>.RemoveListener( gameObject, MsgKeys.SetVoidState, OnSetVoidState );
    }

    protected override void OnStartGamePhase1()
    {
        base.OnStartGamePhase1();

        foreach( SpawnNode node in spawnNodes )
        {
            node.Reset();
        }
    }


    /// <summary>
    /// Spawning is turned off while the void state is on.
    /// </summary>
    protected void OnSetVoidState( ref bool newVoidState )
    {
        SetSpawningEnabled( !newVoidState );
    }


    public void DoCull()
    {
        // remove all spawnables
        foreach( SpawnNode node in spawnNodes )
        {
            node.Cull();
        }
    }

    protected override bool SpawnBatch()
    {
        if( DebugManager.instance.disableBuildingSpawns )
        {
            return false;
        }

        bool spawned = false;
        foreach( SpawnNode node in spawnNodes )
        {
            // if node already has something cached, use the same settings
            if( node.HasSpawnedOnce() )
            {
                // Nodes that were skipped or killed never spawn again until reset.
                if( node.HasACachedSpawn() && node.IsAlive() )
                {
                    Spawnable construct = SpawnAtPosition( node.transform.position, node.sortOrder );
                    if( null != construct )
                    {
                        SpawnNode hack = node;
                        // Cachespawns make this set unecessary, not to mention draws them off to the left
                        // Although, may still be required for the lumberPieces, I had to make Build and respawn methods
                        // For Lumber, which very suspiciously use that same code to respawn themselves
                        Messenger<SpawnNode>.Broadcast( construct.gameObject, MsgKeys.SetSpawnNode, ref hack );
                        // The cached scale and colour replace the random ones applied in
                        // SpawnAtPosition.
                        construct.transform.localScale = node.GetCachedScale();
                        Color cachedColor = node.GetCachedColor();
                        Messenger<Color>.Broadcast( construct.gameObject, MsgKeys.ApplyColor, ref cachedColor );
                        node.SetRecycledSpawnable( construct );
                        spawned = true;
                    }
                }
            }
            // if node hasnt had been set, we would use this opportunity
            else
            {
                Spawnable newSpawn = null;
                if( false == ShouldSkipNode() )
                {
                    newSpawn = SpawnAtPosition( node.transform.position, node.sortOrder );
                    if( null != newSpawn )
                    {
                        SpawnNode hack = node;
                        Messenger<SpawnNode>.Broadcast( newSpawn.gameObject, MsgKeys.SetSpawnNode, ref hack );
                        Messenger<Spawnable>.Broadcast( gameObject, MsgKeys.SpawnedOriginalSpawnable, ref newSpawn );
                    }
                }

                // cache it
                node.SetOriginalSpawnable( newSpawn );
                spawned = true; // This counts for when the node is skipped too
            }
        }
        return spawned;
    }

    private bool ShouldSkipNode()
    {
        // With a chance of 0.2, about one node in five stays empty.
        if( chanceToSkipNode > 0f && UnityEngine.Random.Range( 0f, 1f ) < chanceToSkipNode )
        {
            return true;
        }
        return false;
    }
}
