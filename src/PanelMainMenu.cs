/*
 * Shows or hides the scrapbook notification badge after the main menu opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelMainMenu : MonoBehaviour {

	public GameObject notificationScrapbook;
	public Text textNotificationScrapbook;


	//********************************* RUNTIME METHODS ***********************
	//called from via Motion Tween event
	public void AfterPanelOpened() {
		if (null != notificationScrapbook && null != textNotificationScrapbook) {
			// The badge shows the count of new scrapbook entries and is hidden when the count is
			// zero or less.
			if (DataManager.instance.newScrapbookEntries > 0) {
				notificationScrapbook.SetActive(true);
				textNotificationScrapbook.text = DataManager.instance.newScrapbookEntries.ToString();
			} else {
				notificationScrapbook.SetActive(false);
			}
		}
	}
}
