// The example's scene, built in code the way the engine loads a scene file: objects, components, field
// values, references, layers and tags under an inactive root that is then activated; prefabs stay under
// a root that is never activated. Tests build a fresh scene with SceneBuilder.Build() and reach the key
// objects through the returned Scene.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
	public GameObject Root, Prefabs;
	public DebugManager DebugSettings;
	public GameManager Game;
	public DataManager Data;
	public StaticData Tables;
	public AchievementsManager Achievements;
	public GUIManager Gui;
	public PeepManager PeepTalk;
	public Stopwatch Clock;
	public Camera Camera;
	public Roads Roads;
	public AstarPath Graph;
	public SAMCity City;
	public readonly List<CityBlock> Blocks = new List<CityBlock>();
	public SpawnerBatch PeepSpawner, PoliceSpawner;
	public GameObject[] Characters;
	public Building BuildingPrefab, TreePrefab, LandmarkPrefab;
	public Peep PeepPrefab, PedestrianPrefab;	// peeps out of the rubble (GameManager.peepPrefab), peeps of the street spawner
	public PeepGuard PolicePrefab;
	public Soul SoulPrefab;

	// UI: panels by name (MainMenu, HUD, Curtains, Pause, EndGame, Scrapbook, HowToPlay, Store) and the panel scripts.
	public readonly Dictionary<string, GameObject> Panels = new Dictionary<string, GameObject>();
	public readonly List<Button> Buttons = new List<Button>();
	public PanelMainMenu MainMenu;
	public PanelOfDestruction Destruction;
	public PanelOfEvil Evil;
	public PanelOfVoid Void;
	public PanelStartCurtains Curtains;
	public PanelEndGame EndGame;
	public PanelScrapbook Scrapbook;
	public PanelHowToPlay HowToPlay;
	public PanelBossAnnounce BossAnnounce;
	public PanelHitPoints HitPoints;
	public SpeechBubble Bubble;
	public Text VersionText;

	public Horse Horse { get { return Game.GetTheHorse(); } }

	// The button of that name a player can press now (shown and interactable), else null.
	public Button Button(string name)
	{
		return Buttons.Find(b => b && b.name == name && b.gameObject.activeInHierarchy && b.interactable);
	}

	public bool IsOpen(string panel) { return Panels[panel].activeInHierarchy; }
}

public static partial class SceneBuilder
{
	// Layers as the project's tag manager names them.
	public const int LayerUI = 5, LayerHorse = 8, LayerAntiHorse = 9, LayerGuardians = 10, LayerActivator = 11,
		LayerCuller = 12, LayerBoundaries = 13, LayerNavBlockers = 14, LayerWaypoints = 15, LayerBuildings = 16,
		LayerPeeps = 17, LayerBlocks = 18, LayerVision = 19;
	static readonly string[] layerNames = { "Horse", "AntiHorse", "Guardians", "SpawnablesActivator", "SpawnablesCuller",
		"FinalBoundaries", "HorseNavigationBlockers", "Waypoints", "Buildings", "Peeps", "CityBlocks", "Vision" };

	// Roads: a Grid x Grid lattice of nodes Spacing apart, centred on the origin; blocks fill the squares between.
	public const int Grid = 5;
	public const float Spacing = 120f, BlockSize = 100f;
	// The orthographic camera shows 2 * ViewHalfHeight units from bottom to top.
	public const float ViewHalfHeight = 60f;

	static readonly Sprite blank = new Sprite { name = "placeholder" };

	// Resets the engine (objects, time, random seed), builds the scene, lets `setup` change it while it is
	// still inactive, activates it, runs its first frame and tells it the application started (the engine's
	// launch OnApplicationPause(false)). The main menu is then open.
	public static Scene Build(Action<Scene> setup = null)
	{
		Host.Reset();
		for (int i = 0; i < layerNames.Length; i++) LayerMask.SetLayerName(LayerHorse + i, layerNames[i]);
		Scene s = new Scene { Root = new GameObject("Scene"), Prefabs = new GameObject("Prefabs") };
		s.Root.SetActive(false);
		s.Prefabs.SetActive(false);

		BuildManagers(s);
		BuildRoads(s);
		BuildPrefabs(s);
		BuildCity(s);
		BuildCamera(s);
		BuildUi(s);
		WireGameManager(s);

		if (null != setup) setup(s);
		s.Root.SetActive(true);
		Host.Frame();
		Host.ApplicationPause(false);
		return s;
	}

