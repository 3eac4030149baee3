// Stand-in for the Unity engine: ParticleSystem. Nothing is drawn. While playing, a system emits
// emissionRate particles a second for `duration` seconds (for ever when `loop`); Emit(n) emits at once.
// A particle starts at the system's world position and moves at startSpeed along the system transform's
// up axis turned by startRotation (radians, counter-clockwise about the transform's forward axis), for
// startLifetime seconds of scaled time. A particle that moves into the shape of a trigger collider is
// listed as entering for that frame and OnParticleTrigger is sent to the system's object; a particle
// written back with zero lifetime dies.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemTriggerEventType { Enter }

	public class ParticleSystem : Component
	{
		public struct Particle
		{
			internal int id;
			internal bool inside;
			public Vector3 position, velocity;
			public float remainingLifetime;
		}

		public struct TriggerModule
		{
			internal ParticleSystem system;
			public void SetCollider(int index, Component collider)
			{
				List<Component> c = system.colliders;
				while (c.Count <= index) c.Add(null);
				c[index] = collider;
			}
		}

		public float startLifetime = 5f, startSpeed = 5f, startRotation, duration = 5f, emissionRate = 10f;
		public bool loop = true;
		List<Particle> particles = new List<Particle>(), entered = new List<Particle>();
		List<Component> colliders = new List<Component>();
		bool playing;
		float playTime, toEmit;
		int lastId;

		public TriggerModule trigger => new TriggerModule { system = this };

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Family(withChildren))
			{
				if (!ps.playing) ps.playTime = ps.toEmit = 0f;
				ps.playing = true;
			}
		}

		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Family(withChildren)) ps.playing = false;
		}

		public bool IsAlive(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Family(withChildren))
				if (ps.playing || ps.particles.Count > 0) return true;
			return false;
		}

		ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

		public void Emit(int count)
		{
			Vector3 dir = Quaternion.AngleAxis(startRotation * Mathf.Rad2Deg, transform.forward) * transform.up;
			for (int i = 0; i < count; i++)
				particles.Add(new Particle { id = ++lastId, position = transform.position, velocity = dir * startSpeed, remainingLifetime = startLifetime });
		}

		public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> list)
		{
			list.Clear();
			list.AddRange(entered);
			return entered.Count;
		}

		public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> list)
		{
			foreach (Particle p in list)
			{
				int i = particles.FindIndex(q => q.id == p.id);
				if (i < 0) continue;
				if (p.remainingLifetime > 0f) particles[i] = p;
				else particles.RemoveAt(i);
			}
		}

		void Update()
		{
			float dt = Time.deltaTime;
			if (playing)
			{
				playTime += dt;
				toEmit += emissionRate * dt;
				Emit((int)toEmit);
				toEmit -= (int)toEmit;
				if (!loop && playTime >= duration) playing = false;
			}
			entered.Clear();
			for (int i = particles.Count - 1; i >= 0; i--)
			{
				Particle p = particles[i];
				p.remainingLifetime -= dt;
				if (p.remainingLifetime <= 0f) { particles.RemoveAt(i); continue; }
				p.position += p.velocity * dt;
				bool was = p.inside;
				p.inside = Inside(p.position);
				particles[i] = p;
				if (p.inside && !was) entered.Insert(0, p);
			}
			if (entered.Count > 0) gameObject.SendMessage("OnParticleTrigger", null, SendMessageOptions.DontRequireReceiver);
		}

		bool Inside(Vector3 pos)
		{
			foreach (Component c in colliders)
			{
				Collider col = null == c ? null : c as Collider ?? c.GetComponent<Collider>();
				if (null != col && col.enabled && col.gameObject.activeInHierarchy && col.Gap(pos) <= 0f) return true;
			}
			return false;
		}

		internal override void OnCloned()
		{
			particles = new List<Particle>();
			entered = new List<Particle>();
			colliders = new List<Component>(colliders);
			playing = false;
		}
	}
}
