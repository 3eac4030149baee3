using System.Collections.Generic;
using UnityEngine;

public class ParticleProjectile : MonoBehaviour
{
	public float damageOnHit = 1.0f; // How much damage this projectile causes when it hits
	
	private ParticleSystem myParticleSystem;
	private List<ParticleSystem.Particle> enteredParticles = new List<ParticleSystem.Particle>();
	public GameObject targetToAttack; // Initially set to the horse

	private void Awake()
	{
		myParticleSystem = GetComponent<ParticleSystem>();
	}

	/// <summary>
	/// The trigger's first collider slot is pointed at the horse's destruction aura each time this
	/// is enabled, since pooled instances may be reused.
	/// </summary>
	private void OnEnable()
	{
		// Default the target to the horse
		if (null == Horse.instance)
			return;

		targetToAttack = Horse.instance.gameObject;

		if (null != myParticleSystem)
		{
			myParticleSystem.trigger.SetCollider(0, Horse.instance.destructionAura.transform);
		}
	}

	private void OnParticleTrigger()
	{
		// Fills enteredParticles with this frame's entering particles; the returned count bounds
		// the loop.
		int numEnter = myParticleSystem.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enteredParticles);

		if (numEnter > 0)
		{
			// Remove particles that entered the destruction aura
			for (int i = 0; i < numEnter; i++)
			{
				ParticleSystem.Particle p = enteredParticles[i];
				// Zero lifetime kills the particle, but only once the modified list is written
				// back below.
				p.remainingLifetime = 0;
				enteredParticles[i] = p;

				// Deal damage to the target
				if (null != targetToAttack)
				{
					// One hit per particle, so several particles entering in the same frame deal
					// damage several times.
					Messenger<float>.Broadcast(targetToAttack, MsgKeys.AttackDamage, ref damageOnHit);
				}
			}

			myParticleSystem.SetTriggerParticles(ParticleSystemTriggerEventType.Enter, enteredParticles);
		}
	}
}
