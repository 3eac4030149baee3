// The scene's prefabs, kept under the inactive "Prefabs" root: effects, the soul, peeps, the police guard,
// buildings (with their collapse animation) and the characters (horses). Missing art is a blank sprite.
using Pathfinding;
using SmoothMoves;
using UnityEngine;

public static partial class SceneBuilder
{
	// A one-shot (or looping) particle effect that lives about `life` seconds once played.
	static BasicEffect Fx(Scene s, string name, float life, bool loop = false, bool attach = false)
	{
		// Effects are children of the inactive Prefabs root, so they do nothing until a copy is
		// made.
		GameObject go = Obj(name, s.Prefabs);
		// Emission lasts 0.1 s at 30 particles per second, and each particle lives `life` seconds,
		// which sets how long a play lasts.
		go.With<ParticleSystem>(p => { p.loop = loop; p.duration = 0.1f; p.emissionRate = 30f; p.startLifetime = life; p.startSpeed = 2f; });
		// Callers pass attach for effects that should stay on their source, such as the eye laser
		// and the baton.
		return go.With<BasicEffect>(e => { e.m_LoopParticles = loop; e.m_AttachToSource = attach; });
	}

	static void BuildPrefabs(Scene s)
	{
		// The same soul prefab is handed to every peep and to GameManager.
		s.SoulPrefab = Obj("Soul", s.Prefabs).With<Soul>(x => { x.driftSpeed = 80f; });
		Art(s.SoulPrefab.gameObject, "Glow");

		// Peep and Pedestrian are built identically but kept separate: the first goes to
		// GameManager.peepPrefab, the second to the street peep spawner.
		s.PeepPrefab = MakePeep<Peep>(s, "Peep", "peep", 1, 8f);
		s.PedestrianPrefab = MakePeep<Peep>(s, "Pedestrian", "peep", 1, 8f);
		s.PolicePrefab = MakePolice(s);

		// The arguments are width, height, property value, landmark name and tag: a 16 by 16
		// building worth 1500, a 10 by 10 tree worth 200 tagged "tree", and a 30 by 16 landmark
		// worth 25000.
		s.BuildingPrefab = MakeBuilding(s, "Building", 16f, 16f, 1500f, null, null);
		s.TreePrefab = MakeBuilding(s, "Tree", 10f, 10f, 200f, null, "tree");
		s.LandmarkPrefab = MakeBuilding(s, "City Hall", 30f, 16f, 25000f, "City Hall", null);
		// Only the landmark's collapse effect chains a smoke effect.
		s.LandmarkPrefab.FXBuildingCollapsePrefab.m_ChainEffect = Fx(s, "FX Smoke", 1.5f);
		// The landmark has no tag, so it keeps a Lights sprite, here with a 120 by 60 lights
		// rectangle.
		s.LandmarkPrefab.lightsRectWidth = 120f;
		s.LandmarkPrefab.lightsRectHeight = 60f;

		// Speed 30 with 100 evil, and speed 40 with 120 evil; MakeHorse sets their mover maxSpeed
		// to 60 and 80.
		s.Characters = new[] { MakeHorse(s, "Horse", 30f, 100f), MakeHorse(s, "Nightmare", 40f, 120f) };
		// Entry i's prefab is s.Characters[i]; the UI builder's store makes one select button per
		// entry, passing its index.
		s.Tables.characters = new[] {
			new StaticData.CharacterData { title = "Bronze Stallion", description = "The statue from the square.", cost = 0, prefab = s.Characters[0] },
			new StaticData.CharacterData { title = "Nightmare", description = "Faster, hungrier.", cost = 10000, prefab = s.Characters[1] } };
		s.Tables.chaseObjectPrefab = Obj("Chase Target", s.Prefabs);
		string[] powers = { "Double Souls", "Soul Magnet", "Invincibility", "Speed Boost" };
		// Each power-up gets its own empty prefab; the four lengths and three costs sit beside
		// totalPowerUpLevels 3, so change them together.
		s.Tables.powerUps = System.Array.ConvertAll(powers, p => new StaticData.PowerUpData {
			title = p, description = p + " for a while.", prefab = Obj("PowerUp " + p, s.Prefabs),
			lengthPerLevel = new[] { 5f, 10f, 15f, 20f }, costPerLevel = new[] { 500, 1000, 2000 } });
		s.Tables.totalPowerUpLevels = 3;
		s.Tables.missions = new[] {
			new StaticData.MissionData { goal = 100000, description = "Cause $100,000 of damage" },
			new StaticData.MissionData { goal = 50, description = "Eat 50 souls" },
			new StaticData.MissionData { goal = 10, description = "Void 10 acres" } };
	}

