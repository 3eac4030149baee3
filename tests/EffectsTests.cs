// Effects (J17): BasicEffect's pool, play, stop, chain, expiry and culling, its animation on the source, and
// FXFSMRelay (§5). Effect prefabs are built under the scene's inactive prefab root, as the example's are.
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a fresh scene with Play.NewScene, plays effects through BasicEffect.PlayEffect,
/// and moves time forward with Host frames or Play.RunUntil.
/// </summary>
public class EffectsTests
{
	// A one-shot (or looping) particle effect prefab whose particles live `life` seconds.
	static BasicEffect Fx(Scene s, string name, float life, bool loop = false)
	{
		// Each effect prefab is its own object whose ParticleSystem emits at 30 per second over a
		// 0.1 s duration, with each particle living `life` seconds, so a one-shot burst lasts
		// roughly 0.1 s plus `life`.
		GameObject go = new GameObject(name);
		go.transform.parent = s.Prefabs.transform;
		ParticleSystem p = go.AddComponent<ParticleSystem>();
		p.loop = loop;
		p.duration = 0.1f;
		p.emissionRate = 30f;
		p.startLifetime = life;
		BasicEffect e = go.AddComponent<BasicEffect>();
		// m_LoopParticles is set to the same value as the particle system's loop flag, so the
		// effect and its particles agree on whether it loops.
		e.m_LoopParticles = loop;
		return e;
	}

	/// <summary>
	/// Places a bare object under the scene root at (x, y, 0); PlayEffect puts the effect at this
	/// position, which the first test checks.
	/// </summary>
	static GameObject Source(Scene s, float x, float y)
	{
		GameObject go = new GameObject("Source");
		go.transform.parent = s.Root.transform;
		go.transform.position = new Vector3(x, y, 0f);
		return go;
	}

	/// <summary>
	/// Returns true if the effect's object turns inactive within `seconds`. Deactivation is how
	/// these tests detect that an effect has gone back to its pool, as opposed to being destroyed.
	/// </summary>
	static bool Pooled(BasicEffect e, float seconds)
	{
		return Play.RunUntil(() => !e.gameObject.activeSelf, seconds);
	}

