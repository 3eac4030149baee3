/*
 * Runs a pooled effect made of particles, a MasterAudio sound group, an animation clip played on
 * the source object and an optional chained effect. PlayEffect may cull a distant effect, then
 * takes an instance from GetEffect, which reuses a pooled instance of the same prefab or
 * instantiates one, and calls Play to position, parent and start every part. Update then polls
 * each frame, and DestroyIfDone waits until GetIsPlaying reports nothing left before calling
 * Destroy. Destroy returns pooled instances to m_CachedFX and destroys the rest, so Play has to
 * reset all per-use state.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class BasicEffect : ActOnDisable
{
	public bool m_AttachToSource;
	public bool m_AttachToTarget;
	public bool m_UseParentRotation;
	public bool m_UsePrefabPositionAsOffset;
	public bool m_LoopParticles;
	public bool m_PlayAtSpecificPosition;
	public AnimationClip m_AnimationToPlayOnObject;
	public BasicEffect m_ChainEffect;
	public float m_LifeTime;
	public bool m_PreventCullOnDistance;
	public string soundGroupToPlay;
	
	/// <summary>
	/// Shared parent for unattached and pooled effects; when it is null, unattached effects keep
	/// their current parent.
	/// </summary>
	public static Transform fxManager;


	public Vector3 m_PlayAtPosition = Vector3.zero;

	protected ParticleSystem[] m_ParticleSystems;

	protected GameObject m_SourceGameObject;
	private Renderer m_SourceRenderer;
	protected GameObject m_TargetGameObject;
	private string m_AnimationClipTag;
	private string m_AnimationDefault = "idle";

	private bool m_SourceGameObjectExists;
	private bool m_TargetGameObjectExists;
	private Animation m_AnimationComponent;
	/// <summary>
	/// Only the chained instance started by the latest Play, so Stop and GetIsPlaying reach it.
	/// </summary>
	private BasicEffect m_ChainEffectInstance;
	/// <summary>
	/// Stays 0 until the first Update after Play, which lets Update skip DestroyIfDone on that
	/// frame.
	/// </summary>
	private float m_TimeSincePlay;
	private Vector3 m_PrefabOffsetPosition = Vector3.zero;
	/// <summary>
	/// Realtime deadline for looping particles; 0 means none is pending.
	/// </summary>
	private float m_DieAt;
	/// <summary>
	/// Shared by all instances, so each generated clip tag is distinct.
	/// </summary>
	private static int s_AnimClipSeed;

	private MasterAudio.AudioGroupInfo myAudioGroupInfo;

	/// <summary>
	/// The prefab this instance came from; when set, Destroy returns the instance to that prefab's
	/// cache list.
	/// </summary>
	protected BasicEffect m_ParentFX;
	/// <summary>
	/// Idle pooled instances for each prefab. A list exists once GetEffect has been asked for that
	/// prefab, even while it is empty.
	/// </summary>
	static Dictionary<BasicEffect, List<BasicEffect>> m_CachedFX = new Dictionary<BasicEffect, List<BasicEffect>>();

	public bool forceSound2D;
	
	static public BasicEffect GetEffect(BasicEffect Prefab, Vector3 Position, Quaternion Rotation)
	{
		BasicEffect ReturnObject = null;

		List<BasicEffect> cacheList = null;

		// The list is created before any instance exists, so Destroy finds it and pools instances
		// made below.
		if(!m_CachedFX.TryGetValue(Prefab, out cacheList))
		{
			cacheList = new List<BasicEffect>(1);
			m_CachedFX.Add(Prefab, cacheList);
		}

		while(cacheList.Count > 0)
		{
			ReturnObject = cacheList[0];
			cacheList.RemoveAt(0);

			// Entries whose GameObject was destroyed while pooled compare equal to null and are
			// dropped.
			if(null != ReturnObject)
			{
				ReturnObject.transform.position = Position;
				ReturnObject.transform.rotation = Rotation;
				ReturnObject.gameObject.SetActive(true);
				ReturnObject.GenerateClipTag();
				// Play can force this flag to true, so the prefab's value is copied back before
				// reuse.
				ReturnObject.m_PlayAtSpecificPosition = Prefab.m_PlayAtSpecificPosition;
				break;
			}
		}

		if(null == ReturnObject)
		{
			ReturnObject = Instantiate(Prefab, Position, Rotation);
			ReturnObject.m_ParentFX   = Prefab; 
			// Captured once at instantiation; reused instances keep it, along with m_ParentFX.
			ReturnObject.m_PrefabOffsetPosition = Prefab.transform.position;
		}

		return ReturnObject;
	}

	static private int sUILayer = -1;

	public static void UpdateUILayer()
	{
		// -1 means not looked up yet. If no "UI" layer exists, NameToLayer returns -1 and the
		// lookup is retried on the next call.
		if (-1 == sUILayer)
		{
			sUILayer = LayerMask.NameToLayer("UI");
		}
	}

	static public BasicEffect PlayEffect(GameObject SourceGameObject, BasicEffect Effect)
	{
		return PlayEffect(SourceGameObject, Effect, false, null, false, Vector3.zero, false);
	}

	static public BasicEffect PlayEffect(GameObject SourceGameObject, BasicEffect Effect, Vector3 PlayAtPosition)
	{
		return PlayEffect(SourceGameObject, Effect, false, null, false, PlayAtPosition, false);
	}

	static public BasicEffect PlayEffect(GameObject SourceGameObject, BasicEffect Effect, Vector3 PlayAtPosition, bool ForcePlayAtPosition)
    {
        return PlayEffect(SourceGameObject, Effect, false, null, false, PlayAtPosition, ForcePlayAtPosition);
    }
	
	static public BasicEffect PlayEffect(GameObject SourceGameObject, BasicEffect Effect, bool SkipAudio)
	{
		return PlayEffect(SourceGameObject, Effect, SkipAudio, null, false, Vector3.zero, false);
	}

	static public BasicEffect PlayEffect(GameObject SourceGameObject, BasicEffect Effect, bool SkipAudio, Vector3 PlayAtPosition)
	{
		return PlayEffect(SourceGameObject, Effect, SkipAudio, null, false, PlayAtPosition, false);
	}

	static public BasicEffect PlayEffect(GameObject SourceGameObject, BasicEffect Effect, bool SkipAudio, GameObject TargetGameObject, bool UseTargetGameObjectPosition, Vector3 PlayAtPosition, bool ForcePlayAtPosition)
	{

		BasicEffect ReturnObject = null;

		// Returns null without effect if either argument is null.
		if(null != Effect && null != SourceGameObject)
		{
			Transform SourceTransform = SourceGameObject.transform;

            if (!Effect.m_PreventCullOnDistance)
            {
                UpdateUILayer();

                // Culling applies only to non-looping effects, with a main camera present, whose
                // source is not on the UI layer.
                if((!Effect.m_LoopParticles) && (Camera.main) && (SourceGameObject.layer != sUILayer))
                {
                    Vector3 d = SourceTransform.position - Camera.main.transform.position;
                    // Depth is ignored, so only the XY offset counts. Example: offset (300, 120,
                    // 50) gives 90000 + 14400 = 104400 > 100000, beyond about 316 units, so the
                    // effect is skipped.
                    d.z = 0;

                    if (d.sqrMagnitude > 100000.0f)
                    {
                        return null;
                    }
                }
            }
			
			ReturnObject = GetEffect(Effect, SourceTransform.position, SourceTransform.rotation);
			ReturnObject.Play(SourceGameObject, SkipAudio, TargetGameObject, UseTargetGameObjectPosition, PlayAtPosition, ForcePlayAtPosition);
		}

		return ReturnObject;
	}

	private void GenerateClipTag()
	{
		// Example: with the seed at 5 the tag becomes "BEAnim5" and the seed moves to 6.
		m_AnimationClipTag = "BEAnim" + s_AnimClipSeed;

		++s_AnimClipSeed;
	}

	// Use this for initialization
    public override void Awake ()
	{
		base.Awake();

		// Play resets this deadline again on every use.
		if(m_LifeTime > 0)
		{
			m_DieAt = Time.realtimeSinceStartup + m_LifeTime;
		}

		UpdateUILayer();

		m_ParticleSystems = GetComponentsInChildren<ParticleSystem>();

		myAudioGroupInfo = MasterAudio.GetGroupInfo(soundGroupToPlay);

		GenerateClipTag();
		
		// Keeps freshly instantiated particles still until Play starts them.
		StopParticles(false);
	}

    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<string>.AddListener(gameObject, "PreSceneLoad", OnScenePreLoad);
    }

	public override void OnDisable()
	{
		base.OnDisable();
        Messenger<string>.RemoveListener(gameObject, "PreSceneLoad", OnScenePreLoad);
	}

	public void Destroy()
	{
		BasicEffect expiredEffect = this;
		// Listeners receive this instance before it is pooled or destroyed.
		Messenger<BasicEffect>.BroadcastToAllListeners(MsgKeys.FXExpired, ref expiredEffect);

		List<BasicEffect> cacheList = null;

		if(null != m_ParentFX && m_CachedFX.TryGetValue(m_ParentFX, out cacheList))		
		{
			// Reparented before deactivation so the pooled instance no longer hangs under a source
			// or target that might later be destroyed along with it.
			transform.parent = fxManager;
			gameObject.SetActive(false);

			cacheList.Add(this);
		}
		else
		{
			Destroy(this.gameObject);
		}
	}

	protected override void OnDisableAction()
	{
		base.OnDisableAction();
	}

    void OnScenePreLoad(ref string LoadingSceneName)
    {
		// A pending scene load stops the effect and pools or destroys it at once, whatever is
		// still playing.
		Stop();
		Destroy();
    }

    public bool Play(GameObject SourceGameObject, bool SkipAudio, GameObject TargetGameObject, bool UseTargetGameObjectPosition, Vector3 PlayAtPosition, bool ForcePlayAtPosition)
	{
		if(null == SourceGameObject)
		{
			Debug.LogError("Cannot play BasicEffect without source GameObject!");
			return false;
		}

		// allow reuse
		Stop();

		if(m_LifeTime > 0)
		{
			m_DieAt = Time.realtimeSinceStartup + m_LifeTime;
		}

		m_PlayAtPosition = PlayAtPosition;

		if(ForcePlayAtPosition)
		{
			m_PlayAtSpecificPosition = true;
		}

		m_SourceGameObject = SourceGameObject;
		// The renderer comes from the source's root object; Update stops the effect while that
		// renderer is disabled.
		m_SourceRenderer = m_SourceGameObject.transform.root.GetComponent<Renderer>();
		m_SourceGameObjectExists = true;

		if(null != TargetGameObject)
		{
			m_TargetGameObject = TargetGameObject;
			m_TargetGameObjectExists = true;
		}
		else
		{
			m_TargetGameObject = null;
			m_TargetGameObjectExists = false;
		}

		// Position precedence: the target's position, then m_PlayAtPosition, otherwise the spawn
		// position GetEffect gave, which is the source's.
		if(UseTargetGameObjectPosition)
		{
			transform.position = m_TargetGameObject.transform.position;
		}
		else if(m_PlayAtSpecificPosition)
		{
			transform.position = m_PlayAtPosition;
		}

		if(m_AttachToSource)
		{
			transform.parent = m_SourceGameObject.transform;

			// The local offset is cleared only when no explicit position was chosen, so the effect
			// sits on the parent's origin.
			if(!UseTargetGameObjectPosition && !m_PlayAtSpecificPosition)
			{
				transform.localPosition = Vector3.zero;
			}

			UpdateRegardingGameObjects();
		}
		else if(m_AttachToTarget && null != m_TargetGameObject)
		{
			transform.parent = m_TargetGameObject.transform;

			if(!UseTargetGameObjectPosition && !m_PlayAtSpecificPosition)
			{
				transform.localPosition = Vector3.zero;
			}

			UpdateRegardingGameObjects();
		}
		else if( null != fxManager)
		{
			transform.parent = fxManager;
		}

		if(m_UsePrefabPositionAsOffset)
		{
			// Adds the prefab's world position as an offset, e.g. prefab at (0, 2, 0) lifts the
			// effect 2 units above wherever it was placed.
			transform.position += m_PrefabOffsetPosition;
		}

		if(false == SkipAudio)
		{
			PlayAudio();
		}

		PlayVisual();
		PlayAnimation(SourceGameObject);

		if(null != m_ChainEffect)
		{
			// The chained effect is instantiated directly, with no m_ParentFX, so its own Destroy
			// removes its GameObject.
			m_ChainEffectInstance = Instantiate(m_ChainEffect, transform.position, transform.rotation);
			m_ChainEffectInstance.Play(SourceGameObject, SkipAudio);
		}

		m_TimeSincePlay = 0.0f;

		return true;
	}

	public bool Play(GameObject SourceGameObject, bool SkipAudio)
	{
        return Play(SourceGameObject, SkipAudio, null, false, Vector3.zero, false);
	}

	static public void StopEffect(BasicEffect EffectInstance, bool OnlyLoops = false)
	{
		if(null != EffectInstance)
		{
			EffectInstance.Stop(OnlyLoops);
		}
	}

	public void Stop(bool OnlyLoops)
	{
		StopAudio(OnlyLoops);
		StopVisual(OnlyLoops);
		StopAnimation(OnlyLoops);

		if(null != m_ChainEffectInstance)
		{
			m_ChainEffectInstance.Stop(OnlyLoops);
		}
	}

	public void Stop()
	{
		Stop(false);
	}

	// Update is called once per frame
	public void Update ()
	{
		// Stops the effect on every frame in which the source's renderer is disabled.
		if ((null != m_SourceGameObject) && (null != m_SourceRenderer) && (false == m_SourceRenderer.enabled))
		{
			Stop();
		}

		UpdateAudio();
		UpdateVisual();
		UpdateAnimation();

		// Runs each frame to notice a source or target that has been destroyed since Play.
		UpdateRegardingGameObjects();

		// Skipped on the first Update after Play; from the next frame on, DestroyIfDone decides
		// whether the effect has ended.
		if(false == Utilities.AreFloatsEqual(0.0f, m_TimeSincePlay))
		{
			DestroyIfDone();
		}

		m_TimeSincePlay += Time.deltaTime;
	}

	/// <summary>
	/// The effect counts as playing while any of these holds: a voice of its sound group is active,
	/// a particle system is alive, its tagged clip plays, or its chained instance is still playing.
	/// </summary>
	public virtual bool GetIsPlaying()
	{
		if(null != soundGroupToPlay && soundGroupToPlay.Length > 0)
		{
			if(null != myAudioGroupInfo && myAudioGroupInfo.Group.ActiveVoices > 0)
            {
				return true;
			}
		}

		foreach(ParticleSystem ps in m_ParticleSystems)
		{
			// IsAlive(false) checks each system alone; child systems are already in the array from
			// GetComponentsInChildren.
			if((null != ps) && ps.IsAlive(false))
			{
				return true;
			}
		}

		if((null != m_AnimationComponent) && m_AnimationComponent.IsPlaying(m_AnimationClipTag))
		{
			return true;
		}
		
		if((null != m_ChainEffectInstance) && m_ChainEffectInstance.GetIsPlaying())
		{
			return true;
		}

		return false;
	}

	public void StartParticles()
	{
		foreach(ParticleSystem ps in m_ParticleSystems)
		{
			if(null != ps)
			{
				ps.Play(true);
			}
		}
	}

	public void StopParticles(bool OnlyLoops)
	{
		// With OnlyLoops, particles stop only on effects flagged as looping.
		if((false == OnlyLoops) || m_LoopParticles)
		{
			foreach(ParticleSystem ps in m_ParticleSystems)
			{
				if(null != ps)
				{
					ps.Stop();
				}
			}		
		}
	}

    protected virtual void PlayAudio()
	{
		if(null != soundGroupToPlay && soundGroupToPlay.Length > 0)
		{
			// Audio follows the source, then the target, then plays at m_PlayAtPosition, then at
			// this transform, or in 2D when forceSound2D is set.
			if(m_AttachToSource && null != m_SourceGameObject)
			{
				MasterAudio.PlaySound3DFollowTransformAndForget(soundGroupToPlay, m_SourceGameObject.transform);
			}
			else if(m_AttachToTarget && null != m_TargetGameObject)
			{
				MasterAudio.PlaySound3DFollowTransformAndForget(soundGroupToPlay, m_TargetGameObject.transform);
			}
			else if(m_PlayAtSpecificPosition)
			{
				MasterAudio.PlaySound3DAtVector3AndForget(soundGroupToPlay, m_PlayAtPosition);
			}
			else
			{
				if(!forceSound2D)
				{
					MasterAudio.PlaySound3DAtTransformAndForget(soundGroupToPlay, transform);
				}
				else
				{
					MasterAudio.PlaySound(soundGroupToPlay);
				}
				
			}
		}
	}

    protected virtual void PlayVisual()
	{
        Messenger.Broadcast(gameObject, "PlayBasicEffectVisual");

		StartParticles();

		SetTargets();
	}

	protected void SetTargets()
	{
	}

	protected virtual void PlayAnimation(GameObject SourceGameObject)
	{
        if (null != m_AnimationToPlayOnObject)
        {
            // The component is looked up on the source, then its children, and added to the source
            // if none is found. It is cached until DestroyIfDone clears it.
            if (null == m_AnimationComponent)
            {
                m_AnimationComponent = SourceGameObject.GetComponent<Animation>();

                if (null == m_AnimationComponent)
                {
                    m_AnimationComponent = SourceGameObject.GetComponentInChildren<Animation>();

                    if (null == m_AnimationComponent)
                    {
                        m_AnimationComponent = SourceGameObject.AddComponent<Animation>();
                    }
                }
            }

            // A fresh tag for each Play, so the new clip is added and played under its own name.
            GenerateClipTag();

            m_AnimationComponent.AddClip(m_AnimationToPlayOnObject, m_AnimationClipTag);
            m_AnimationComponent.Play(m_AnimationClipTag);
        }
	}

	protected virtual void UpdateAudio()
	{
	}

	protected virtual void UpdateVisual()
	{
	}

	protected virtual void UpdateAnimation()
	{
	}


    protected virtual void StopAudio(bool OnlyLoops)
	{
		if(null != soundGroupToPlay && soundGroupToPlay.Length > 0)
		{
			// Stops every voice of the group even when OnlyLoops is true.
			MasterAudio.StopAllOfSound(soundGroupToPlay);
		}
	}

    protected virtual void StopVisual(bool OnlyLoops)
	{
		StopParticles(OnlyLoops);
	}

	protected virtual void StopAnimation(bool OnlyLoops)
	{
		if(null != m_AnimationComponent)
		{
			AnimationClip animationClip = m_AnimationComponent.GetClip(m_AnimationClipTag);
			if(null != animationClip)
			{
				// With OnlyLoops, clips whose wrap mode is Once are left running.
				if(!OnlyLoops || WrapMode.Once != m_AnimationComponent[animationClip.name].wrapMode)
				{
					int numPlaying = GetAnimationPlayingCount(0);
					bool alreadyPlaying = m_AnimationComponent.IsPlaying(animationClip.name);

					// Example: this clip alone on layer 0 (count 1), or nothing playing (count 0),
					// crossfades back to "idle"; with count 2 and this clip playing, only it
					// stops; count 2 without it playing does nothing.
					if((alreadyPlaying && 1 == numPlaying) || 0 == numPlaying)
					{
						m_AnimationComponent.CrossFade(m_AnimationDefault);
					}
					else if(alreadyPlaying)
					{
						m_AnimationComponent.Stop(animationClip.name);
					}
				}
			}
		}
	}

	protected int GetAnimationPlayingCount(int Layer)
	{
		int count = 0;

		// Counts enabled animation states on the given layer, whatever clip they hold.
		foreach (AnimationState state in m_AnimationComponent)
		{
			if (true == state.enabled && Layer == state.layer)
			{
				count++;
			}
		}
	
		return count;
	}

	void UpdateRegardingGameObjects()
	{
		// Destroyed objects compare equal to null, and clearing the flag makes each loss call
		// Stop(true) only once.
		if(m_SourceGameObjectExists && (null == m_SourceGameObject))
		{
			Stop(true);
			m_SourceGameObjectExists = false;
		}

		if(m_TargetGameObjectExists && (null == m_TargetGameObject))
		{
			Stop(true);
			m_TargetGameObjectExists = false;
		}

	}

	private void DestroyIfDone()
	{
		// Only looping effects use the deadline. Example: lifetime 3 with Play at realtime 100
		// stops them at 103, and resetting m_DieAt to 0 keeps that from repeating.
		if(m_LoopParticles && m_DieAt > 0.0f)
		{
			if(Time.realtimeSinceStartup >= m_DieAt)
			{
				m_DieAt = 0.0f;
				Stop();
			}
		}

		if(!GetIsPlaying())
		{
            if(null != m_AnimationComponent)
            {
                AnimationClip animationClip = m_AnimationComponent.GetClip(m_AnimationClipTag);
                if (null != animationClip)
                {
                    // Removing the tagged clip keeps the source's Animation from collecting one
                    // clip per play.
                    m_AnimationComponent.RemoveClip(animationClip);
                }

                m_AnimationComponent = null;
            }

			Destroy();
		}
	}

}