	/// <summary>
	/// T lets the police guard reuse the whole peep setup and add a PeepGuard where a plain peep
	/// gets a Peep; T is added last, once all its parts exist.
	/// </summary>
	static T MakePeep<T>(Scene s, string name, string tag, int hp, float speed) where T : Peep
	{
		GameObject p = Obj(name, s.Prefabs, 0f, 0f, LayerPeeps);
		// The tag goes through MultiTags, not GameObject.tag.
		Tags(p, tag);
		// A kinematic Rigidbody lets the trigger colliders report contacts while scripts move the
		// peep.
		p.With<Rigidbody>(r => r.isKinematic = true);
		// The 1.5-radius body sphere is the collider used to check spawn placement.
		SphereCollider body = Sphere(p, 1.5f);
		GameObject bones = Obj("Body", p);
		// "Run" loops every 0.6 s and "Die" plays once for 1 s; "Die" is the name given in
		// animNameDeaths below.
		BoneAnimation anim = bones.With<BoneAnimation>(a => { a.AddClip("Run", 0.6f, true); a.AddClip("Die", 1f, false); });
		Art(bones, "Sprite");
		// Sight lives on its own child, on the Vision layer with a 15-unit sphere, apart from the
		// 1.5-unit body.
		GameObject vision = Obj("Vision Sphere", p, 0f, 0f, LayerVision);
		Sphere(vision, 15f);
		vision.With<VisionSphereRelay>();
		// Three units above the peep, with no emission rate, so it emits nothing by itself.
		ParticleSystem surprise = Obj("Surprise", p, 0f, 3f).With<ParticleSystem>(ps => { ps.loop = false; ps.emissionRate = 0f; ps.startLifetime = 0.5f; });
		GameObject shadow = Art(p, "Shadow").gameObject;
		p.With<Spawnable>(sp => { sp.startingHitPoints = hp; sp.colliderForValidSpawnPlacement = body; sp.m_DeathEffect = Fx(s, name + " FX Poof", 0.3f); });
		p.With<Seeker>();
		// The mover starts at its top speed, and minSpeed is 60% of it: 8 gives 4.8 for peeps, 9
		// gives 5.4 for police.
		p.With<MoverPathfinder>(m => { m.speed = m.maxSpeed = speed; m.minSpeed = speed * 0.6f; m.objectsToFlip = new[] { bones }; });
		return p.With<T>(x => {
			x.myBoneAnimation = anim;
			x.soulPrefab = s.SoulPrefab;
			x.fxSurprise = surprise;
			x.fxBackground = shadow;
			// Every effect name starts with the peep's name, so Peep, Pedestrian and Police each
			// get their own copies.
			x.fxDeaths = new[] { Fx(s, name + " FX Death", 0.5f) };
			x.animNameDeaths = new[] { "Die" };
			x.FXPeepHitPrefab = Fx(s, name + " FX Hit", 0.2f);
			x.fxSpawn = Fx(s, name + " FX Spawn", 0.3f);
		});
	}

