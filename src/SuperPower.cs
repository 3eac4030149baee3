using UnityEngine;

/// <summary>
/// A power switched on and off, such as the horse's eye laser or a guard's super attack: while on, its
/// collider is enabled and its effect plays.
/// </summary>
public class SuperPower : MonoBehaviour
{
	public BasicEffect fxPower;

	private BasicEffect fxPlaying;

	/// <summary>
	/// Switching off immediately stops the whole effect; otherwise only its looping parts stop and the
	/// rest plays out.
	/// </summary>
	public void Activate(bool activate, bool immediately = false)
	{
		Collider myCollider = GetComponent<Collider>();
		if (null != myCollider)
		{
			myCollider.enabled = activate;
		}

		if (activate)
		{
			if (null == fxPlaying && null != fxPower)
			{
				fxPlaying = BasicEffect.PlayEffect(gameObject, fxPower);
			}
		}
		else if (null != fxPlaying)
		{
			BasicEffect.StopEffect(fxPlaying, !immediately);
			fxPlaying = null;
		}
	}
}
