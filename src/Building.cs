/*
 * Handles a destructible building that the horse damages. Horse trigger contacts deal damage
 * through the Spawnable, limited by a cooldown timer that also drives a color flash, and reaching
 * zero health starts the collapse. The collapse broadcasts BuildingCollapse to all listeners,
 * enables or builds a sprite mask, plays effects, audio and the Collapsing animation, and sends
 * BuildingDestroyed to the spawning object. A later Finished message on this object schedules soul
 * releases and Despawn through Invoke, and Despawn removes any dynamic mask and restores the
 * cached materials. Spawn, color, scale and sort-order messages reset or restyle the building
 * between uses.
 */
using UnityEngine;
using SmoothMoves;
using DarkTonic.MasterAudio;

public class Building : MonoBehaviour
{
	[Header("Game Values")]
	public float propertyValue;
	public bool isLandmark;
	public string landmarkName;
	/// <summary>
	/// Cooldown length in seconds between hits that OnTriggerStay can deal.
	/// </summary>
	private float timeBeforeDamageAllowedAgain = 1f;
	/// <summary>
	/// Null means a trigger entry may deal damage; non-null means a hit has landed, so only
	/// OnTriggerStay deals damage, once the timer has elapsed. Update also reads it to drive the
	/// flash color.
	/// </summary>
	private Timer timerDamageAllowed;
	private float totalDelayRelease; // how long till it's time to dismiss.

    [Header("Rendering")]
	public bool changeColorEveryRespawn;
	public SpriteRenderer spriteExtra;
    public SpriteRenderer spriteBG;
	public SpriteRenderer spriteLights;
	public BasicEffect FXBuildingHitPrefab;
	public BasicEffect FXBuildingCollapsePrefab;
	/// <summary>
	/// Set when the collapse starts and cleared by OnSpawn; both trigger handlers ignore the horse
	/// while it is true.
	/// </summary>
	private bool isCollapsing;

	private Spawnable mySpawnable;
	private DynamicColor myDynamicColor;
	/// <summary>
	/// Background color recorded on the first hit; the damage flash fades toward it and holds it
	/// once the cooldown elapses.
	/// </summary>
	private Color undamagedColor;
	/// <summary>
	/// Scale captured in Awake, so OnMultiplyScale scales from this value and repeated messages
	/// don't compound.
	/// </summary>
	private Vector3 originalScale;
	private Animator animCollapse;

    [Header("Souls")]
    public int maxSouls = 1;
    public int minSouls = 1;
    public float delayBetweenSoulReleases = 0.1f;
    public float randomSoulOffsetX = 3f;
    public float randomSoulOffsetY = 2f;

    [Header("Mask")]
	public bool useDynamicMask;
	public Vector2 spriteMaskSize;
	public Vector2 spriteMaskPivot = new Vector2(0.5f, 1f);
	public int spriteMaskSortingLayerOrder;
	private const int sortingOrderFactor = 3; // bg, lights, mask
	private SpriteMask mySpriteMask;
	private Renderer mySpriteMaskRenderer;		
	private MeshFilter mySpriteMaskMeshFilter;

	private Material myOriginalMaterialBG;
	private Material myOriginalMaterialLights;
	private Material myOriginalMaterialExtra;

    [Header("Scrapbook Settings")]
	public float lightsRectPosX;
	public float lightsRectPosY;
	public float lightsRectWidth;
	public float lightsRectHeight;

	private Transform thisTransform;
	
	void Awake() {
		thisTransform = transform;
		mySpawnable = GetComponent<Spawnable>();
		mySpriteMask = GetComponent<SpriteMask>();
		mySpriteMaskRenderer = GetComponent<Renderer>();
		myDynamicColor = GetComponent<DynamicColor>();
        
        if (null != spriteBG) {
            animCollapse = spriteBG.gameObject.GetComponent<Animator>();
        }

		originalScale = transform.localScale;
	}

	/// <summary>
	/// Once a hit has started the timer, this advances it every frame and reapplies the flash
	/// color, which settles on undamagedColor after the timer elapses, until a fatal hit or OnSpawn
	/// sets the timer back to null.
	/// </summary>
	void Update() {
		if(timerDamageAllowed != null) {
			timerDamageAllowed.Update(Time.deltaTime);
			UpdateDamageColor();
		}
	}
	