	// A police guard: chases the horse, attacks in range (stance, then attack with its triggers), blocks it.
	static PeepGuard MakePolice(Scene s)
	{
		// Police reuse the peep base with 2 hit points, speed 9 and the "police" tag, keeping the
		// Run and Die clips.
		PeepGuard g = MakePeep<PeepGuard>(s, "Police", "police", 2, 9f);
		GameObject body = g.myBoneAnimation.gameObject;
		// Hand and Foot are the points the attack triggers below are attached to.
		Transform hand = Obj("Hand", body, 2f, 1f).transform, foot = Obj("Foot", body, 0f, -2f).transform;
		BoneAnimation a = g.myBoneAnimation;
		a.AddClip("Stance", 0.5f, false);
		// Fires at 0.5 s, the end of the stance clip.
		a.AddUserTrigger("Stance", 0.5f, "Stance End");
		a.AddClip("Attack", 1f, false);
		// On the 1 s attack clip, triggers fire at 0.2, 0.5, 0.6 and 0.9 s, in that order; only
		// "Stomp" is on the foot. Their names match fxAttackStart, fxAttackMid, fxStomp and
		// fxAttackEnd set below.
		a.AddUserTrigger("Attack", 0.2f, "Attack Start", hand);
		a.AddUserTrigger("Attack", 0.5f, "Attack Mid", hand);
		a.AddUserTrigger("Attack", 0.6f, "Stomp", foot);
		a.AddUserTrigger("Attack", 0.9f, "Attack End", hand);

		// A 3-unit sphere on the Guardians layer, the layer GameManager.layerGuardians masks.
		GameObject zone = Obj("Guard Zone", g.gameObject, 0f, 0f, LayerGuardians);
		Sphere(zone, 3f);
		zone.With<BlockPlayerMovementListener>();
		// The baton sits 4 units ahead of the body on the AntiHorse layer, with a looping effect
		// attached to it.
		GameObject baton = Obj("Baton", body, 4f, 0f, LayerAntiHorse);
		Sphere(baton, 5f);
		g.superAttack = baton.With<SuperPower>(p => p.fxPower = Fx(s, "FX Baton", 0.3f, true, true));

		g.speechType = PeepManager.SpeechTypes.Militant;
		g.attackRange = new Vector3(15f, 15f, 5f);
		g.alwaysMoveTowardsHorse = true;
		g.propertyValue = 500f;
		g.fxAttackStart = Fx(s, "FX Attack Start", 0.2f);
		g.fxAttackMid = Fx(s, "FX Attack Mid", 0.2f);
		g.fxAttackEnd = Fx(s, "FX Attack End", 0.2f);
		g.fxStomp = Fx(s, "FX Stomp", 0.3f);
		g.tryToRunAwayFromHorse = false;
		MoverPathfinder mover = g.GetComponent<MoverPathfinder>();
		// The chained assignment sets both flags to true.
		mover.calculateNewPathAtEveryWaypoint = mover.accelerateBetweenMinMaxSpeeds = true;
		return g;
	}

	// A building: a trigger box the horse tramples; its background sprite's Animator plays "Collapsing",
	// whose end event tells the building (through AnimationFinishedRelay) that the collapse is finished.
	static Building MakeBuilding(Scene s, string name, float w, float h, float value, string landmark, string tag)
	{
		GameObject b = Obj(name, s.Prefabs, 0f, 0f, LayerBuildings);
		if (null != tag) Tags(b, tag);
		// The box is a trigger with the helper's default depth of 10.
		BoxCollider box = Box(b, w, h);
		SpriteRenderer bg = Art(b, "BG");
		// "Collapsing" lasts 1 s and raises "OnAnimationFinished" at its end; the relay below
		// names the building's object as the receiver.
		bg.gameObject.With<Animator>(a => { a.AddState("Idle", 0f); a.AddState("Collapsing", 1f, "OnAnimationFinished"); });
		bg.gameObject.With<AnimationFinishedRelay>(r => r.receiver = b);
		// Only untagged buildings, the plain building and the landmark, get a Lights sprite; trees
		// do not.
		SpriteRenderer lights = null == tag ? Art(b, "Lights") : null;
		// Plain buildings get a fixed mask, the landmark a dynamic one (useDynamicMask below), and
		// trees none.
		if (null == tag && null == landmark) b.With<SpriteMask>();	// a fixed mask, shown by SpriteMaskManager at spawn
		b.With<Spawnable>(sp => { sp.startingHitPoints = 1; sp.colliderForValidSpawnPlacement = box; sp.m_DeathEffect = Fx(s, name + " FX Rubble", 0.5f); });
		BasicEffect hit = Fx(s, name + " FX Hit", 0.2f);
		// A hit also plays a 0.3 s "Shake" clip on the building.
		hit.m_AnimationToPlayOnObject = new AnimationClip { name = "Shake", length = 0.3f };
		return b.With<Building>(x => {
			x.propertyValue = value;
			x.isLandmark = null != landmark;
			x.landmarkName = landmark ?? "";
			x.spriteBG = bg;
			x.spriteLights = lights;
			x.FXBuildingHitPrefab = hit;
			x.FXBuildingCollapsePrefab = Fx(s, name + " FX Collapse", 1f);
			x.minSouls = 1;
			// Each collapse may yield between 1 and 2 souls, or between 1 and 4 for the landmark.
			x.maxSouls = null != landmark ? 4 : 2;
			x.useDynamicMask = null != landmark;	// a mask made at collapse
			// The mask matches the collider: 16 by 16 for a plain building, 30 by 16 for the
			// landmark.
			x.spriteMaskSize = new Vector2(w, h);
		});
	}