	[Fact]
	public void ExpiredEffectGoesBackToItsPoolAndIsReusedUnlessItWasDestroyed()
	{
		Scene s = Play.NewScene();
		BasicEffect prefab = Fx(s, "FX Puff", 0.3f);
		BasicEffect first = BasicEffect.PlayEffect(Source(s, 10f, 5f), prefab);
		// The played instance is placed at the source and moved under the game's fxManager.
		Assert.Equal(new Vector3(10f, 5f, 0f), first.transform.position);
		Assert.Same(s.Game.fxManager, first.transform.parent);
		Assert.True(first.GetIsPlaying());
		Assert.True(Pooled(first, 1f));
		Assert.True(first);	// kept, not destroyed
		// Half a second passes while the instance sits in the pool before the same prefab is
		// played again.
		Host.Run(0.5f);

		BasicEffect again = BasicEffect.PlayEffect(Source(s, -20f, 0f), prefab);
		// Playing the same prefab again returns the pooled instance instead of a new clone.
		Assert.Same(first, again);
		Assert.True(again.gameObject.activeSelf && again.GetIsPlaying());
		Assert.Equal(new Vector3(-20f, 0f, 0f), again.transform.position);

		Assert.True(Pooled(again, 1f));
		Object.Destroy(again.gameObject);	// destroyed while pooled: dropped from the pool
		// Object.Destroy only takes effect at the end of the frame, so a frame must pass before
		// the next play can see the pool entry gone.
		Host.Frame();
		BasicEffect fresh = BasicEffect.PlayEffect(Source(s, 0f, 0f), prefab);
		// Unity's bool conversion treats a destroyed object as false, so this requires a live
		// instance that differs from the destroyed one.
		Assert.True(fresh && fresh != first);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void EffectAttachedToItsSourceOrTargetIsParentedToIt()
	{
		Scene s = Play.NewScene();
		// The prefab loops, so the effect keeps playing while its parent is checked.
		BasicEffect prefab = Fx(s, "FX Aura", 0.5f, true);
		prefab.m_AttachToSource = true;
		GameObject source = Source(s, 30f, 20f);
		BasicEffect e = BasicEffect.PlayEffect(source, prefab);
		Assert.Same(source.transform, e.transform.parent);

		// Reused from the pool without a target, it no longer follows the last play's target.
		BasicEffect mark = Fx(s, "FX Mark", 0.2f);
		mark.m_AttachToTarget = true;
		GameObject target = Source(s, -30f, 0f);
		e = BasicEffect.PlayEffect(source, mark, true, target, false, Vector3.zero, false);
		Assert.Same(target.transform, e.transform.parent);
		Assert.True(Pooled(e, 1f));
		// Played again without a target, the pooled instance is reused and parented back under
		// fxManager.
		Assert.Same(e, BasicEffect.PlayEffect(source, mark));
		Assert.Same(s.Game.fxManager, e.transform.parent);
	}

	[Fact]
	public void LoopingEffectPlaysUntilStoppedOrItsSourceIsHidden()
	{
		Scene s = Play.NewScene();
		BasicEffect prefab = Fx(s, "FX Flame", 0.2f, true);
		BasicEffect e = BasicEffect.PlayEffect(Source(s, 0f, 0f), prefab);
		// One second is well past the 0.1 s duration and 0.2 s particle life, so only looping
		// keeps the effect active here.
		Host.Run(1f);
		Assert.True(e.gameObject.activeSelf && e.GetIsPlaying());
		BasicEffect.StopEffect(e);
		Assert.True(Pooled(e, 1f));

		// The effect watches the renderer on its source's root and stops when it is turned off.
		GameObject shown = new GameObject("Shown");
		SpriteRenderer r = shown.AddComponent<SpriteRenderer>();
		e = BasicEffect.PlayEffect(shown, prefab);
		Host.Run(1f);
		Assert.True(e.gameObject.activeSelf);
		r.enabled = false;
		Assert.True(Pooled(e, 1f));
	}

	[Fact]
	public void LoopingEffectWithALifeTimeEndsByItself()
	{
		Scene s = Play.NewScene();
		BasicEffect prefab = Fx(s, "FX Sparks", 0.2f, true);
		// m_LifeTime of 0.6 s caps a looping effect. The effect is still active at 0.5 s, and the
		// Time.time check confirms it ended after 0.6 s.
		prefab.m_LifeTime = 0.6f;
		BasicEffect e = BasicEffect.PlayEffect(Source(s, 0f, 0f), prefab);
		Host.Run(0.5f);
		Assert.True(e.gameObject.activeSelf && e.GetIsPlaying());
		Assert.True(Pooled(e, 1f));
		Assert.True(Time.time > 0.6f);
	}

	[Fact]
	public void ChainedEffectPlaysAlongAndKeepsItsParentPlayingUntilItEnds()
	{
		Scene s = Play.NewScene();
		BasicEffect prefab = s.LandmarkPrefab.FXBuildingCollapsePrefab;	// 1 s of dust, chained 1.5 s of smoke
		BasicEffect e = BasicEffect.PlayEffect(Source(s, 0f, 0f), prefab);
		BasicEffect smoke = null;
		// The chained instance is located among fxManager's children by its clone name.
		foreach (BasicEffect fx in s.Game.fxManager.GetComponentsInChildren<BasicEffect>())
			if (fx.name == "FX Smoke(Clone)") smoke = fx;
		Assert.True(smoke && smoke.GetIsPlaying());
		Host.Run(1.3f);
		// By 1.3 s the 1 s of dust has died out, but the effect stays active because the 1.5 s
		// smoke chain is still playing.
		Assert.False(e.GetComponent<ParticleSystem>().IsAlive());
		Assert.True(e.gameObject.activeSelf && e.GetIsPlaying());	// its chain still plays
		Assert.True(Pooled(e, 1f));
		Assert.True(smoke == null);	// the chained instance is destroyed, not pooled
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void DistantEffectsAreCulledExceptLoopsUIAndUncullableOnes()
	{
		Scene s = Play.NewScene();
		GameObject far = Source(s, 400f, 0f);
		BasicEffect oneShot = Fx(s, "FX Far", 0.3f), loop = Fx(s, "FX Far Loop", 0.3f, true), keep = Fx(s, "FX Far Keep", 0.3f);
		keep.m_PreventCullOnDistance = true;
		// At x = 400 a one-shot is culled and PlayEffect returns null. At x = 300 it plays, so the
		// cutoff lies between those two distances.
		Assert.True(null == BasicEffect.PlayEffect(far, oneShot));
		Assert.True(BasicEffect.PlayEffect(far, loop));
		Assert.True(BasicEffect.PlayEffect(far, keep));
		Assert.True(BasicEffect.PlayEffect(Source(s, 300f, 0f), oneShot));
		// Moving the source onto the UI layer exempts it from distance culling.
		far.layer = LayerMask.NameToLayer("UI");
		Assert.True(BasicEffect.PlayEffect(far, oneShot));
	}

	[Fact]
	public void LowPriorityEffectsAreDroppedWhilePrioritizing()
	{
		Scene s = Play.NewScene();
		BasicEffect low = Fx(s, "FX Low", 0.5f), high = Fx(s, "FX High", 0.5f);
		low.gameObject.AddComponent<BasicEffectPriority>();
		high.gameObject.AddComponent<BasicEffectPriority>().m_HighPriority = true;
		GameObject source = Source(s, 0f, 0f);
		// A new scene starts with prioritizing switched on.
		Assert.True(_FPS.m_NeedToPrioritize);
		BasicEffect l = BasicEffect.PlayEffect(source, low), h = BasicEffect.PlayEffect(source, high);
		// The low-priority drop only shows after a frame, when its instance has already been
		// destroyed.
		Host.Frame();
		Assert.True(l == null);
		Assert.True(h && h.GetIsPlaying());
		_FPS.m_NeedToPrioritize = false;
		// m_NeedToPrioritize is static, so the finally block restores it for later tests whether
		// or not the asserts pass.
		try
		{
			l = BasicEffect.PlayEffect(source, low);
			Host.Frame();
			Assert.True(l && l.GetIsPlaying());
		}
		finally { _FPS.m_NeedToPrioritize = true; }
	}

	[Fact]
	public void AnimationEffectPlaysOnItsSourceForTheClipsLengthThenRemovesTheClip()
	{
		Scene s = Play.NewScene();
		GameObject go = new GameObject("FX Shake");
		go.transform.parent = s.Prefabs.transform;
		BasicEffect prefab = go.AddComponent<BasicEffect>();
		// The clip's 0.6 s length sets how long the effect plays; it is still playing at 0.5 s and
		// pooled by 1.0 s.
		AnimationClip clip = prefab.m_AnimationToPlayOnObject = new AnimationClip { name = "Shake", length = 0.6f };
		GameObject source = Source(s, 0f, 0f);
		Animation anim = source.AddComponent<Animation>();

		BasicEffect e = BasicEffect.PlayEffect(source, prefab);
		AnimationState state = null;
		// Animation enumerates its AnimationStates, and the last one is taken as the state
		// PlayEffect added.
		foreach (AnimationState st in anim) state = st;
		Assert.Same(clip, state.clip);
		Assert.True(state.enabled);
		Host.Run(0.5f);
		Assert.True(e.gameObject.activeSelf && e.GetIsPlaying());
		Assert.True(Pooled(e, 0.5f));
		Assert.Empty(anim);	// its clip is removed from the source
	}

	[Fact]
	public void FXFSMRelayPlaysTheNamedEffectOnItsObject()
	{
		FXFSMRelay relay = null;
		// FXs is assigned inside the setup hook so the relay already holds its effect list when
		// the scene activates.
		Scene s = Play.NewScene(sc => {
			relay = Source(sc, 25f, -10f).AddComponent<FXFSMRelay>();
			relay.FXs = new[] { Fx(sc, "FX Stomp", 0.3f), Fx(sc, "FX Roar", 0.3f) };
		});
		// SendMessage calls OnPlayEffect by name with the effect's prefab name as its argument.
		relay.gameObject.SendMessage("OnPlayEffect", "FX Roar");	// as the state machine's event does
		BasicEffect[] played = s.Game.fxManager.GetComponentsInChildren<BasicEffect>();
		Assert.Single(played);
		Assert.Equal("FX Roar(Clone)", played[0].name);
		Assert.Equal(relay.transform.position, played[0].transform.position);
		// A name that matches no entry in FXs plays nothing, so the count stays at one.
		relay.OnPlayEffect("FX Unknown");
		Assert.Single(s.Game.fxManager.GetComponentsInChildren<BasicEffect>());
	}
}
