/// <summary>
/// Holds the threat levels the debug settings start from.
/// </summary>
public static class ThreatManager
{
	public enum ThreatLevel
	{
		Level0
	}
}
