/*
 * Drives one city block's spawning and void state. Entering the activator layer tells this
 * object's spawner to spawn, while leaving the culler layer or the end of the game tells it to
 * cull. Original spawnables reported here raise a building count and destroyed buildings lower it.
 * When the count is zero or below, after a destruction or when the horse enters the active block,
 * the block is voided once and announced to all listeners with its surface area.
 */
using UnityEngine;

public class CityBlock : MonoBehaviour {
	/// <summary>
	/// True from an activator entry until a cull; blocks repeated spawn requests and enables void
	/// checks when the horse enters.
	/// </summary>
	private bool isSpawnerActive;
	private SpawnerBatchByNodes mySpawner;
	/// <summary>
	/// Spawnables reported on this object minus destroyed buildings; set to zero when phase 1
	/// starts.
	/// </summary>
	private int numberOfSpawnedBuildings;
	private Voidable myVoidable;
	private bool gameStarted;
	
	void Awake() {
		mySpawner = GetComponent<SpawnerBatchByNodes>();
		myVoidable = GetComponent<Voidable>();
	}
	
	void OnEnable() {
		Messenger.AddListener(gameObject, MsgKeys.StartGamePhase1, OnStartGamePhase1);
		Messenger.AddListener(gameObject, MsgKeys.EndGame, OnEndGame);
		Messenger<Spawnable>.AddListener(gameObject, MsgKeys.SpawnedOriginalSpawnable, OnSpawnedOriginalSpawnable);
		Messenger<Building>.AddListener(gameObject, MsgKeys.BuildingDestroyed, OnBuildingDestroyed);
	}
	
	void OnDisable() {
		Messenger.RemoveListener(gameObject, MsgKeys.StartGamePhase1, OnStartGamePhase1);
		Messenger.RemoveListener(gameObject, MsgKeys.EndGame, OnEndGame);
		Messenger<Spawnable>.RemoveListener(gameObject, MsgKeys.SpawnedOriginalSpawnable, OnSpawnedOriginalSpawnable);
		Messenger<Building>.RemoveListener(gameObject, MsgKeys.BuildingDestroyed, OnBuildingDestroyed);
	}
	
	/// <summary>
	/// While the block is active, a horse entering a block with no buildings left voids it
	/// immediately.
	/// </summary>
	void OnTriggerEnter (Collider other) {
		if(Utilities.IsInLayerMask(other.gameObject, GameManager.instance.layerSpawnablesActivator) && ! isSpawnerActive) {
			isSpawnerActive = true;
			Messenger.Broadcast(gameObject, MsgKeys.DoSpawn);
		}
		else {
			if(isSpawnerActive && Utilities.IsInLayerMask(other.gameObject, GameManager.instance.layerHorse)) {
				CheckForVoidOpening();
			}
		}
	}
	
	void OnTriggerExit(Collider other) {
		if(Utilities.IsInLayerMask(other.gameObject, GameManager.instance.layerSpawnablesCuller)) {
			isSpawnerActive = false;
			
			Messenger.Broadcast(gameObject, MsgKeys.DoCull);		
		}
	}

	/// <summary>
	/// Clears the void state on this object's listeners before the count starts again.
	/// </summary>
	void OnStartGamePhase1() {
		bool newVoidState = false;
		Messenger<bool>.Broadcast(gameObject, MsgKeys.SetVoidState, ref newVoidState);
		numberOfSpawnedBuildings = 0;
	}
	
	void OnEndGame() {
		gameStarted = false;
		isSpawnerActive = false;
		Messenger.Broadcast(gameObject, MsgKeys.DoCull);
	}
	
	void OnSpawnedOriginalSpawnable(ref Spawnable newSpawn) {
		numberOfSpawnedBuildings++;
	}
	
	void OnBuildingDestroyed(ref Building destroyedBuilding) {
		numberOfSpawnedBuildings--;
		CheckForVoidOpening();
	}
	
	/// <summary>
	/// Voids only when no buildings remain and the block isn't already void, so CityBlockVoided is
	/// sent once per void. A missing Voidable is logged instead.
	/// </summary>
	void CheckForVoidOpening() {
		if(numberOfSpawnedBuildings <= 0) {
			if(null == myVoidable) {
				Debug.LogError("CityBlock " + gameObject.name + " is missing a Voidable component!");
			}
			else {
				if(myVoidable.isVoid) {
					return;
				}
				
				bool newVoidState = true;
				Messenger<bool>.Broadcast(gameObject, MsgKeys.SetVoidState, ref newVoidState);

				CityBlock cityBlock = this;
				float surfaceArea = myVoidable.GetSurfaceArea();
				Messenger<float, CityBlock>.BroadcastToAllListeners(MsgKeys.CityBlockVoided, ref surfaceArea, ref cityBlock);
			}
		}
	}
}
