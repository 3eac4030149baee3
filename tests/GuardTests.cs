// J7 Guards: timed police attack a horse in range (damage, camera warning tint) after their cooldown,
// block it and can be trampled; guard deaths are told; particle projectiles hurt the horse.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// These tests run police and guard peeps against the scene's horse, with other spawning quieted
/// through PeepTests.Quiet.
/// </summary>
public class GuardTests
{
	[Fact]
	public void TimedPoliceAttackAHorseInRangeOncePerCooldownAndTintTheCamera()
	{
		// Collect returns the transform that spawned peeps end up under, and the test searches it
		// for PeepGuard instances.
		Transform spawned = null;
		Scene s = Play.NewScene(x => {
			spawned = PeepTests.Collect(x);
			PeepTests.Quiet(x);
			// Spawning needs 2 s of game time. The first try comes at 1 s and is refused, so no
			// police exist at 1.5 s and the next try comes 2 s later.
			x.PoliceSpawner.spawnerConditions.gameTimeMinimum = 2f;
			x.PoliceSpawner.m_Timer.m_InitialDelay = 1f;	// the first try comes too early and is refused
			x.PoliceSpawner.m_Timer.m_SpawnTimeIntervalMin = x.PoliceSpawner.m_Timer.m_SpawnTimeIntervalMax = 2f;
		});
		Play.Click(s, "play");
		Host.Run(1.5f);
		Assert.Empty(spawned.GetComponentsInChildren<PeepGuard>());
		PeepGuard cop = null;
		Assert.True(Play.RunUntil(() => null != (cop = spawned.GetComponentsInChildren<PeepGuard>().FirstOrDefault()), 2f), "no police");
		Assert.True(s.Clock.GetElapsed() >= 2f);

		Horse h = s.Horse;
		List<float> hits = new List<float>();
		// Only damage equal to the cop's damagePerAttack is recorded, so other damage to the horse
		// is not counted.
		Messenger<float>.AddListener(s.Game.gameObject, MsgKeys.PlayerDamaged, (ref float d) => { if (d == cop.damagePerAttack) hits.Add(Time.time); });
		// The cop is placed 10 units from the horse so that it is within attack range.
		cop.transform.position = h.transform.position + new Vector3(10f, 0f, 0f);
		float evil = h.GetEvilPowerCurrent();
		Assert.True(Play.RunUntil(() => hits.Count > 0, 2f), "no attack");
		Assert.True(h.GetEvilPowerCurrent() <= evil - cop.damagePerAttack);
		Color tint = s.Camera.backgroundColor;
		// The warning tints the camera background pure red, with green and blue both at 0.
		Assert.True(tint.r > 0.5f && tint.g == 0f && tint.b == 0f, "tint r " + tint.r + " g " + tint.g);
		Assert.True(Play.RunUntil(() => s.Camera.backgroundColor.r == 0f, 2f), "the warning did not fade");	// once the attack is over

		Assert.True(Play.RunUntil(() => hits.Count > 1, 6f), "no second attack");
		// The second attack comes later than timeBetweenAttacks after the first, so the cooldown
		// holds.
		Assert.True(hits[1] - hits[0] > cop.timeBetweenAttacks, "attacked again after " + (hits[1] - hits[0]));
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void PoliceBlockTheGallopingHorseThenDieTrampledAndAreTold()
	{
		Scene s = Play.Round(PeepTests.Quiet);
		Horse h = s.Horse;
		// toCentre points toward x = 0, so both the cop and the drag lead the horse into the city
		// rather than off its edge.
		Vector3 at = h.transform.position, toCentre = at.x > 0f ? Vector3.left : Vector3.right;
		PeepGuard cop = PeepTests.Spawn(s.PolicePrefab, at + toCentre * 60f);
		Commands.Drag(s, toCentre.x * 100f, 0f);
		Assert.True(Play.RunUntil(() => h.IsState(h.StateGalloping), 1f), "no gallop");
		Assert.True(Play.RunUntil(() => h.IsState(h.StateIdle), 3f), "not blocked");
		// The horse stopped well short of the next node, blocked by the cop standing 60 units
		// away.
		Assert.True(Vector3.Distance(h.transform.position, at) < SceneBuilder.Spacing - 20f, "stopped at " + h.transform.position);
		Assert.True(cop.IsAlive());

		Host.Run(1f);
		Commands.Drag(s, toCentre.x * 100f, 0f);	// gallops on through the police
		// A second drag after a second of standing sends the horse through the cop and kills it.
		Assert.True(Play.RunUntil(() => !cop.IsAlive(), 1f), "not trampled");
		s.Data.addToScoreDestruction(10000f);	// Respect For Authority needs no police killed
		Assert.False(s.Achievements.CheckAchievementRespectForAuthority());
	}

	[Fact]
	public void GuardiansHurtTheHorseOnEachEntryOnceTheLastHitHasCooled()
	{
		Scene s = Play.Round(PeepTests.Quiet);
		Horse h = s.Horse;
		GameObject guard = new GameObject("Guard");
		// The trigger sits on the Guardians layer, a child of the guard, with a radius of 3.
		GameObject zone = new GameObject("Zone") { layer = SceneBuilder.LayerGuardians };
		zone.transform.parent = guard.transform;
		SphereCollider c = zone.AddComponent<SphereCollider>();
		c.radius = 3f;
		c.isTrigger = true;
		int hits = 0;
		Messenger<float>.AddListener(s.Game.gameObject, MsgKeys.PlayerDamaged, (ref float d) => hits++);
		// Each pass moves the guard onto the horse for 0.1 s, which should count one hit. It then
		// moves 100 units away for 0.5 s, letting the last hit cool down before the next entry.
		for (int i = 1; i <= 2; i++)
		{
			guard.transform.position = h.transform.position;
			Host.Run(0.1f);
			Assert.Equal(i, hits);
			guard.transform.position = h.transform.position + new Vector3(100f, 0f, 0f);
			Host.Run(0.5f);
		}
	}

	[Fact]
	public void DyingHelicoptersAddTheirValueAndEarnTheAchievementOnce()
	{
		Scene s = Play.Round(PeepTests.Quiet);
		for (int i = 0; i < 2; i++)
		{
			// Two police prefabs spawn 80 units above the horse and are retagged as helicopters
			// before each dies.
			PeepGuard heli = PeepTests.Spawn(s.PolicePrefab, s.Horse.transform.position + new Vector3(0f, 80f, 0f));
			heli.GetComponent<MultiTags>().tags = new List<string> { "helicopter" };
			heli.propertyValue = 5000f;
			heli.Die();
		}
		Host.Frame();
		// Both deaths add their value: 2 × 5000 = 10000.
		Assert.Equal(10000f, s.Data.getScoreDestruction());
		// Two helicopter deaths still report the achievement only once.
		Assert.Single(Social.Progress, p => p.id == AchievementKeys.GET_TO_THE_CHOPPER);
	}

	[Fact]
	public void ParticlesEnteringTheAuraHurtTheHorseOncePerParticle()
	{
		Scene s = Play.Round(PeepTests.Quiet);
		Horse h = s.Horse;
		float evil = h.GetEvilPowerCurrent();
		// A spitter below the horse, its particles flying up (the system's up axis) into the aura.
		GameObject spitter = new GameObject("Spitter");
		spitter.transform.position = h.transform.position + new Vector3(0f, -40f, 0f);
		ParticleSystem ps = spitter.AddComponent<ParticleSystem>();
		ps.loop = false;
		ps.emissionRate = 0f;
		ps.startSpeed = 40f;
		ps.startLifetime = 3f;
		ParticleProjectile shot = spitter.AddComponent<ParticleProjectile>();
		shot.damageOnHit = 2f;
		// Without being set, the projectile's target is already the horse.
		Assert.Same(h.gameObject, shot.targetToAttack);

		ps.Emit(3);
		// At a speed of 40 the particles cover about 12 of the 40 units in 0.3 s, so no damage has
		// landed yet.
		Host.Run(0.3f);
		Assert.Equal(evil, h.GetEvilPowerCurrent());
		Host.Run(0.5f);
		// Three particles at 2 damage each take 6 from evil power.
		Assert.Equal(evil - 6f, h.GetEvilPowerCurrent(), 3);
		Assert.False(ps.IsAlive());	// the particles died in the aura
		Host.Run(1f);
		// A further second brings no more damage, because each particle hurts only once and then
		// dies.
		Assert.Equal(evil - 6f, h.GetEvilPowerCurrent(), 3);
	}
}
