using UnityEngine;

/// <summary>
/// Remembers which power-up is active; at most one at a time.
/// </summary>
public class PowerUpManager : MonoBehaviour
{
	public static PowerUpManager instance;

	private PowerUpTypes activePowerUp = PowerUpTypes.None;

	void Awake()
	{
		instance = this;
	}

	public void activatePowerUp(PowerUpTypes powerUpType)
	{
		activePowerUp = powerUpType;
	}

	public void deactivatePowerUp()
	{
		activePowerUp = PowerUpTypes.None;
	}

	/// <summary>
	/// PowerUpTypes.None when no power-up is active.
	/// </summary>
	public PowerUpTypes getActivePowerUp()
	{
		return activePowerUp;
	}
}
