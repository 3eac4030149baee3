// The example's commands: each turns into what a player does (a button press, a touch gesture handed to
// Roads as the touch plug-in would, time passing, the application losing or regaining focus) or prints
// what the screen shows. Tests call these too.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
	/// <summary>
	/// Shown by Program at start-up and appended to the unknown-command error; keep it matching the
	/// cases Execute handles.
	/// </summary>
	public const string Help = "commands: click NAME | drag DX DY | doubletap | run SECONDS | background | foreground | status | quit";

	// Runs one command line; false once the line is `quit`.
	public static bool Execute(Scene scene, string line, TextWriter output)
	{
		// A null separator array splits on any whitespace, and RemoveEmptyEntries drops the gaps,
		// so "  drag  3 -2 " gives ["drag", "3", "-2"]; a null line becomes an empty array.
		string[] w = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		// Blank or whitespace-only lines do nothing and keep the loop going.
		if (w.Length == 0) return true;
		float a = 0f, b = 0f;
		// Command words match in any case, so "RUN 2" works.
		switch (w[0].ToLowerInvariant())
		{
			case "quit": return false;
			case "status": Status(scene, output); break;
			case "background": Host.ApplicationPause(true); break;
			case "foreground": Host.ApplicationPause(false); break;
			case "doubletap": DoubleTap(scene); break;
			case "click":
				// The name is lowered before lookup, so "click Play" finds the button named
				// "play"; the UI builder gives every button a lower-case name.
				if (w.Length != 2) output.WriteLine("error: usage: click NAME");
				else if (!Click(scene, w[1].ToLowerInvariant(), output)) output.WriteLine("error: no button '" + w[1] + "' on screen");
				break;
			case "run":
				// The checks short-circuit: the argument is parsed only when there are exactly two
				// words, and a negative duration prints usage without advancing time, e.g. "run
				// -1".
				if (w.Length != 2 || !Number(w[1], out a) || a < 0f) output.WriteLine("error: usage: run SECONDS (a number >= 0)");
				else Host.Run(a);
				break;
			case "drag":
				// Both offsets must parse; negative values are allowed because a swipe can go
				// either way on each axis.
				if (w.Length != 3 || !Number(w[1], out a) || !Number(w[2], out b)) output.WriteLine("error: usage: drag DX DY (numbers)");
				else Drag(scene, a, b);
				break;
			default: output.WriteLine("error: unknown command '" + w[0] + "' (" + Help + ")"); break;
		}
		// Every command but quit keeps the session running, including one that only printed an
		// error.
		return true;
	}

	static bool Number(string text, out float value)
	{
		// The invariant culture makes "1.5" read the same under any machine locale; "NaN" and
		// "Infinity" parse but are refused here, so the method returns false for them.
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && !float.IsNaN(value) && !float.IsInfinity(value);
	}

	// Presses the button of that name that is on screen; false when there is none. A listener that throws
	// stops the rest of the click, as in the engine, and is reported.
	public static bool Click(Scene scene, string name, TextWriter output)
	{
		// Scene.Button skips buttons that are inactive in the hierarchy or not interactable, so a
		// button on a closed panel counts as absent.
		Button button = scene.Button(name);
		if (null == button) return false;
		try { button.onClick.Invoke(); }
		catch (Exception e) { output.WriteLine(e.GetType().Name + ": " + e.Message); }
		return true;
	}

	// A swipe from the horse toward (dx, dy) world units: touch start, drag start, drag, drag end, touch up.
	public static void Drag(Scene scene, float dx, float dy)
	{
		// The start is the horse's position, or the camera's when there is no horse; with the
		// horse at (0, 0), "drag 50 0" ends at (50, 0).
		Vector3 from = Here(scene), to = from + new Vector3(dx, dy, 0f);
		Roads roads = scene.Roads;
		// Touch start and drag start use the start point, the last three calls the end point, so
		// Roads sees a single drag step from `from` to `to`.
		roads.OnTouchStart(Touch(from));
		roads.OnDragStart(Touch(from));
		roads.OnDrag(Touch(to));
		roads.OnDragEnd(Touch(to));
		roads.OnTouchUp(Touch(to));
	}

	public static void DoubleTap(Scene scene)
	{
		scene.Roads.OnDoubleTap(Touch(Here(scene)));
	}

	static Vector3 Here(Scene scene)
	{
		Horse horse = scene.Horse;
		return null != horse ? horse.transform.position : scene.Camera.transform.position;
	}

	// A touch on the screen where the main camera shows that world point.
	public static Gesture Touch(Vector3 world)
	{
		// Only position is filled in; the world-to-screen conversion uses the camera tagged
		// MainCamera.
		return new Gesture { position = Camera.main.WorldToScreenPoint(world) };
	}

	public static void Status(Scene s, TextWriter o)
	{
		GameManager g = s.Game;
		DataManager d = s.Data;
		// This line formats with the current culture, while the score lines below force the
		// invariant culture.
		o.WriteLine("time {0:F2}s  round {1}{2}", Time.time, g.IsGameActive() ? "on" : "off", g.IsGamePaused() ? " (paused)" : "");
		// Names every registered panel whose object is active in the hierarchy.
		o.WriteLine("panels: " + string.Join(", ", s.Panels.Where(p => p.Value.activeInHierarchy).Select(p => p.Key)));
		if (s.IsOpen("MainMenu") && s.MainMenu.notificationScrapbook.activeSelf)
			o.WriteLine("menu: scrapbook badge " + s.MainMenu.textNotificationScrapbook.text);
		// HUD values come from the displayed texts and slider values, not from DataManager.
		if (s.IsOpen("HUD"))
			o.WriteLine("hud: clock {0}  destruction {1}  evil bar {2:F2}  void bar {3:F2}{4}{5}", s.Clock.GetComponent<Text>().text,
				s.Destruction.textDollarAmount.text, s.Evil.progressBarOfEvil.value, s.Void.progressBarOfVoid.value,
				Shown(s.Destruction.textNotification, "  notice "), Shown(s.Gui.textPowerUp, "  power-up "));
		if (s.IsOpen("EndGame"))
		{
			PanelEndGame e = s.EndGame;
			// Values the end panel has not revealed yet print as empty, because Shown skips texts
			// that are inactive in the hierarchy.
			o.WriteLine("end: {0}  destruction {1}  souls {2}  void {3}", e.textDistance.text, Shown(e.textDestructionValue, ""), Shown(e.textSoulsValue, ""), Shown(e.textAreaVoidedValue, ""));
		}
		if (s.IsOpen("HowToPlay"))
			o.WriteLine("how to play: " + string.Join(" | ", s.HowToPlay.rectsTabs.Where(t => t.gameObject.activeSelf).Select(t => t.GetComponentInChildren<Text>().text)));
		if (s.IsOpen("Scrapbook"))
			foreach (ScrapbookEntry e in s.Scrapbook.GetComponentsInChildren<ScrapbookEntry>())
				o.WriteLine("scrapbook: {0} {1}", e.textCaption.text, e.imageBGFrame.color.a >= 1f ? "(exposed)" : "(not exposed)");
		if (s.Bubble.gameObject.activeInHierarchy) o.WriteLine("speech: \"" + s.Bubble.textQuote.text + "\"");

		Horse h = s.Horse;
		if (null != h)
			o.WriteLine("horse: {0} at ({1:F1}, {2:F1})  evil {3:F1}/{4:F0}  void {5:F1}/{6:F0}", StateName(h),
				h.transform.position.x, h.transform.position.y, h.GetEvilPowerCurrent(), h.maxEvilPower, h.GetVoidPowerCurrent(), h.maxVoidPower);
		// standing counts Building components under every block; voided counts blocks whose
		// Voidable reports isVoid. BuildCity gives every block a Voidable.
		int standing = s.Blocks.Sum(b => b.GetComponentsInChildren<Building>().Length), voided = s.Blocks.Count(b => b.GetComponent<Voidable>().isVoid);
		o.WriteLine("city: {0} buildings standing, {1} void blocks", standing, voided);
		o.WriteLine(string.Format(CultureInfo.InvariantCulture, "score: destruction {0:F0}  souls {1}  acres {2:F2}  distance {3:F2} km",
			d.getScoreDestruction(), d.getScoreSouls(), d.getScoreAreaVoidedInAcres(), d.getDistanceTraveledInKilometers()));
		o.WriteLine(string.Format(CultureInfo.InvariantCulture, "best: destruction {0}  souls {1}  acres {2:F2}  plays {3}",
			d.getHighScoreDestruction(), d.getHighScoreSouls(), d.getHighScoreAreaVoidedInAcres(), d.getPlayCount()));
	}

	static string Shown(Text t, string label)
	{
		// Returns "" for a null text, a text inactive in the hierarchy, or empty text; otherwise
		// the label followed by the text, e.g. "  notice " and "x" give "  notice x".
		return null != t && t.gameObject.activeInHierarchy && t.text.Length > 0 ? label + t.text : "";
	}

	public static string StateName(Horse h)
	{
		// States are tested in this order and the first match wins; any state outside these six
		// prints "?".
		if (h.IsState(h.StateDormant)) return "Dormant";
		if (h.IsState(h.StateIdle)) return "Idle";
		if (h.IsState(h.StateGalloping)) return "Galloping";
		if (h.IsState(h.StateRearingUp)) return "RearingUp";
		if (h.IsState(h.StateOutOfEvil)) return "OutOfEvil";
		if (h.IsState(h.StatePaused)) return "Paused";
		return "?";
	}
}