	// A character: the horse with its mover, bone animation (clips and user triggers), mouth, direction
	// arrow, eye laser and destruction aura.
	static GameObject MakeHorse(Scene s, string name, float speed, float evil)
	{
		GameObject h = Obj(name, s.Prefabs, 0f, 0f, LayerHorse);
		h.With<Rigidbody>(r => r.isKinematic = true);
		// A 5-unit body sphere, inside the 18-unit destruction aura built below.
		Sphere(h, 5f);
		GameObject body = Obj("Body", h);
		Art(body, "Sprite");
		Transform hoof = Obj("Hoof", body, 2f, -4f).transform;
		// "Statue to Stand" (2 s) and "RearUp" (1.2 s) fire their completion triggers at their
		// last frame; looping "Gallop" (0.5 s) fires "Hoof-Ground" twice a cycle, at 0.1 and 0.35
		// s. "Gallop to Statue" has no trigger.
		BoneAnimation anim = body.With<BoneAnimation>(a => {
			a.AddClip("Statue to Stand", 2f, false);
			a.AddUserTrigger("Statue to Stand", 2f, "StatueToStand-Complete");
			a.AddClip("Stand", 1f, true);
			a.AddClip("Gallop", 0.5f, true);
			a.AddUserTrigger("Gallop", 0.1f, "Hoof-Ground", hoof);
			a.AddUserTrigger("Gallop", 0.35f, "Hoof-Ground", hoof);
			a.AddClip("RearUp", 1.2f, false);
			a.AddUserTrigger("RearUp", 1.2f, "RearUp-Complete");
			a.AddClip("Gallop to Statue", 1.5f, false);
		});
		GameObject mouth = Obj("Mouth", body, 6f, 4f);

		GameObject arrow = Obj("Direction Arrow", h);
		// The three arrows start inactive and fully transparent, the same colour as
		// colorDeactivated, so nothing shows until the arrow activates them.
		SpriteRenderer[] arrows = new SpriteRenderer[3];
		for (int i = 0; i < arrows.Length; i++)
		{
			arrows[i] = Art(arrow, "Arrow " + (i + 1));
			arrows[i].color = new Color(1f, 1f, 1f, 0f);
			arrows[i].gameObject.SetActive(false);
		}
		DirectionArrow direction = arrow.With<DirectionArrow>(d => { d.spriteRenderers = arrows; d.colorActivated = Color.white; d.colorDeactivated = new Color(1f, 1f, 1f, 0f); });

		GameObject laser = Obj("Eye Laser", body, 10f, 4f);
		// The eye laser uses GameObject.tag, unlike the aura, which uses MultiTags.
		laser.tag = "EyeLaser";
		Sphere(laser, 8f);
		SuperPower eye = laser.With<SuperPower>(p => p.fxPower = Fx(s, name + " FX Eye Laser", 0.3f, true, true));

		GameObject aura = Obj("Destruction Aura", h);
		Tags(aura, "horseaura");
		Sphere(aura, 18f);
		aura.With<HorseAura>();

		// maxSpeed leaves room for stacked swipes (speedFactor up to 2), which the mover clamps to it.
		h.With<MoverNearestNodeInDirection>(m => { m.speed = speed; m.maxSpeed = speed * 2f; m.minSpeed = 10f; m.objectsToFlip = new[] { body }; });
		// Speed levels 0 and 1 share one dust effect, and levels 2 and 3 share one blast effect.
		BasicEffect hoofDust = Fx(s, name + " FX Hoof Dust", 0.3f), hoofBlast = Fx(s, name + " FX Hoof Blast", 0.6f);
		h.With<Horse>(x => {
			x.myEyeLaser = eye;
			x.myMouth = mouth;
			x.directionArrow = direction;
			x.destructionAura = aura;
			x.myBoneAnimation = anim;
			// Evil power starts full, at the character's maximum.
			x.maxEvilPower = x.evilPowerCurrent = evil;
			x.FX_HoofSpeedLevel0 = x.FX_HoofSpeedLevel1 = hoofDust;
			x.FX_HoofSpeedLevel2 = x.FX_HoofSpeedLevel3 = hoofBlast;
			x.fxDamageTaken = Fx(s, name + " FX Damage", 0.3f);
			x.FX_HorseVaporize = Fx(s, name + " FX Vaporize", 2f);
			x.FX_HorseSpawn = Fx(s, name + " FX Spawn", 1f);
		});
		return h;
	}
}
