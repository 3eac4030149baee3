using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens and closes the game's panels: the main menu, the end panel, how to play and the in-round HUD.
/// </summary>
public class GUIManager : MonoBehaviour {
	public static GUIManager instance;

	[Header("Panels")]
	public PanelMainMenu panelMainMenu;
	public PanelEndGame panelEndGame;
	public PanelHowToPlay panelHowToPlay;
	public GameObject panelHUD;
	public PanelOfVoid panelOfVoid;

	[Header("HUD")]
	public Text textPowerUp;
	public Color colorDamageFlash = Color.red;

	// set by DistributionExcluder for the platform's sign-in button
	public GameObject buttonSocialAuthenticate;


	//********************************* RUNTIME METHODS ***********************
	void Awake() {
		instance = this;
	}


	/// <summary>
	/// Opens the state's panel, closes the other one and the HUD, then calls the panel's opening hook.
	/// </summary>
	public void showGUI(GUIState newState) {
		ClosePanel(panelHUD);
		if (GUIState.MainMenu == newState) {
			ClosePanel(panelEndGame.gameObject);
			panelMainMenu.gameObject.SetActive(true);
			panelMainMenu.AfterPanelOpened();
		} else {
			ClosePanel(panelMainMenu.gameObject);
			panelEndGame.gameObject.SetActive(true);
			panelEndGame.OnPanelActivating();
		}
	}


	public void ClosePanel(GameObject panel) {
		if (null != panel) {
			panel.SetActive(false);
		}
	}


	public void OnClickHowToPlay() {
		if (null != panelHowToPlay) {
			panelHowToPlay.gameObject.SetActive(true);
		}
	}


	/// <summary>
	/// Touches belong to the GUI while a menu panel is open.
	/// </summary>
	public bool isInputHandledByGUI() {
		return IsPanelOpen(panelMainMenu) || IsPanelOpen(panelEndGame) || IsPanelOpen(panelHowToPlay);
	}


	public void OnGameOver() {
		ClosePanel(panelHUD);
	}


	/// <summary>
	/// Shows the power-up's title and length on the HUD, or clears it.
	/// </summary>
	public void activatePowerUp(PowerUpTypes powerUpType, bool activate, float length) {
		if (null != textPowerUp) {
			textPowerUp.text = activate ? DataManager.instance.getPowerUpTitle(powerUpType) + " " + length.ToString("N0") + "s" : "";
		}
	}


	//********************************* PRIVATE METHODS ***********************
	bool IsPanelOpen(MonoBehaviour panel) {
		return null != panel && panel.gameObject.activeInHierarchy;
	}
}
