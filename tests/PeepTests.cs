// J6 Peeps and souls: street peeps walk A* road paths, flee the horse and speak; trampled peeps release
// souls that the horse eats (evil, souls score, bonus multiplier) unless a praying priest draws them.
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using Xunit;

public class PeepTests
{
	// Setup: the street spawners put their spawns under one object, so the test can find them.
	internal static Transform Collect(Scene x)
	{
		Transform t = new GameObject("Spawned").transform;
		t.parent = x.Root.transform;
		x.PeepSpawner.assignToParentTransform = x.PoliceSpawner.assignToParentTransform = t;
		return t;
	}

	// Setup: no street peeps and no evil drain, so only the test's own peeps and souls change things.
	internal static void Quiet(Scene x)
	{
		x.PeepSpawner.m_MaxNumberAlive = 0;
		x.Characters[0].GetComponent<Horse>().evilDrainStartingValue = 0f;
	}

	internal static T Spawn<T>(T prefab, Vector3 at) where T : Component
	{
		return PoolBoss.Spawn(prefab.transform, at, Quaternion.identity).GetComponent<T>();
	}

	[Fact]
	public void SpawnedPeepWalksItsRoadPathNodeByNodeThenAsksForANewOne()
	{
		Transform spawned = null;
		Scene s = Play.Round(x => {
			spawned = Collect(x);
			// The horse waits off the roads, below the city, and the culler covers the whole city.
			Play.HorseAt(x, new Vector3(0f, -330f, 0f));
			foreach (SizeColliderToCamera z in x.Camera.GetComponentsInChildren<SizeColliderToCamera>(true))
				if (z.gameObject.layer == SceneBuilder.LayerCuller) z.additionalSizing = new Vector3(2000f, 2000f, 40f);
			MoverPathfinder m = x.PedestrianPrefab.GetComponent<MoverPathfinder>();
			m.speed = m.minSpeed = m.maxSpeed = 60f;
		});
		Peep p = null;
		Assert.True(Play.RunUntil(() => null != (p = spawned.GetComponentsInChildren<Peep>().FirstOrDefault(q => q.IsAlive())), 5f));
		Assert.Same(s.PeepSpawner.gameObject, p.GetComponent<Spawnable>().GetSpawningGameObject());
		MoverPathfinder mover = p.GetComponent<MoverPathfinder>();
		List<Vector3> reached = new List<Vector3>();
		Messenger.AddListener(p.gameObject, MsgKeys.WaypointReached, () => reached.Add(p.transform.position));

		// Past the path it spawned with (whose first leg leaves the kerb), follow one of two nodes or more.
		Path path = mover.myCurrentPath;
		do
		{
			Path old = path;
			Assert.True(Play.RunUntil(() => mover.myCurrentPath != old && null != mover.myCurrentPath, 30f), "no new path");
			path = mover.myCurrentPath;
			reached.Clear();
		} while (path.vectorPath.Count < 2);
		List<Vector3> nodes = new List<Vector3>(path.vectorPath);
		bool onRoads = true;
		Assert.True(Play.RunUntil(() => { onRoads &= Play.OnRoad(p.transform.position, 4f); return mover.myCurrentPath != path; }, 30f), "path not finished");

		Assert.True(onRoads, "left the roads");
		for (int i = 1; i < nodes.Count; i++)	// each step is one road of the graph
		{
			Vector3 d = nodes[i] - nodes[i - 1];
			Assert.Equal(SceneBuilder.Spacing, d.magnitude, 2);
			Assert.True(d.x == 0f || d.y == 0f);
		}
		Assert.Equal(nodes.Count, reached.Count);
		for (int i = 0; i < nodes.Count; i++) Assert.True(Vector3.Distance(nodes[i], reached[i]) < mover.nextWaypointDistance);
		Assert.NotNull(mover.myCurrentPath);
		Assert.True(p.IsAlive());
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void PathfinderAsksForNewAutoPathsAfterAnErrorOrADrawnPath()
	{
		Scene s = Play.Round(x => { Quiet(x); Play.HorseAt(x, Vector3.zero); });
		MoverPathfinder m = Spawn(s.PeepPrefab, new Vector3(-240f, -240f, 0f)).GetComponent<MoverPathfinder>();
		m.OnEndOfPathReached();	// its spawn path done
		GameObject island = new GameObject("Island");	// a road node linked to none: no path there
		island.transform.position = new Vector3(900f, 900f, 0f);
		((PointGraph)s.Graph.graphs[0]).AddNode(island.transform.position);
		m.targetObject = island;
		m.OnCalculateNewFuturePath();
		Assert.True(m.IsReadyForNewAutoPath());

		m.targetObject = null;
		m.OnNewCustomPath(new Vector3(-240f, -120f, 0f));
		m.OnConfirmFutureCustomPathAsCurrent();
		Assert.False(m.IsCalculatingFuturePath());
		Assert.True(m.HasCurrentVectorPath());
	}

	[Fact]
	public void PeepDespawnedWhileLingeringIsNotDespawnedAgainInItsNextLife()
	{
		Scene s = Play.Round(x => { Quiet(x); Play.HorseAt(x, Vector3.zero); });
		Peep p = Spawn(s.PeepPrefab, new Vector3(2f, 0f, 0f));
		Host.Frame();
		Assert.False(p.IsAlive());
		Play.Click(s, "pause");
		Play.Click(s, "restart");	// despawned while it lingers
		Assert.False(p.gameObject.activeSelf);
		Assert.Same(p, Spawn(s.PeepPrefab, new Vector3(50f, 0f, 0f)));
		Host.Run(p.lingerAfterDeathTime + 0.5f);
		Assert.True(p.gameObject.activeSelf && p.IsAlive());
	}

	[Fact]
	public void PeepThatSeesTheHorsesAuraFleesAndSpeaks()
	{
		Scene s = Play.Round(Quiet);
		Vector3 at = s.Horse.transform.position, toCentre = at.x > 0f ? Vector3.left : Vector3.right;
		Assert.False(s.Bubble.gameObject.activeInHierarchy);

		Peep p = Spawn(s.PeepPrefab, at + toCentre * 25f);	// its vision sphere (15) meets the aura (18)
		Host.Run(0.1f);
		MoverPathfinder m = p.GetComponent<MoverPathfinder>();
		Assert.True(m.moveAwayFromTargetObject);
		Assert.Same(s.Horse.gameObject, m.targetObject);
		Vector3 end = m.myCurrentPath.vectorPath.Last();
		Assert.True(Vector3.Distance(end, at) > SceneBuilder.Spacing - 1f, "flees to " + end);
		Assert.True(s.Bubble.gameObject.activeInHierarchy);
		Assert.Contains(s.Bubble.textQuote.text, s.PeepTalk.peepAboutHorse.statements);
		Assert.True(Vector3.Distance(s.Bubble.transform.position, p.transform.position + s.Bubble.offsetFromSpeaker) < 0.01f);

		Host.Run(1f);
		Assert.True(Vector3.Distance(p.transform.position, at) > 30f, "did not run away");
		Assert.True(p.IsAlive());
	}

	[Fact]
	public void OnlyOnePeepSpeaksPerGapAndTheBubbleLeavesWithItsSpeaker()
	{
		Scene s = Play.Round(Quiet);
		Vector3 at = s.Horse.transform.position;
		Peep first = Spawn(s.PeepPrefab, at + new Vector3(0f, 25f, 0f));
		Host.Run(0.1f);
		string quote = s.Bubble.textQuote.text;
		Peep second = Spawn(s.PeepPrefab, at + new Vector3(0f, -25f, 0f));
		Host.Run(0.1f);
		Assert.True(second.GetComponent<MoverPathfinder>().moveAwayFromTargetObject);	// flees, but is not quoted
		Assert.Equal(quote, s.Bubble.textQuote.text);
		Assert.True(Vector3.Distance(s.Bubble.transform.position, first.transform.position + s.Bubble.offsetFromSpeaker) < 0.01f);

		second.Despawn();
		Assert.True(s.Bubble.gameObject.activeInHierarchy);
		first.Despawn();
		Assert.False(s.Bubble.gameObject.activeInHierarchy);
	}

	[Fact]
	public void TrampledPeepsSoulFeedsTheHorseUnlessAPriestPrays()
	{
		Scene s = Play.Round(Quiet);
		Horse h = s.Horse;
		Vector3 at = h.transform.position;
		h.evilPowerCurrent = 50f;
		Peep p = Spawn(s.PeepPrefab, at + new Vector3(2f, 0f, 0f));
		Host.Frame();
		Assert.False(p.IsAlive());
		Assert.True(Play.RunUntil(() => s.Data.getScoreSouls() == 1, 2f), "soul not eaten");
		Assert.Equal(51f, h.GetEvilPowerCurrent(), 3);

		// A police guard re-tagged as a priest prays (attacks) in range and draws the next soul.
		Transform savedBy = null;
		Messenger<float, Vector3, Transform>.AddListener(s.Game.gameObject, MsgKeys.SoulSaved, (ref float v, ref Vector3 pos, ref Transform t) => savedBy = t);
		PeepGuard priest = Spawn(s.PolicePrefab, at + new Vector3(0f, 12f, 0f));
		priest.GetComponent<MultiTags>().tags = new List<string> { "priest" };
		try
		{
			Host.Frame();
			Assert.Same(priest.transform, Soul.driftTargetTransformOverride);
			Spawn(s.PeepPrefab, at + new Vector3(-2f, 0f, 0f));
			Assert.True(Play.RunUntil(() => null != savedBy, 0.5f), "soul not saved");
			Assert.Same(priest.transform, savedBy);
			Assert.Equal(1, s.Data.getScoreSouls());
			Assert.True(h.GetEvilPowerCurrent() <= 51f);
			Assert.True(Play.RunUntil(() => null == Soul.driftTargetTransformOverride, 2f), "the prayer did not end");
		}
		finally { Soul.driftTargetTransformOverride = null; }
	}

	[Fact]
	public void SoulsInsideTheBonusWindowRaiseTheMultiplierUntilItLapses()
	{
		Scene s = Play.Round(Quiet);
		Horse h = s.Horse;
		h.evilPowerCurrent = 50f;
		Vector3 near = h.transform.position + new Vector3(0f, 30f, 0f);
		Peep p = s.PeepPrefab;

		p.ReleaseSoul(near);
		Host.Run(1f);
		Assert.Equal(51f, h.GetEvilPowerCurrent(), 3);
		p.ReleaseSoul(near);	// eaten inside the window (timeToIncrementSoulBonus) that the first soul opened
		Host.Run(1f);
		Assert.Equal(2f, h.soulConsumeBonusMultiplier);
		Assert.Equal(53f, h.GetEvilPowerCurrent(), 3);

		Host.Run(h.timeToIncrementSoulBonus + 0.1f);
		Assert.Equal(1f, h.soulConsumeBonusMultiplier);
		p.ReleaseSoul(near);
		Host.Run(1f);
		Assert.Equal(54f, h.GetEvilPowerCurrent(), 3);
		Assert.Equal(3, s.Data.getScoreSouls());

		for (int i = 0; i < 6; i++) p.ReleaseSoul(near);	// a burst: the multiplier stops at its maximum
		Host.Run(1f);
		Assert.Equal(h.soulConsumeBonusMultiplierMaxValue, h.soulConsumeBonusMultiplier);
	}
}
