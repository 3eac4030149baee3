// The scene's UI: the panels with their texts, bars, toggles and tweens, the speech bubble, GUIManager,
// and the buttons, whose onClick lists call what the scene's buttons call (public methods of GameManager,
// GUIManager and the panels, or SetActive).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	/// <summary>
	/// Each UI object gets a RectTransform, sits at its parent's origin on the UI layer, and can be
	/// created inactive, which is how panels start.
	/// </summary>
	static GameObject Ui(string name, GameObject parent, bool active = true)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.layer = LayerUI;
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// The cast holds because Ui always creates its object with a RectTransform.
	/// </summary>
	static RectTransform Rect(string name, GameObject parent, bool active = true) { return (RectTransform)Ui(name, parent, active).transform; }
	static Text Txt(GameObject parent, string name, string text = "") { return Ui(name, parent).With<Text>(t => t.text = text); }
	/// <summary>
	/// Placeholder images are white at 30% opacity, so they stay visible over art that is not
	/// there.
	/// </summary>
	static Image Img(GameObject parent, string name) { return Ui(name, parent).With<Image>(i => i.color = new Color(1f, 1f, 1f, 0.3f)); }

	/// <summary>
	/// The Slider goes on the bar object, and the fill is an empty child returned through `fill`;
	/// callers write it straight into a panel field.
	/// </summary>
	static Slider Bar(GameObject parent, string name, out RectTransform fill)
	{
		GameObject go = Ui(name, parent);
		fill = Rect("Fill", go);
		return go.With<Slider>();
	}

	/// <summary>
	/// Panels start closed. Scene.IsOpen looks names up in this dictionary, so only names
	/// registered here can be passed to it.
	/// </summary>
	static GameObject Panel(Scene s, string name, GameObject parent)
	{
		GameObject go = Ui(name, parent, false);
		s.Panels[name] = go;
		return go;
	}

	/// <summary>
	/// The label shows the name in upper case, but the object keeps the name as given, and that is
	/// the name Commands.Click matches. Listeners run in the order given.
	/// </summary>
	static Button Btn(Scene s, GameObject parent, string name, params UnityAction[] calls)
	{
		Button b = Ui(name, parent).With<Button>();
		Txt(b.gameObject, "Label", name.ToUpperInvariant());
		foreach (UnityAction call in calls) b.onClick.AddListener(call);
		// Scene.Button returns the first active match in this list, so the two "restart" and two
		// "menu" buttons (pause and end panels) work only because their panels are not open at
		// once.
		s.Buttons.Add(b);
		return b;
	}

	// When `tween` ends, show the next group and play the next tween (the end panel's reveal).
	static void Then(TweenMain tween, UnityAction show, TweenMain next = null)
	{
		// The show action runs before the next tween is reset and played, since listeners were
		// added in that order.
		tween.onFinished.AddListener(show);
		if (null != next) tween.onFinished.AddListener(() => { next.ResetToBeginning(); next.Play(); });
	}

	static void BuildUi(Scene s)
	{
		GameObject ui = Ui("UI", s.Root);

		GameObject menu = Panel(s, "MainMenu", ui);
		GameObject badge = Ui("Scrapbook Badge", menu);
		s.MainMenu = menu.With<PanelMainMenu>(p => { p.notificationScrapbook = badge; p.textNotificationScrapbook = Txt(badge, "Count"); });
		s.VersionText = Txt(menu, "Version");
		// Marks the version text as including a build stamp.
		s.VersionText.gameObject.With<VersionDisplay>(v => v.includeBuildStamp = true);
		GameObject signIn = Ui("Google Play Sign In", menu);
		// Empty sign-in placeholders, one per store, are handed to DistributionExcluder.
		menu.With<DistributionExcluder>(d => {
			d.GooglePlayAuthenticationButton = signIn;
			d.AmazonObjects = new[] { Ui("Amazon Sign In", menu) };
			d.iTunesObjects = new[] { Ui("Game Center Sign In", menu) };
		});

		// The in-round HUD.
		GameObject hud = Panel(s, "HUD", ui);
		GameObject dollars = Ui("Destruction", hud);
		Text notice = Txt(dollars, "Notice");
		notice.gameObject.SetActive(false);
		// The destruction notice tween lasts 2 s, and OnNotificationComplete runs when it
		// finishes.
		TweenMain noticeTween = dollars.With<TweenMain>(t => t.duration = 2f);
		s.Destruction = dollars.With<PanelOfDestruction>(p => {
			p.textDollarAmount = Txt(dollars, "Dollars", "$0");
			p.textNotification = notice;
			p.rectNotification = Rect("Notice BG", dollars, false);
			p.tweensNotification = new[] { noticeTween };
			p.rectHelpTip = Rect("Help Tip", dollars, false);
			p.rateOfChangePerSecond = 5000f;
		});
		noticeTween.onFinished.AddListener(s.Destruction.OnNotificationComplete);

		GameObject evil = Ui("Evil", hud), vacuum = Ui("Void", hud);
		s.Evil = evil.With<PanelOfEvil>(p => {
			// Bar's out parameter fills the panel's fill-rect field directly.
			p.progressBarOfEvil = Bar(evil, "Bar", out p.progressBarOfEvilFill);
			p.rectHelpTip = Rect("Help Tip", evil, false);
			p.FXEvilGained = Fx(s, "FX Evil Gained", 0.3f);
			p.FXEvilLost = Fx(s, "FX Evil Lost", 0.3f);
		});
		s.Void = vacuum.With<PanelOfVoid>(p => {
			p.progressBarOfVoid = Bar(vacuum, "Bar", out p.progressBarOfVoidFill);
			p.rectHelpTip = Rect("Help Tip", vacuum, false);
			p.FXVoidGained = Fx(s, "FX Void Gained", 0.3f);
			p.FXVoidLost = Fx(s, "FX Void Lost", 0.3f);
		});
		GameObject clock = Ui("Clock", hud);
		// The Text is added before the Stopwatch; Commands.Status reads the clock through this
		// Text.
		clock.With<Text>();
		// The clock starts stopped and shows a running total.
		s.Clock = clock.With<Stopwatch>(w => { w.m_IsRunning = false; w.m_DisplayMode = Stopwatch.DisplayModes.DisplayAsTotal; });
		Text powerUp = Txt(hud, "Power Up");
		GameObject boss = Ui("Boss Announce", hud);
		Text bossText = Txt(boss, "Message", "A BEAR IS LOOSE!");
		// The boss message starts fully transparent; it is the only graphic given to the panel to
		// fade.
		bossText.color = new Color(1f, 1f, 1f, 0f);
		s.BossAnnounce = boss.With<PanelBossAnnounce>(p => p.objectsToFade = new Graphic[] { bossText });
		GameObject hitPoints = Ui("Hit Points", hud);
		// The hit-point bar's fill is not kept.
		s.HitPoints = hitPoints.With<PanelHitPoints>(p => p.progressBar = Bar(hitPoints, "Bar", out _));

		GameObject curtains = Panel(s, "Curtains", ui);
		Animator[] bars = new Animator[2];
		for (int i = 0; i < bars.Length; i++)
		{
			GameObject bar = Ui(i == 0 ? "Left Bar" : "Right Bar", curtains);
			// "Open" and "Close" each last 1.5 s and raise "OnAnimationFinished"; both bars'
			// relays name the curtains object as the receiver.
			bars[i] = bar.With<Animator>(a => { a.AddState("Idle", 0f); a.AddState("Open", 1.5f, "OnAnimationFinished"); a.AddState("Close", 1.5f, "OnAnimationFinished"); });
			bar.With<AnimationFinishedRelay>(r => r.receiver = curtains);
		}
		s.Curtains = curtains.With<PanelStartCurtains>(p => p.barAnimators = bars);

		GameObject pause = Panel(s, "Pause", ui);
		Txt(pause, "Title", "PAUSED");

		// The end panel reveals destruction, souls, void, then its buttons, one tween after another.
		GameObject end = Panel(s, "EndGame", ui);
		GameObject gDestruction = Ui("Destruction", end), gSouls = Ui("Souls", end), gVoid = Ui("Void", end), gButtons = Ui("Buttons", end);
		TweenMain[] steps = new TweenMain[4];
		// Four 0.25 s tweens on the end panel; only the first is given to the panel, and each
		// later one starts when the one before it finishes, so the reveal takes about 1 s.
		for (int i = 0; i < steps.Length; i++) steps[i] = end.With<TweenMain>(t => t.duration = 0.25f);
		s.EndGame = end.With<PanelEndGame>(p => {
			p.textDistance = Txt(end, "Distance");
			p.textRestarting = Txt(end, "Restarting", "RESTARTING...");
			p.textDestructionValue = Txt(gDestruction, "Value");
			p.textSoulsValue = Txt(gSouls, "Value");
			p.textAreaVoidedValue = Txt(gVoid, "Value");
			p.tweens = new[] { steps[0] };
			p.destructionObjects = new[] { gDestruction };
			p.soulObjects = new[] { gSouls };
			p.voidObjects = new[] { gVoid };
			p.buttonObjects = new[] { gButtons };
		});
		// steps[0] ends: show destruction and start steps[1]; then souls, then void, and steps[3]
		// ending shows the buttons.
		Then(steps[0], () => s.EndGame.ShowDestructionObjects(true), steps[1]);
		Then(steps[1], () => s.EndGame.ShowSoulObjects(true), steps[2]);
		Then(steps[2], () => s.EndGame.ShowVoidObjects(true), steps[3]);
		Then(steps[3], () => s.EndGame.ShowButtonObjects(true));

		// The scrapbook: one entry per landmark.
		GameObject book = Panel(s, "Scrapbook", ui);
		s.Scrapbook = book.With<PanelScrapbook>();
		// One entry, named after the landmark ("Entry City Hall"), with the landmark prefab as its
		// subject.
		GameObject entry = Ui("Entry " + s.LandmarkPrefab.landmarkName, book);
		entry.With<ScrapbookEntry>(e => {
			e.imageBGFrame = Img(entry, "Frame");
			e.imageBGFilm = Img(entry, "Film");
			e.imageSubject = Img(entry, "Subject");
			e.imageOverlay = Img(entry, "Overlay");
			e.textCaption = Txt(entry, "Caption");
			e.subject = s.LandmarkPrefab.gameObject;
			// Two TweenMain components on the same entry object, one for the background and one
			// for the caption.
			e.tweenBG = entry.With<TweenMain>();
			e.tweenCaption = entry.With<TweenMain>();
		});

		// How to play: three tabs switched by toggles of one group.
		GameObject how = Panel(s, "HowToPlay", ui);
		string[] pages = { "Swipe to gallop along the roads.", "Trample buildings and people, then eat their souls.", "Evil drains away: feed, or turn back to stone." };
		RectTransform[] tabs = new RectTransform[pages.Length];
		Toggle[] toggles = new Toggle[pages.Length];
		ToggleGroup group = how.With<ToggleGroup>();
		for (int i = 0; i < pages.Length; i++)
		{
			// Only the first tab starts active.
			tabs[i] = Rect("Tab " + (i + 1), how, i == 0);
			Txt(tabs[i].gameObject, "Text", pages[i]);
			toggles[i] = Ui("Toggle " + (i + 1), how).With<Toggle>(t => t.group = group);
		}
		s.HowToPlay = how.With<PanelHowToPlay>(p => { p.rectsTabs = tabs; p.tabTogglesGroup = group; p.toggles = toggles; });
		for (int i = 0; i < toggles.Length; i++)
		{
			// A copy made in each pass, so each relay's lambda sees its own index and not the
			// loop's final value.
			int index = i;
			toggles[i].gameObject.With<ToggleTabRelay>(r => { r.panelHowToPlay = s.HowToPlay; r.tabIndex = index; });
		}
		// The first toggle is switched on after every relay exists.
		toggles[0].isOn = true;

		GameObject store = Panel(s, "Store", ui);
		for (int i = 0; i < s.Tables.characters.Length; i++)
			Txt(store, "Character " + (i + 1), s.Tables.characters[i].title);

		GameObject bubble = Ui("Speech Bubble", ui, false);
		s.Bubble = bubble.With<SpeechBubble>(b => b.textQuote = Txt(bubble, "Quote"));
		// PeepManager speaks through this bubble.
		s.PeepTalk.bubbleForSpeech = s.Bubble;

		s.Gui = ui.With<GUIManager>(g => {
			g.panelMainMenu = s.MainMenu;
			g.panelEndGame = s.EndGame;
			g.panelHowToPlay = s.HowToPlay;
			g.panelHUD = hud;
			g.panelOfVoid = s.Void;
			g.textPowerUp = powerUp;
		});

		// Buttons.
		GameManager game = s.Game;
		GUIManager gui = s.Gui;
		// Order of a restart: the end panel's handler runs, the pause and end panels close, the
		// end panel finishes deactivating, the HUD shows, destruction resets, the game restarts,
		// and the curtains appear and open. Both restart buttons share this list.
		UnityAction[] restart = {
			s.EndGame.OnRestartClick, () => gui.ClosePanel(pause), () => gui.ClosePanel(end), s.EndGame.OnPanelFinishedDeactivating, () => hud.SetActive(true),
			s.Destruction.OnRestart, () => game.RestartGame(true), () => curtains.SetActive(true), s.Curtains.OpenCurtains };
		Btn(s, menu, "store", () => store.SetActive(true), () => game.showStore(true));
		// Closes the pause panel and the HUD, then returns the game to the main menu.
		UnityAction[] toMenu = { () => gui.ClosePanel(pause), () => gui.ClosePanel(hud), () => game.backToMainMenu(true) };
		// The HUD shows and destruction starts before the menu closes and the round begins; the
		// curtains open last.
		Btn(s, menu, "play", () => hud.SetActive(true), s.Destruction.OnStartGame, () => gui.ClosePanel(menu),
			() => game.StartGame(false), () => curtains.SetActive(true), s.Curtains.OpenCurtains);
		Btn(s, menu, "scrapbook", () => book.SetActive(true), s.Scrapbook.UpdateEntries);
		Btn(s, menu, "howto", gui.OnClickHowToPlay);
		Btn(s, menu, "quit", game.quitApp);
		// Pauses the game first, then opens the pause panel.
		Btn(s, hud, "pause", () => game.PauseGame(true), () => pause.SetActive(true));
		Btn(s, pause, "resume", () => gui.ClosePanel(pause), () => game.PauseGame(false));
		Btn(s, pause, "restart", restart);
		Btn(s, pause, "menu", toMenu);
		// The end panel keeps its own restart button.
		s.EndGame.buttonRestart = Btn(s, gButtons, "restart", restart);
		Btn(s, gButtons, "menu", toMenu);
		// Closing the scrapbook also calls the main menu's AfterPanelOpened.
		Btn(s, book, "closescrapbook", () => gui.ClosePanel(book), s.MainMenu.AfterPanelOpened);
		Btn(s, how, "next", s.HowToPlay.OnTapNext);
		Btn(s, how, "previous", s.HowToPlay.OnTapPrevious);
		// Closing how-to-play resumes the game.
		Btn(s, how, "closehowto", () => gui.ClosePanel(how), () => game.PauseGame(false));
		for (int i = 0; i < s.Tables.characters.Length; i++)
		{
			int character = i;
			// Button names follow the table, "select1" and "select2", and each passes a zero-based
			// index.
			Btn(s, store, "select" + (i + 1), () => game.selectCharacter(character));
		}
		// Closing the store also calls showStore(false).
		Btn(s, store, "closestore", () => gui.ClosePanel(store), () => game.showStore(false));
	}
}
