// The engine-side pieces of the project through the example's scene: the game clock (Stopwatch), the
// messenger, the cameras (J18) and the small behaviours of J19. Objects a scene would hold but the example
// lacks are built under the scene's root in the setup hook, before the scene activates.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// These tests build their own objects under the scene root or camera through Add, then check the
/// results after running frames.
/// </summary>
public class EngineTests
{
	/// <summary>
	/// Creates a named child of `parent` at a local offset. Positions are local, so the offset is
	/// relative to the parent.
	/// </summary>
	static GameObject Add(GameObject parent, string name, float x = 0f, float y = 0f, float z = 0f)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	/// <summary>
	/// Vector comparison by distance. The default 0.5 tolerance allows for easing and physics steps
	/// that never land exactly on the target.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.5f)
	{
		Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", was " + actual);
	}

	// ---- Stopwatch (J19) ----

	[Fact]
	public void GameClockCountsFixedStepsStopsWhenPausedAndBroadcastsItsMilestoneOnce()
	{
		// The milestone is set at 1.5 s, so it fires during the first two seconds of play. The
		// later asserts show it does not fire again.
		Scene s = Play.NewScene(sc => { sc.Clock.messageToBroadcast = "ClockMilestone"; sc.Clock.milestoneToTriggerMethodAt = 1.5f; });
		int heard = 0;
		Messenger.AddListener(s.Game.gameObject, "ClockMilestone", () => heard++);
		Stopwatch clock = GameManager.instance.gameClock;
		Text text = clock.GetComponent<Text>();
		// Pressing play is what starts the game clock.
		Play.Click(s, "play");
		Host.Run(1f);
		Assert.True(clock.GetIsRunning());
		float t = clock.GetElapsed();
		Host.Run(1f);
		Assert.Equal(t + 1f, clock.GetElapsed(), 3);	// 50 fixed steps of 0.02 s
		// The clock's Text shows the total-format string of the elapsed time.
		Assert.Equal(clock.GetElapsedAsTotal(), text.text);
		Assert.Equal(1, heard);

		clock.Pause();
		t = clock.GetElapsed();
		string shown = text.text;
		Host.Run(0.5f);
		// While paused the elapsed time must not change at all, so exact equality is used here.
		Assert.Equal(t, clock.GetElapsed());
		Assert.Equal(shown, text.text);

		clock.Go();
		Host.Run(0.5f);
		Assert.Equal(t + 0.5f, clock.GetElapsed(), 3);
		Host.Run(1f);
		Assert.Equal(1, heard);
	}

	[Fact]
	public void StopwatchShowsTotalOrClockTimeInItsFormat()
	{
		Stopwatch w = null;
		Play.NewScene(sc => {
			GameObject go = Add(sc.Root, "Stopwatch");
			go.AddComponent<Text>();
			w = go.AddComponent<Stopwatch>();
			w.m_DisplayMode = Stopwatch.DisplayModes.DisplayAsTotal;
		});
		Text text = w.GetComponent<Text>();
		Func<float, string> show = seconds => { w.SetElapsed(seconds); Host.Frame(); return text.text; };
		// In total mode, 3725 s is 1 h 2 min 5 s. Lower totals drop the leading fields, so 125 s
		// shows as minutes and seconds, and 45 s shows only seconds after the colon.
		Assert.Equal("01:02:05", show(3725f));
		Assert.Equal("02:05", show(125f));
		Assert.Equal(":45", show(45f));
		w.m_DisplayMode = Stopwatch.DisplayModes.DisplayAsClock;
		Assert.Equal("01:00", show(46800f));	// 13 hours on a 12-hour clock
		Assert.Equal("12:30", show(1800f));	// midnight reads 12
		w.m_DisplayFormat = "{0}h{1:D2}";
		// In clock mode {0} takes the hours and {1} the minutes, so 3 h 7 min, which is 11220 s,
		// formats as 3h07.
		Assert.Equal("3h07", show(3f * 3600f + 7f * 60f));
	}

	// ---- Messenger ----

	[Fact]
	public void MessengerAnswersFromAChildListenerAndRejectsAnotherSignature()
	{
		GameObject guard = null, zone = null;
		Play.NewScene(sc => {
			guard = Add(sc.Root, "Guard");
			zone = Add(guard, "Guard Zone");
			zone.AddComponent<BlockPlayerMovementListener>();
		});
		bool blocks = false;
		// BlockPlayerMovementListener sits on the guard's child, yet a broadcast aimed at the
		// guard still reaches it.
		Messenger<bool>.Broadcast(guard, MsgKeys.BlocksPlayer, ref blocks);
		Assert.True(blocks);	// the child's answer comes back through the ref argument
		blocks = false;
		Messenger<bool>.Broadcast(guard, MsgKeys.BlocksPlayer, ref blocks, true);
		Assert.False(blocks);	// children ignored
		zone.SetActive(false);	// its listener leaves with OnDisable
		Messenger<bool>.Broadcast(guard, MsgKeys.BlocksPlayer, ref blocks);
		Assert.False(blocks);

		int n = 5;
		// When nobody listens, the broadcast returns false and leaves the ref value unchanged.
		Assert.False(Messenger<int>.BroadcastToAllListeners("NobodyListens", ref n));
		Assert.Equal(5, n);
		Assert.False(Messenger.BroadcastToAllListeners("NobodyListens"));

		// Two listeners on one object and name are combined; removing one leaves the other.
		Callback<int> add1 = (ref int v) => v += 1, add10 = (ref int v) => v += 10;
		Messenger<int>.AddListener(guard, "Count", add1);
		Messenger<int>.AddListener(zone, "Count", add10);
		Messenger<int>.AddListener(zone, "Count", add1);
		n = 0;
		Assert.True(Messenger<int>.BroadcastToAllListeners("Count", ref n));
		// Guard's add1, zone's add10 and zone's add1 all run: 1 + 10 + 1 = 12.
		Assert.Equal(12, n);
		Messenger<int>.RemoveListener(zone, "Count", add10);
		n = 0;
		Messenger<int>.Broadcast(guard, "Count", ref n);
		// After add10 is removed, a broadcast to the guard reaches guard's add1 and zone's
		// remaining add1, giving 2.
		Assert.Equal(2, n);

		// Count has int listeners, so broadcasting it with a float argument throws, and the
		// message names the signature mismatch.
		Exception e = Assert.Throws<Exception>(() => { float f = 0f; Messenger<float>.Broadcast(guard, "Count", ref f); });
		Assert.Contains("different signature", e.Message);
	}

	// ---- Cameras (J18) ----

	[Fact]
	public void MainCameraFollowsTheGallopingHorse()
	{
		Scene s = Play.Round(sc => Play.HorseAt(sc, Vector3.zero));
		Vector3 start = s.Horse.transform.position;
		// Dragging by SceneBuilder.Spacing to the right starts a gallop east from the origin.
		Commands.Drag(s, SceneBuilder.Spacing, 0f);
		Host.Run(2f);
		Vector3 horse = s.Horse.transform.position, cam = s.Camera.transform.position;
		Assert.True(horse.x - start.x > 20f, "the horse did not gallop: " + horse);
		// The camera keeps the horse's x and y exactly, staying at depth -10.
		Near(new Vector3(horse.x, horse.y, -10f), cam, 0.01f);
	}

	[Fact]
	public void FollowXYSmoothEasesToItsTargetAndPansUnlessTheTargetJustMoved()
	{
		FollowXYSmooth rig = null;
		Transform target = null;
		Play.NewScene(sc => {
			target = Add(sc.Root, "Target").transform;
			target.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			rig = Add(sc.Root, "Camera Rig", 0f, 0f, -10f).AddComponent<FollowXYSmooth>();
			rig.m_FollowTarget = target;
		});
		target.position = new Vector3(40f, 30f, 0f);
		Host.Run(2f);
		// The rig eases onto the target's x and y and keeps its own z of -10.
		Near(new Vector3(40f, 30f, -10f), rig.transform.position);

		Vector3 pan = new Vector3(10f, -5f, 0f);
		Messenger<Vector3>.Broadcast(rig.gameObject, "PanCamera", ref pan);
		Host.Run(2f);
		// A PanCamera of (10, -5) is added to the followed point: (40, 30) becomes (50, 25).
		Near(new Vector3(50f, 25f, -10f), rig.transform.position);

		target.position = Vector3.zero;
		Host.Frame();	// the target moved on this sample: a pan now is ignored
		Messenger<Vector3>.Broadcast(rig.gameObject, "PanCamera", ref pan);
		Host.Run(2f);
		// The pan sent right after the target moved is ignored, so the rig settles on the target
		// itself.
		Near(new Vector3(0f, 0f, -10f), rig.transform.position);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void FollowXYStaticSyncFollowersResampleTogetherOnTheSharedPulse()
	{
		FollowXYStaticSync a = null, b = null;
		Play.NewScene(sc => {
			Func<string, FollowXYStaticSync> make = name => {
				GameObject target = Add(sc.Root, name + " Target");
				target.AddComponent<Rigidbody>().isKinematic = true;
				FollowXYStaticSync f = Add(sc.Root, name).AddComponent<FollowXYStaticSync>();
				f.m_FollowTarget = target.transform;
				// A 0.5 s pulse interval means the followers only pick up new target positions
				// when a pulse fires.
				f.m_PulseMoveInterval = 0.5f;
				return f;
			};
			a = make("A");
			b = make("B");
		});
		a.m_FollowTarget.position = new Vector3(30f, 0f, 0f);
		b.m_FollowTarget.position = new Vector3(0f, -30f, 0f);
		Host.Run(0.4f);	// one timer tick per round of both instances: no pulse yet
		Near(Vector3.zero, a.transform.position, 0.01f);
		Near(Vector3.zero, b.transform.position, 0.01f);
		// After 1.9 s in all, each follower has reached its own target, which shows both resample
		// on the shared pulse.
		Host.Run(1.5f);
		Near(new Vector3(30f, 0f, 0f), a.transform.position);
		Near(new Vector3(0f, -30f, 0f), b.transform.position);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void WinningPlaysItsEffectAndCentresTheFollowingCamera()
	{
		FollowXYSmooth rig = null;
		Transform target = null;
		Winning win = null;
		Scene s = Play.NewScene(sc => {
			target = Add(sc.Root, "Ball").transform;
			target.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			rig = Add(sc.Root, "Camera Rig", 0f, 0f, -10f).AddComponent<FollowXYSmooth>();
			rig.m_FollowTarget = target;
			win = Add(sc.Root, "Goal", 30f, 40f).AddComponent<Winning>();
			win.m_WinEffect = sc.Game.FXVoidBurst;
			win.m_CameraOffset = new Vector3(0f, 5f, 0f);
			// The goal starts rotated 45 degrees so that the reset to identity on Success can be
			// seen.
			win.transform.rotation = Quaternion.AngleAxis(45f, Vector3.forward);
		});
		// Success triggers the win: it resets the rotation, plays the win effect at the goal and
		// gives the rig a fixed centre.
		Messenger.Broadcast(win.gameObject, "Success");
		Assert.Equal(Quaternion.identity, win.transform.rotation);
		BasicEffect fx = s.Game.fxManager.GetComponentInChildren<BasicEffect>();
		Assert.Equal("FX Void Burst(Clone)", fx.name);
		Near(win.transform.position, fx.transform.position, 0.01f);

		Assert.Null(rig.m_FollowTarget);	// a cinematic centre: no following, no panning
		Vector3 pan = new Vector3(10f, 0f, 0f);
		Messenger<Vector3>.Broadcast(rig.gameObject, "PanCamera", ref pan);
		Host.Run(2f);
		Near(new Vector3(30f, 45f, -10f), rig.transform.position);	// the centre it was given

		// FollowMe hands the rig a target again. After that the rig follows the ball, and panning
		// is no longer blocked.
		Messenger<Transform>.Broadcast(rig.gameObject, "FollowMe", ref target);
		target.position = new Vector3(-20f, 0f, 0f);
		Host.Run(2f);
		Near(new Vector3(-20f, 0f, -10f), rig.transform.position);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void SizeColliderToCameraSizesABoxToTheCamerasView()
	{
		BoxCollider box = null;
		Play.NewScene(sc => {
			GameObject go = Add(sc.Camera.gameObject, "View Trigger");
			box = go.AddComponent<BoxCollider>();
			SizeColliderToCamera z = go.AddComponent<SizeColliderToCamera>();
			z.cameraToMatch = sc.Camera;
			z.additionalSizing = new Vector3(2f, 4f, 6f);
		});
		float h = 2f * SceneBuilder.ViewHalfHeight;
		// The box is the camera's view plus additionalSizing. Height is 2 × ViewHalfHeight + 4,
		// width is that height × the screen aspect + 2, and depth is only the extra 6.
		Near(new Vector3(h * Screen.width / Screen.height + 2f, h + 4f, 6f), box.size, 0.01f);
	}

	// ---- J19: the rest ----

	[Fact]
	public void StartupSettingsFollowTheDeviceIntoAllowedOrientationsOnly()
	{
		// A fresh launch: the first StartupSettingsManager of the process is the one that stays.
		typeof(StartupSettingsManager).GetField("m_Init", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// Starting in LandscapeLeft with autorotation to LandscapeRight allowed makes it visible
		// when the manager turns that autorotation off.
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		Screen.autorotateToLandscapeRight = true;
		try
		{
			Scene s = Play.NewScene();
			StartupSettingsManager m = s.Root.GetComponentInChildren<StartupSettingsManager>();
			Assert.True(m);
			Assert.False(Screen.autorotateToLandscapeRight);	// the OS may not rotate; the manager does
			// The device turning to LandscapeRight, an allowed orientation, rotates the screen on
			// the next frame.
			Input.deviceOrientation = DeviceOrientation.LandscapeRight;
			Host.Frame();
			Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
			Input.deviceOrientation = DeviceOrientation.Portrait;	// not allowed
			Host.Frame();
			Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);

			// A second manager added after the first destroys its own object.
			GameObject second = Add(s.Root, "Second Settings");
			second.AddComponent<StartupSettingsManager>();
			Assert.True(second == null);	// only the first instance lives
		}
		finally
		{
			// Input and Screen values are shared by the whole process, so the finally block puts
			// them back for other tests.
			Input.deviceOrientation = DeviceOrientation.Unknown;
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
	}

	[Fact]
	public void DistributionExcluderRemovesOtherStoresAndGivesTheGuiTheGooglePlayButton()
	{
		DistributionExcluder d = null;
		Scene s = Play.NewScene(sc => d = sc.MainMenu.GetComponent<DistributionExcluder>());
		// The first Amazon and iTunes entries have been destroyed by the time the scene is
		// running.
		Assert.True(d.AmazonObjects[0] == null);
		Assert.True(d.iTunesObjects[0] == null);
		Assert.True(d.GooglePlayAuthenticationButton);
		Assert.Same(d.GooglePlayAuthenticationButton, s.Gui.buttonSocialAuthenticate);
	}

	[Fact]
	public void DestroyOnAwakeAndEditorOnlyObjectsAreGone()
	{
		GameObject gone = null, editor = null;
		Play.NewScene(sc => {
			(gone = Add(sc.Root, "Placeholder")).AddComponent<DestroyOnAwake>();
			(editor = Add(sc.Root, "Editor Gizmo")).AddComponent<EditorOnly>();
		});
		// Both objects were destroyed as the scene activated. Unity's null comparison reports
		// destroyed objects as null.
		Assert.True(gone == null);
		Assert.True(editor == null);
	}

	[Fact]
	public void TimeTickerHidesItsRendererInEvenSecondsAndShowsItInOddOnes()
	{
		TimeTicker ticker = null;
		Play.NewScene(sc => {
			GameObject go = Add(sc.Root, "Ticker");
			go.AddComponent<SpriteRenderer>();
			ticker = go.AddComponent<TimeTicker>();
		});
		Renderer r = ticker.GetComponent<Renderer>();
		// Time starts in second 0, which counts as even, so the renderer begins hidden.
		Assert.False(r.enabled);
		Play.RunUntil(() => Time.time > 1.1f, 2f);
		// Just past 1 s, in the odd second, the renderer is shown; just past 2 s it is hidden
		// again.
		Assert.True(r.enabled);
		Play.RunUntil(() => Time.time > 2.1f, 2f);
		Assert.False(r.enabled);
		ticker.m_ShowTicking = false;	// keeps its last state
		Host.Run(1f);
		Assert.False(r.enabled);
	}

	[Fact]
	public void SeriouslyPlayAnimationPlaysItsClipOnStart()
	{
		Animation anim = null;
		Play.NewScene(sc => {
			GameObject go = Add(sc.Root, "Flag");
			anim = go.AddComponent<Animation>();
			anim.clip = new AnimationClip { name = "Wave", length = 0.5f };
			go.AddComponent<SeriouslyPlayAnimation>();
		});
		// The Flag's default clip is already playing once the scene activates, with no call from
		// the test.
		Assert.True(anim.IsPlaying("Wave"));
	}

	[Fact]
	public void SpriteMaskManagerHidesASpawnedMaskThenShowsItForOneFrameAFewAtATime()
	{
		SpriteMask[] masks = new SpriteMask[2];
		Scene s = Play.NewScene(sc => {
			for (int i = 0; i < masks.Length; i++)
			{
				masks[i] = Add(sc.Root, "Masked " + i).AddComponent<SpriteMask>();
				Add(masks[i].gameObject, "Art").AddComponent<SpriteRenderer>();
			}
		});
		SpriteMaskManager manager = s.Root.GetComponentInChildren<SpriteMaskManager>();
		// Only one mask may be shown per frame, so the two spawned masks are handled on successive
		// frames.
		manager.maxSpriteMasksAtOnce = 1;
		foreach (SpriteMask m in masks)
		{
			SpriteMask sent = m;
			// The message passes the mask by ref, as Messenger<SpriteMask> requires, to every
			// SpriteMaskSpawned listener.
			Messenger<SpriteMask>.BroadcastToAllListeners(MsgKeys.SpriteMaskSpawned, ref sent);	// as a building does at spawn
			// The mask is disabled after spawning so the test can see the manager turn it back on.
			m.enabled = false;
		}
		Func<SpriteMask, bool> shown = m => m.GetComponent<Renderer>().enabled && m.GetComponentInChildren<SpriteRenderer>().enabled;
		Assert.False(shown(masks[0]) || shown(masks[1]));
		Host.Frame();
		// On the first frame only masks[0] is enabled and its renderers are shown.
		Assert.True(masks[0].enabled && shown(masks[0]));
		Assert.False(masks[1].enabled || shown(masks[1]));	// one at a time
		Host.Frame();
		Assert.False(masks[0].enabled);	// the mask flashed for a single frame; its art stays shown
		Assert.True(shown(masks[0]) && masks[1].enabled && shown(masks[1]));
		Host.Frame();
		// On the third frame masks[1] is disabled after its single frame; its art is not checked
		// here.
		Assert.False(masks[1].enabled);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void MoverAtoBHeadsForItsWaypointAndReportsArrival()
	{
		MoverAtoB mover = null;
		GameObject body = null;
		ParticleSystem dust = null;
		Play.NewScene(sc => {
			GameObject go = Add(sc.Root, "Cart", 100f, 0f);
			body = Add(go, "Body");
			dust = body.AddComponent<ParticleSystem>();
			dust.startRotation = 0.5f;
			mover = go.AddComponent<MoverAtoB>();
			// This waypoint is replaced below: SetTargetAbsolute(60, 0, 0) is what the mover heads
			// for.
			mover.wayPoint = new Vector3(1000f, 0f, 0f);
			mover.objectsToFlip = new[] { body };
			mover.fxToFlip = new[] { dust };
			mover.recalcSwaggleInterval = 0.1f;
		});
		int arrived = 0;
		Messenger.AddListener(mover.gameObject, MsgKeys.WaypointReached, () => arrived++);
		mover.SetTargetAbsolute(new Vector3(60f, 0f, 0f));
		mover.isReadyToMove = true;
		Host.Frame();
		// The mover is at x = 100 and the target at x = 60, so the normalized heading is (-1, 0,
		// 0).
		Near(new Vector3(-1f, 0f, 0f), mover.GetHeading(), 1e-4f);
		Assert.True(Mathf.Abs(body.transform.rotation.eulerAngles.y - 180f) < 1f);	// faces left
		// Facing left negates the dust's startRotation, turning 0.5 into -0.5.
		Assert.Equal(-0.5f, dust.startRotation);
		Host.Frame();
		Assert.Equal(-0.5f, dust.startRotation);	// still facing left: flipped once
		Assert.Equal(0, arrived);
		// Its owner moves it along the heading each step, as Peep does.
		Assert.True(Play.RunUntil(() => { mover.DoMovement(); return arrived > 0; }, 3f));
		// Arrival is reported within about 3 units of x = 60.
		Assert.InRange(mover.transform.position.x, 57f, 63f);
		// After arrival the mover is no longer ready until isReadyToMove is set again.
		Assert.False(mover.IsReadyToMove());

		// A sideways swaggle pushes it off the line; it steers back to the waypoint from where it is.
		mover.useMovementSwaggle = true;
		// With min equal to max, every swaggle is the same push of 0.5 units sideways in y.
		mover.movementSwaggleMin = mover.movementSwaggleMax = new Vector3(0f, 0.5f, 0f);
		mover.SetTargetAbsolute(new Vector3(30f, 0f, 0f));
		mover.isReadyToMove = true;
		Assert.True(Play.RunUntil(() => { mover.DoMovement(); return arrived > 1; }, 8f), "missed the waypoint at " + mover.transform.position);
		Assert.Empty(Host.Exceptions);
	}
}