	// ---- helpers ----

	static GameObject Obj(string name, GameObject parent, float x = 0f, float y = 0f, int layer = -1)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, 0f);
		go.layer = layer >= 0 ? layer : parent.layer;
		return go;
	}

	static T With<T>(this GameObject go, Action<T> init = null) where T : Component
	{
		T c = go.AddComponent<T>();
		if (null != init) init(c);
		return c;
	}

	static BoxCollider Box(GameObject go, float w, float h, float d = 10f)
	{
		return go.With<BoxCollider>(c => { c.size = new Vector3(w, h, d); c.isTrigger = true; });
	}

	static SphereCollider Sphere(GameObject go, float r)
	{
		return go.With<SphereCollider>(c => { c.radius = r; c.isTrigger = true; });
	}

	static SpriteRenderer Art(GameObject parent, string name)
	{
		return Obj(name, parent).With<SpriteRenderer>(r => r.sprite = blank);
	}

	static void Tags(GameObject go, params string[] tags)
	{
		go.With<MultiTags>(m => m.tags.AddRange(tags));
	}

	// ---- managers ----

	static void BuildManagers(Scene s)
	{
		s.DebugSettings = Obj("DebugManager", s.Root).With<DebugManager>();
		s.Game = Obj("GameManager", s.Root).With<GameManager>(g => g.runInBackground = true);
		s.Data = Obj("DataManager", s.Root).With<DataManager>();
		s.Tables = Obj("StaticData", s.Root).With<StaticData>();
		Obj("PowerUpManager", s.Root).With<PowerUpManager>();
		Obj("SocialManager", s.Root).With<SocialManager>();
		s.Achievements = Obj("AchievementsManager", s.Root).With<AchievementsManager>();

		GameObject talk = Obj("PeepManager", s.Root);
		s.PeepTalk = talk.With<PeepManager>(m => {
			m.peepAboutHorse = Speech(talk, "About Horse", "The statue is alive!", "Run, it's the horse!", "My car! My beautiful car!", "Is that... a horse?");
			m.peepMilitant = Speech(talk, "Militant", "Halt, horse!", "Back to your pedestal!", "Surround it!");
			m.peepPriestly = Speech(talk, "Priestly", "Begone, foul beast!", "The souls are not yours!");
		});
		Obj("SpriteMaskManager", s.Root).With<SpriteMaskManager>();
		Obj("StartupSettingsManager", s.Root).With<StartupSettingsManager>();
	}

	static SpeechList Speech(GameObject parent, string name, params string[] lines)
	{
		return Obj(name, parent).With<SpeechList>(l => l.statements = lines);
	}

	// ---- roads: the point graph the horse and peeps travel, and the swipe target ----

	static void BuildRoads(Scene s)
	{
		PointGraph graph = new PointGraph();
		GraphNode[,] nodes = new GraphNode[Grid, Grid];
		float o = (Grid - 1) * Spacing / 2f;
		for (int i = 0; i < Grid; i++)
			for (int j = 0; j < Grid; j++)
			{
				nodes[i, j] = graph.AddNode(new Vector3(i * Spacing - o, j * Spacing - o, 0f));
				if (i > 0) graph.Connect(nodes[i - 1, j], nodes[i, j]);
				if (j > 0) graph.Connect(nodes[i, j - 1], nodes[i, j]);
			}
		s.Graph = Obj("Pathfinding", s.Root).With<AstarPath>(a => a.graphs = new NavGraph[] { graph });

		GameObject target = Obj("Target Destination", s.Root);
		target.tag = "TargetDestination";
		s.Roads = Obj("Roads", s.Root).With<Roads>(r => {
			r.nodeGraph = s.Graph;
			r.targetTransform = target.transform;
			r.isSwipeMode = true;
		});
	}

	// ---- the city: blocks between the roads, each spawning buildings on its nodes ----

	static void BuildCity(Scene s)
	{
		GameObject city = Obj("City", s.Root, 0f, 0f, LayerBlocks);
		s.City = city.With<SAMCity>();
		ColorPresets colors = city.With<ColorPresets>(c => c.colors = new[] {
			new Color(0.8f, 0.75f, 0.7f), new Color(0.6f, 0.65f, 0.8f), new Color(0.9f, 0.85f, 0.6f), new Color(0.7f, 0.8f, 0.7f) });
		float o = (Grid - 2) * Spacing / 2f, e = BlockSize * 0.4f;
		for (int i = 0; i < Grid - 1; i++)
			for (int j = 0; j < Grid - 1; j++)
			{
				bool landmark = i == 2 && j == 2, park = i == 0 && j == Grid - 2;
				GameObject block = Obj("Block " + i + "," + j, city, i * Spacing - o, j * Spacing - o);
				Box(block, BlockSize, BlockSize);
				if (i == 1 && j == 1) Tags(block, "platte");
				Building[] kinds = landmark ? new[] { s.LandmarkPrefab } : park ? new[] { s.TreePrefab }
					: new[] { s.BuildingPrefab, s.BuildingPrefab, s.BuildingPrefab, s.TreePrefab };
				// Two nodes along each side, clear of the crossings (a horse standing on a node reaches no
				// building); the landmark stands alone in the middle of its south side.
				int n = 0;
				for (int side = 0; side < 4; side++)
					for (int k = -1; k <= 1; k += 2)
					{
						if (landmark && (side != 0 || k > 0)) continue;
						float along = landmark ? 0f : k * e * 0.55f, across = side % 2 == 0 ? -e : e;
						float x = side < 2 ? along : across, y = side < 2 ? across : along;
						Obj("Spawn Node " + n, block, x, y).With<SpawnNode>(node => node.sortOrder = n++);
					}
				block.With<SpawnerBatchByNodes>(sp => {
					sp.m_SpawnablePrefabs = Array.ConvertAll(kinds, k => k.GetComponent<Spawnable>());
					sp.m_MaxNumberAlive = n;
					sp.m_NumBatchesToSpawn = -1;
					sp.spawnOnGameStart = false;
					sp.chanceToSkipNode = 0f;
					sp.assignToParentTransform = block.transform;
					sp.dynamicColorPresets = colors;
				});
				block.With<Voidable>();
				s.Blocks.Add(block.With<CityBlock>());
			}
	}

	// ---- the main camera: follows the horse, carries the spawn triggers, monitors and peep/police spawners ----

	static void BuildCamera(Scene s)
	{
		GameObject cam = Obj("Main Camera", s.Root, 0f, 0f, 0);
		cam.tag = "MainCamera";
		cam.transform.localPosition = new Vector3(0f, 0f, -10f);
		s.Camera = cam.With<Camera>(c => { c.orthographic = true; c.orthographicSize = ViewHalfHeight; c.backgroundColor = Color.black; });
		cam.With<Rigidbody>(r => r.isKinematic = true);
		cam.With<FollowTransform>(f => f.followZ = false);
		TweenClearColor damageTint = cam.With<TweenClearColor>(t => { t.duration = 0.5f; t.to = Color.black; });
		TweenClearColor spawnTint = cam.With<TweenClearColor>(t => { t.duration = 1f; t.from = new Color(0.3f, 0f, 0.4f); t.to = Color.black; });
		cam.With<CameraDamageMonitor>(m => {
			m.tweenDamageNotification = damageTint;
			m.colorWarningLevels = new[] { new Color(0.4f, 0f, 0f), new Color(0.7f, 0f, 0f), Color.red };
			m.damageWarningLevels = new[] { 1f, 3f, 6f };
		});
		cam.With<CameraSpawnMonitor>(m => m.tweenSpawnNotification = spawnTint);

		float h = 2f * ViewHalfHeight, w = h * Screen.width / Screen.height;
		s.Game.spawnablesActivatorCollider = Trigger(s, cam, "Spawn Activator", LayerActivator, w, h, 60f);
		Trigger(s, cam, "Spawn Culler", LayerCuller, w, h, 240f);

		s.PeepSpawner = StreetSpawner(cam, "Peep Spawner", w, h, s.PedestrianPrefab.GetComponent<Spawnable>(), 10, 2, 1.5f, 3f, 1f, false);
		s.PoliceSpawner = StreetSpawner(cam, "Police Spawner", w, h, s.PolicePrefab.GetComponent<Spawnable>(), 2, 1, 12f, 20f, 5f, true);
		s.PoliceSpawner.spawnerConditions = s.PoliceSpawner.gameObject.With<Conditions>(c => { c.requireGameTimeMinimum = true; c.gameTimeMinimum = 15f; });
	}

	static BoxCollider Trigger(Scene s, GameObject cam, string name, int layer, float w, float h, float extra)
	{
		GameObject go = Obj(name, cam, 0f, 0f, layer);
		go.transform.localPosition = new Vector3(0f, 0f, 10f);
		go.With<SizeColliderToCamera>(z => { z.cameraToMatch = s.Camera; z.additionalSizing = new Vector3(extra, extra, 40f); });
		return Box(go, w + extra, h + extra, 40f);
	}

	// Spawns batches on free street spots in view (its box, away from blocks and buildings) every minWait to
	// maxWait seconds after a first delay; on the "Ignore Raycast" layer, which nothing reads.
	static SpawnerBatch StreetSpawner(GameObject cam, string name, float w, float h, Spawnable prefab, int max, int batch, float minWait, float maxWait, float delay, bool waitWhileAlive)
	{
		GameObject go = Obj(name, cam, 0f, 0f, 2);
		go.transform.localPosition = new Vector3(0f, 0f, 10f);
		Box(go, w, h);
		SpawnerTimer timer = go.With<SpawnerTimer>(t => {
			t.m_SpawnTimeIntervalMin = minWait; t.m_SpawnTimeIntervalMax = maxWait; t.m_InitialDelay = delay;
			t.m_pauseTimerWhileSpawnsAreAlive = waitWhileAlive;
		});
		SpawnerBatch sp = go.With<SpawnerBatch>(b => {
			b.m_SpawnablePrefabs = new[] { prefab };
			b.m_MaxNumberAlive = max;
			b.m_BatchSize = batch;
			b.m_NumBatchesToSpawn = -1;
			b.m_PreRandomPosition = true;
			b.m_CollisionFilter = (1 << LayerBuildings) | (1 << LayerBlocks);
			b.m_Timer = timer;
		});
		timer.mySpawner = sp;
		return sp;
	}

	static void WireGameManager(Scene s)
	{
		GameManager g = s.Game;
		g.gameClock = s.Clock;
		g.fxManager = Obj("FX", s.Root).transform;
		g.layerHorse = 1 << LayerHorse;
		g.layerAntiHorse = 1 << LayerAntiHorse;
		g.layerGuardians = 1 << LayerGuardians;
		g.layerSpawnablesActivator = 1 << LayerActivator;
		g.layerSpawnablesCuller = 1 << LayerCuller;
		g.layerFinalBoundaries = 1 << LayerBoundaries;
		g.layerHorseNavigationBlockers = 1 << LayerNavBlockers;
		g.layerWaypointCollider = 1 << LayerWaypoints;
		g.gameCamera = s.Camera;
		g.TheCity = s.City;
		g.PeepSpawner = s.PeepSpawner;
		g.PoliceSpawner = s.PoliceSpawner;
		g.soulPrefab = s.SoulPrefab;
		g.peepPrefab = s.PeepPrefab;
		g.FXVoidBurst = Fx(s, "FX Void Burst", 1f);
		g.FXVoidBlock = Fx(s, "FX Void Block", 2f, true);
		g.FXVoidWater = Fx(s, "FX Void Water", 2f, true);
		s.Achievements.landmarkPrefabs = new[] { s.LandmarkPrefab };
	}
}
