using UnityEngine;

/// <summary>
/// Lines one kind of peep can say.
/// </summary>
public class SpeechList : MonoBehaviour {
	public string[] statements;

	/// <summary>
	/// Null when the list is empty.
	/// </summary>
	public string getRandomStatement() {
		if (null == statements || statements.Length == 0) {
			return null;
		}
		return statements[Random.Range(0, statements.Length)];
	}
}
