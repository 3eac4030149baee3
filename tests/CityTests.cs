// The city: trampling buildings (J5), pooled buildings, blocks spawning and culling, spawn positions,
// blocks turning void, and level save and load (J16), through the example's scene.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CityTests
{
	// Test helper: counts pool spawns of the prefab it is put on and lists the instances made from it.
	class Tracked : MonoBehaviour
	{
		public static int Spawns;
		public static readonly List<GameObject> Made = new List<GameObject>();
		void Awake() { Made.Add(gameObject); }
		void OnSpawned() { Spawns++; }
	}

	// Exposes the spawner's position search.
	class SpotFinder : Spawner
	{
		public bool Find(Collider prefab, out Vector3 spot) { spot = Vector3.zero; return GetNewObjectPosition(prefab, ref spot); }
	}

	static CityBlock Block(Scene s, int i, int j) { return s.Blocks.Find(b => b.name == "Block " + i + "," + j); }

	static int Standing(CityBlock b) { return b.GetComponentsInChildren<Building>().Length; }

	// A collider on the horse's layer (as a hoof would be), put at that spot.
	static GameObject Hoof(Vector3 at)
	{
		GameObject go = new GameObject("Hoof") { layer = SceneBuilder.LayerHorse };
		go.transform.position = at;
		SphereCollider c = go.AddComponent<SphereCollider>();
		c.radius = 3f;
		c.isTrigger = true;
		return go;
	}

	[Fact]
	public void GallopingHorseTramplesLandmarkIntoScoreNoticePeepsAndDespawn()
	{
		Scene s = Play.Round(sc => {
			Play.HorseAt(sc, Vector3.zero);
			sc.Characters[0].GetComponent<Mover>().speed = 15f;	// slow enough to stay on the landmark for a second hit
			sc.LandmarkPrefab.GetComponent<Spawnable>().startingHitPoints = 2;
			sc.BuildingPrefab.GetComponent<Spawnable>().startingHitPoints = sc.TreePrefab.GetComponent<Spawnable>().startingHitPoints = 100;
			sc.PeepPrefab.gameObject.AddComponent<Tracked>();
		});
		Tracked.Spawns = 0;
		Building landmark = Block(s, 2, 2).GetComponentInChildren<Building>();	// on the south side of its block, by the road y = 0
		Spawnable life = landmark.GetComponent<Spawnable>();
		Commands.Drag(s, 50f, 0f);

		Assert.True(Play.RunUntil(() => life.GetHitPoints() == 1, 3f), "the landmark was not hit");
		Color flash = s.Gui.colorDamageFlash, now = landmark.spriteBG.color;
		Assert.True(Mathf.Abs(now.r - flash.r) + Mathf.Abs(now.g - flash.g) + Mathf.Abs(now.b - flash.b) < 0.15f, "no hit flash");
		Assert.Equal(0f, s.Data.getScoreDestruction());

		Assert.True(Play.RunUntil(() => s.Data.GetBuildingDestructionCount(landmark) == 1, 2f), "the landmark did not collapse");
		Assert.Equal(landmark.propertyValue, s.Data.getScoreDestruction());
		Assert.True(s.Destruction.textNotification.gameObject.activeInHierarchy);
		Assert.Equal("City Hall Destroyed!", s.Destruction.textNotification.text);
		Assert.Equal(0, Tracked.Spawns);
		Assert.True(landmark.gameObject.activeSelf);	// still collapsing

		Assert.True(Play.RunUntil(() => !landmark.gameObject.activeSelf, 2f), "the rubble did not despawn");
		Assert.InRange(Tracked.Spawns, landmark.minSouls, landmark.maxSouls);
		Assert.False(life.GetSpawnNode().IsAlive());	// its spot stays empty
		Assert.Equal(landmark.propertyValue, s.Data.getScoreDestruction());
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void CollapsedBuildingSpawnsAgainWithFullHitPoints()
	{
		Scene s = Play.Round();
		Vector3 lot = new Vector3(600f, 600f, 0f);	// away from the city
		Hoof(lot);
		for (int cycle = 1; cycle <= 2; cycle++)
		{
			Transform b = PoolBoss.Spawn(s.BuildingPrefab.transform, lot, Quaternion.identity);
			Assert.Equal(1, b.GetComponent<Spawnable>().GetHitPoints());	// 0 after the last collapse
			Assert.True(b.GetComponent<Building>().spriteLights.gameObject.activeSelf);

			Assert.True(Play.RunUntil(() => !b.gameObject.activeSelf, 3f), "cycle " + cycle + ": not trampled and despawned");
			Assert.Equal(cycle * s.BuildingPrefab.propertyValue, s.Data.getScoreDestruction());
		}
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void BuildingHitOnceThenPooledTakesItsNewColourWhenSpawnedAgain()
	{
		Scene s = Play.Round(sc => sc.BuildingPrefab.GetComponent<Spawnable>().startingHitPoints = 100);
		Vector3 lot = new Vector3(600f, 600f, 0f);	// away from the city
		Transform b = PoolBoss.Spawn(s.BuildingPrefab.transform, lot, Quaternion.identity);
		GameObject hoof = Hoof(lot);
		Host.Run(0.1f);
		Assert.Equal(99, b.GetComponent<Spawnable>().GetHitPoints());
		hoof.transform.position = lot + new Vector3(0f, 100f, 0f);
		Host.Run(1.5f);	// the flash is over

		PoolBoss.Despawn(b);
		Assert.Same(b, PoolBoss.Spawn(s.BuildingPrefab.transform, lot, Quaternion.identity));
		Color fresh = new Color(0.2f, 0.4f, 0.6f, 1f);
		Messenger<Color>.Broadcast(b.gameObject, MsgKeys.ApplyColor, ref fresh);	// as a spawner colours its spawns
		Host.Run(0.1f);
		Assert.Equal(fresh, b.GetComponent<Building>().spriteBG.color);
	}

	[Fact]
	public void FailedSpawnSearchIsRetriedOnlyWhileTheRoundLasts()
	{
		Transform spawned = null;
		LayerMask streets = 0;
		Scene s = Play.Round(sc => {
			spawned = PeepTests.Collect(sc);	// police need 15 s of play, so only peeps could come
			streets = sc.PeepSpawner.m_CollisionFilter;
			sc.PeepSpawner.m_CollisionFilter = ~0;	// its own box too: no spot is ever free
		});
		Host.Run(2f);
		Assert.Empty(spawned.GetComponentsInChildren<Peep>());
		Play.Click(s, "pause");
		Play.Click(s, "menu");
		s.PeepSpawner.m_CollisionFilter = streets;
		Host.Run(1f);
		Assert.Empty(spawned.GetComponentsInChildren<Peep>());
	}

	[Fact]
	public void BlockSpawnsItsBuildingsOnceInViewAndCullsThemWhenTheCullerLeaves()
	{
		Scene s = Play.Round(sc => Play.HorseAt(sc, Vector3.zero));
		CityBlock near = Block(s, 1, 1), far = Block(s, 3, 3);
		int nodes = near.GetComponentsInChildren<SpawnNode>().Length;
		Assert.Equal(nodes, Standing(near));
		Assert.Equal(0, Standing(far));
		Host.Run(1f);
		Assert.Equal(nodes, near.GetComponentsInChildren<Building>(true).Length);	// spawned once, no more

		s.Horse.transform.position = new Vector3(240f, 240f, 0f);	// the camera follows to the far corner
		Host.Run(0.5f);
		Assert.Equal(0, Standing(near));	// back in the pool (the far block may take them from there)
		Assert.Equal(far.GetComponentsInChildren<SpawnNode>().Length, Standing(far));

		s.Horse.transform.position = Vector3.zero;	// back: each node spawns again
		Host.Run(0.5f);
		Assert.Equal(nodes, Standing(near));
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void SpawnPositionAvoidsFilterLayersAndCameraViewOrGivesUp()
	{
		Scene s = Play.Round(sc => Play.HorseAt(sc, Vector3.zero));
		SpotFinder finder = new GameObject("Spot Finder").AddComponent<SpotFinder>();
		BoxCollider area = finder.gameObject.AddComponent<BoxCollider>();
		area.size = new Vector3(480f, 480f, 10f);	// the whole city
		finder.m_CollisionFilter = (1 << SceneBuilder.LayerBuildings) | (1 << SceneBuilder.LayerBlocks);
		finder.m_CameraToSpawnAwayFrom = s.Camera;
		Collider peep = s.PedestrianPrefab.GetComponent<Spawnable>().colliderForValidSpawnPlacement;
		float r = ((SphereCollider)peep).radius, halfW = SceneBuilder.ViewHalfHeight * Screen.width / Screen.height;

		for (int i = 0; i < 20; i++)
		{
			Vector3 p;
			Assert.True(finder.Find(peep, out p));
			Assert.Equal(0f, p.z);
			Assert.False(Physics.CheckSphere(p, r, finder.m_CollisionFilter), "overlaps a block or building at " + p);
			Assert.True(Mathf.Abs(p.x) > halfW || Mathf.Abs(p.y) > SceneBuilder.ViewHalfHeight, "in view at " + p);
		}

		Vector3 none;
		finder.transform.position = new Vector3(180f, 180f, 0f);	// inside a block
		area.size = new Vector3(40f, 40f, 10f);
		Assert.False(finder.Find(peep, out none));
		finder.transform.position = new Vector3(0f, 20f, 0f);	// on a road, but in view
		area.size = new Vector3(4f, 30f, 10f);
		Assert.False(finder.Find(peep, out none));
		finder.m_CameraToSpawnAwayFrom = null;
		Assert.True(finder.Find(peep, out none));
		Assert.False(finder.Find(null, out none));	// no collider to place
	}

	[Fact]
	public void LastBuildingDestroyedOpensTheBlocksVoidOnce()
	{
		Scene s = Play.Round(sc => Play.HorseAt(sc, Vector3.zero));
		CityBlock block = Block(s, 2, 2);	// the landmark's block: one building
		Voidable voidable = block.GetComponent<Voidable>();
		Building landmark = block.GetComponentInChildren<Building>();
		Assert.False(voidable.isVoid);

		GameObject hoof = Hoof(landmark.transform.position);
		Host.Run(0.1f);
		Assert.True(voidable.isVoid);
		float area = voidable.GetSurfaceArea();
		Assert.Equal(SceneBuilder.BlockSize * SceneBuilder.BlockSize, area);
		Assert.Equal(area, s.Data.getScoreAreaVoided());
		Assert.Equal(area * 4f * 2.471055e-4f, s.Data.getScoreAreaVoidedInAcres(), 3);	// one unit is 4 square metres
		Assert.Equal(area * 2.471055e-4f, s.Horse.GetVoidPowerCurrent(), 3);

		hoof.transform.position = new Vector3(60f, 300f, 0f);	// out of the block and back in
		Host.Run(0.1f);
		hoof.transform.position = landmark.transform.position;
		Host.Run(2f);
		Assert.Equal(area, s.Data.getScoreAreaVoided());
		Assert.Equal(area * 2.471055e-4f, s.Horse.GetVoidPowerCurrent(), 3);
		Assert.False(Block(s, 1, 1).GetComponent<Voidable>().isVoid);	// a block with buildings left stays
	}

	// A scene with a LevelSerializer that can make crates.
	static GameObject WithSerializer(Scene sc, out LevelSerializer serializer)
	{
		GameObject crate = new GameObject("Crate");
		crate.transform.parent = sc.Prefabs.transform;
		crate.AddComponent<LevelSerialized>();
		crate.AddComponent<Tracked>();
		GameObject level = new GameObject("Level");
		level.transform.parent = sc.Root.transform;
		serializer = level.AddComponent<LevelSerializer>();
		serializer.m_PrefabList = new[] { crate };
		serializer.m_GlobalMessageFields = new string[0];	// as the engine gives a serialized array
		return crate;
	}

	[Fact]
	public void LevelSerializerSavesRegisteredObjectsAndRestoresThemFromPrefabs()
	{
		GameObject crate = null;
		LevelSerializer serializer = null;
		Play.NewScene(sc => crate = WithSerializer(sc, out serializer));
		GameObject a = Utilities.InstantiatePrefab(crate), b = Utilities.InstantiatePrefab(crate), gone = Utilities.InstantiatePrefab(crate);
		a.transform.position = new Vector3(10f, 20f, 0f);
		b.transform.position = new Vector3(-30f, 5f, 0f);
		b.transform.localScale = new Vector3(2f, 3f, 1f);
		new GameObject("Not From A Prefab").AddComponent<LevelSerialized>();	// saved with no prefab, not restored
		Object.Destroy(gone);
		Host.Frame();
		Messenger.Broadcast(serializer.gameObject, "SaveGameState");
		Assert.Equal(3, PlayerPrefs.GetInt("NumObjs"));
		Assert.Equal(-1, PlayerPrefs.GetInt("pf2"));

		string saved = PlayerPrefs.FilePath;
		Tracked.Made.Clear();
		Play.NewScene(sc => { WithSerializer(sc, out serializer); PlayerPrefs.FilePath = saved; });
		List<Vector3> at = Tracked.Made.Where(m => m).Select(m => m.transform.position).ToList();
		Assert.Equal(new[] { new Vector3(10f, 20f, 0f), new Vector3(-30f, 5f, 0f) }, at);
		Assert.Equal(new Vector3(2f, 3f, 1f), Tracked.Made[1].transform.localScale);
		Assert.NotNull(Tracked.Made[1].GetComponent<PrefabPointer>());
	}
}