	void OnEnable () {
		Messenger.AddListener(gameObject, MsgKeys.Spawn, OnSpawn);
		Messenger<Color>.AddListener(gameObject, MsgKeys.ApplyColor, OnApplyColor);
        Messenger<Color>.AddListener(gameObject, MsgKeys.GetColor, OnGetColor);
        Messenger<int>.AddListener(gameObject, MsgKeys.SetSortOrder, OnSetSortOrder);
		Messenger<GameObject>.AddListener(gameObject, MsgKeys.Finished, OnCollapseFinished);
        Messenger<Vector3>.AddListener(gameObject, MsgKeys.MultiplyScale, OnMultiplyScale);
    }

	void OnDisable() {
		Messenger.RemoveListener(gameObject, MsgKeys.Spawn, OnSpawn);
		Messenger<Color>.RemoveListener(gameObject, MsgKeys.ApplyColor, OnApplyColor);
        Messenger<Color>.RemoveListener(gameObject, MsgKeys.GetColor, OnGetColor);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.SetSortOrder, OnSetSortOrder);
		Messenger<GameObject>.RemoveListener(gameObject, MsgKeys.Finished, OnCollapseFinished);
		Messenger<Vector3>.RemoveListener(gameObject, MsgKeys.MultiplyScale, OnMultiplyScale);
	}

	/// <summary>
	/// Deals one hit of the horse's damagePerSecond only if no timer exists yet. Zero or less
	/// remaining health starts the collapse; otherwise it plays the hit effect, starts the cooldown
	/// and records the background color for the flash.
	/// </summary>
	void OnTriggerEnter(Collider other) {
		// did the horse collide with this building?
        if(Utilities.IsInLayerMask(other.gameObject, GameManager.instance.layerHorse) && !isCollapsing) {
			if(timerDamageAllowed == null) {
				// do damage to this building
				int damageOutput = GameManager.instance.GetTheHorse().damagePerSecond;
				if(mySpawnable.DoDamage(damageOutput) <= 0) {
					OnCollapseStart();
				}
				else {
					if(null != FXBuildingHitPrefab) {
						BasicEffect.PlayEffect(gameObject, FXBuildingHitPrefab, false);
					}
					timerDamageAllowed = new Timer(timeBeforeDamageAllowedAgain, false);
					if(null != spriteBG) {
						undamagedColor = spriteBG.color;
					}
				}
			}
		}
	}

	/// <summary>
	/// After the cooldown has elapsed, a horse still in contact deals another hit if it is moving
	/// or the collider is tagged EyeLaser. A surviving hit restarts the cooldown, and a fatal one
	/// starts the collapse.
	/// </summary>
	void OnTriggerStay(Collider other) {
		// did the horse collide with this building?
		if(Utilities.IsInLayerMask(other.gameObject, GameManager.instance.layerHorse) && !isCollapsing) {
			Horse horse = Horse.instance;
			if(timerDamageAllowed != null) {
				if(timerDamageAllowed.GetIsElapsed()) {
					if (horse.IsMoving() || other.gameObject.tag == "EyeLaser") {						
						// do damage to this building
						int damageOutput = GameManager.instance.GetTheHorse().damagePerSecond;
						if(mySpawnable.DoDamage(damageOutput) <= 0) {
							OnCollapseStart();
							// Clearing the timer stops Update from overwriting colors once the
							// building is collapsing.
							timerDamageAllowed = null;
						}
						else {
							if(null != FXBuildingHitPrefab) {
								BasicEffect.PlayEffect(gameObject, FXBuildingHitPrefab, false);
							}
							timerDamageAllowed.Reset();
						}
					}
				}
			}
		}	
	}

	/// <summary>
	/// Readies the building for a new use by clearing collapse and cooldown state, showing the
	/// lights again, returning the background animator to Idle and, if enabled, picking a new
	/// random color.
	/// </summary>
	void OnSpawn() {
		isCollapsing = false;
		timerDamageAllowed = null;
		if(! useDynamicMask && null != mySpriteMask) {
			// Only a static mask is announced here, because a dynamic mask is created later, when
			// the collapse starts.
			Messenger<SpriteMask>.BroadcastToAllListeners(MsgKeys.SpriteMaskSpawned, ref mySpriteMask);
		}
		
		if(null != spriteLights) {
			spriteLights.gameObject.SetActive(true);
		}
		
		if(null != spriteBG) {
			Animator theAnim = spriteBG.gameObject.GetComponent<Animator>();
			if(null != theAnim) {
				theAnim.Play("Idle");
			}
		}
		
		if(null != myDynamicColor && changeColorEveryRespawn) {
			myDynamicColor.ApplyDynamicColor();
		}
	}
	
	/// <summary>
	/// UpdateDamageColor also sends each frame of the flash through here.
	/// </summary>
	void OnApplyColor(ref Color newColor) {
		if(null != spriteBG) {
			spriteBG.color = newColor;
		}
	}

    /// <summary>
    /// Falls back to white when there is no background sprite, the same as GetColor.
    /// </summary>
    void OnGetColor(ref Color currentColor)
    {
        if (null != spriteBG) {
            currentColor = spriteBG.color;
        } else {
            currentColor = Color.white;
        }
    }

	/// <summary>
	/// Multiplies each axis by the Awake scale. For example, factor (1.2, 0.8, 1) on original (2,
	/// 3, 1) gives (2.4, 2.4, 1).
	/// </summary>
	void OnMultiplyScale(ref Vector3 scaleVarianceFactor) {
		Vector3 resultantScale;
		resultantScale.x = scaleVarianceFactor.x * originalScale.x;
		resultantScale.y = scaleVarianceFactor.y * originalScale.y;
		resultantScale.z = scaleVarianceFactor.z * originalScale.z;

		transform.localScale = resultantScale;
	}
	
	/// <summary>
	/// The trigger handlers check isCollapsing before calling this, and setting it first blocks
	/// further hits.
	/// </summary>
	void OnCollapseStart() {
		isCollapsing = true;

		// send msg to CameraController, achievements, etc
		Building thisBuilding = this;
		Messenger<Building>.BroadcastToAllListeners(MsgKeys.BuildingCollapse, ref thisBuilding);
		
		if(useDynamicMask) {			
			// Materials are cached before the mask is added so Despawn can restore them after
			// destroying the mask components.
			CacheOriginalSpriteMaterials();
			
			mySpriteMask = gameObject.AddComponent<SpriteMask>();
			mySpriteMask.type = SpriteMask.Type.Custom;
			mySpriteMask.size = spriteMaskSize;
			mySpriteMask.pivot = spriteMaskPivot;
			
			mySpriteMaskRenderer = GetComponent<Renderer>();
			if(null != mySpriteMaskRenderer) {
				// One below the base order that OnSetSortOrder stored, so the mask renderer sorts
				// just behind the base slot.
				mySpriteMaskRenderer.sortingOrder = spriteMaskSortingLayerOrder - 1;
				mySpriteMaskRenderer.sortingLayerName = "Buildings";
			}
			// Kept only so Despawn can destroy it along with the mask.
			mySpriteMaskMeshFilter = GetComponent<MeshFilter>();
			
			mySpriteMask.updateSprites();
		}
		else {
			if(null != mySpriteMask) {
				mySpriteMask.enabled = true;
			}
		}

		if(null != spriteLights) {
			spriteLights.gameObject.SetActive(false);
		}
		
		if(null != FXBuildingCollapsePrefab) {
			BasicEffect.PlayEffect(gameObject, FXBuildingCollapsePrefab, false);
		}

		if(isLandmark) {
			// Sound is picked in this order: landmark, then an object tagged tree, then the
			// generic building sound.
			MasterAudio.PlaySound3DAtTransformAndForget("Landmark Collapse", thisTransform);
		}
		else if (MultiTagsHelperMethods.HasTag(gameObject, "tree")) {
			MasterAudio.PlaySound3DAtTransformAndForget("Tree Collapse", thisTransform);
		}
		else {
			MasterAudio.PlaySound3DAtTransformAndForget("Building Collapse", thisTransform);
		}

		if(null != animCollapse) {
			animCollapse.Play("Collapsing");
		}
		
		if(isLandmark) {
			// A null or empty landmark name is not broadcast.
			if(null != landmarkName && landmarkName.Length > 0) {
				Messenger<string>.BroadcastToAllListeners(MsgKeys.LandmarkDestroyed, ref landmarkName);
			}
		}

		// Sent only to the spawning object; for example, CityBlock listens there to lower its
		// building count.
		if(null != mySpawnable.GetSpawningGameObject()) {
			Messenger<Building>.Broadcast(mySpawnable.GetSpawningGameObject(), MsgKeys.BuildingDestroyed, ref thisBuilding);
		}
	}

	/// <summary>
	/// Random.Range with int bounds excludes the maximum, so maxSouls + 1 lets maxSouls be drawn.
	/// Releases are staggered: 3 souls with a 0.1 s delay go at 0, 0.1 and 0.2 s, and Despawn runs
	/// at 0.3 s.
	/// </summary>
	void OnCollapseFinished(ref GameObject sender) {
		// spawn souls
		int numSouls = UnityEngine.Random.Range(minSouls, maxSouls + 1);
		totalDelayRelease = 0;
		for(int i = 0; i < numSouls; i++) {
			Invoke("ReleasePeep", totalDelayRelease);
			totalDelayRelease += delayBetweenSoulReleases;
		}

		// dismiss after transitions complete
		Invoke("Despawn", totalDelayRelease);
	}

	/// <summary>
	/// The base order is sortOrder times 3, and each renderer that is present takes the next order
	/// in mask, extra, background, lights sequence, with missing ones skipped. For example,
	/// sortOrder 4 with all four present gives 12, 13, 14, 15.
	/// </summary>
	void OnSetSortOrder(ref int sortOrder) {
		spriteMaskSortingLayerOrder = sortOrder * sortingOrderFactor;
		int i = 0;
		if(null != mySpriteMaskRenderer) {
			mySpriteMaskRenderer.sortingOrder = spriteMaskSortingLayerOrder + i++;
		}
		if(null != spriteExtra) {
			spriteExtra.sortingOrder = spriteMaskSortingLayerOrder + i++;
		}
		if(null != spriteBG) {
			spriteBG.sortingOrder = spriteMaskSortingLayerOrder + i++;
		}
		if(null != spriteLights) {
			spriteLights.sortingOrder = spriteMaskSortingLayerOrder + i++;
		}
	}
	
	public float GetPropertyValue()	{
		return this.propertyValue;
	}
	
	/* 
   	* Helpers
   	*/
	public void Despawn()	{
		if(null != mySpawnable) {
			mySpawnable.Despawn(false);
			SpawnNode spawnNode = mySpawnable.GetSpawnNode();
			if(null != spawnNode) {
				spawnNode.Kill();
			}
		}

		if(useDynamicMask) {
			Destroy(mySpriteMaskMeshFilter);
			Destroy(mySpriteMaskRenderer);
			Destroy(mySpriteMask);			
			RestoreCachedSpriteMaterials();
		}	
	}

    public Color GetColor()
    {
        if (null != spriteBG) {
            return spriteBG.color;
        } else {
            return Color.white;
        }
    }

	/// <summary>
	/// Records the shared material of each sprite that is present so RestoreCachedSpriteMaterials
	/// can reapply it.
	/// </summary>
	void CacheOriginalSpriteMaterials() {
        if (null != spriteBG) {
            myOriginalMaterialBG = spriteBG.sharedMaterial;
        }
		if(null != spriteLights) {
			myOriginalMaterialLights = spriteLights.sharedMaterial;
		}
		if(null != spriteExtra) {
			myOriginalMaterialExtra = spriteExtra.sharedMaterial;
		}
	}
	void RestoreCachedSpriteMaterials() {
        if (null != spriteBG) {
            spriteBG.sharedMaterial = myOriginalMaterialBG;
        }
		if(null != spriteLights) {
			spriteLights.sharedMaterial = myOriginalMaterialLights;
		}
		if(null != spriteExtra) {
			spriteExtra.sharedMaterial = myOriginalMaterialExtra;
		}
	}	

	/// <summary>
	/// Pool-spawns one peep at a random x offset within plus or minus randomSoulOffsetX and a y
	/// offset of zero to randomSoulOffsetY, so peeps appear only at or above the building's
	/// position.
	/// </summary>
	void ReleasePeep() {
		if(DebugManager.instance.disablePeepSpawns) {
			return;
		}

		Vector3 peepPosition = thisTransform.position;
		peepPosition.x += UnityEngine.Random.Range(-randomSoulOffsetX, randomSoulOffsetX);
		peepPosition.y += UnityEngine.Random.Range(0f, randomSoulOffsetY);
		PoolBoss.Spawn(GameManager.instance.peepPrefab.transform, peepPosition, GameManager.instance.peepPrefab.transform.localRotation);
	}	
	
	/// <summary>
	/// Fades from the flash color to undamagedColor as the cooldown progresses; for example, at 50%
	/// elapsed the color is halfway between the two.
	/// </summary>
	void UpdateDamageColor() {
		Color damageColor;
		if(! timerDamageAllowed.GetIsElapsed()) {
			damageColor = Color.Lerp(GUIManager.instance.colorDamageFlash, undamagedColor, timerDamageAllowed.GetElapsedAsPercent());
		}
		else {
			damageColor = undamagedColor;
		}
		OnApplyColor(ref damageColor);
	}
}
