// Stand-in for the Unity engine: Object (names, ids, destroyed objects equal to null), Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id = ++lastId;
		string objName = "";
		internal bool destroyed;

		public virtual string name { get { return objName; } set { objName = value; } }
		public int GetInstanceID() { return id; }
		public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }
		/// <summary>
		/// Equality here is by reference only, so a destroyed object does not equal null. Unity's
		/// Equals treats a destroyed object as equal to null, as its == operator does.
		/// </summary>
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return id; }
		static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return Dead(a) ? Dead(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, false, default, default); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, true, position, rotation); }

		// Destroy happens at the end of the frame (or once the scaled delay has passed); DestroyImmediate now.
		public static void Destroy(Object obj, float t = 0f) { if (obj) Host.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		public static void DestroyImmediate(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go) go.DestroyNow();
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed: " + obj.name);
			else if (obj is Component c) c.gameObject.RemoveComponent(c);
			else obj.destroyed = true;
		}
		/// <summary>
		/// Does nothing here, while Unity keeps the object alive when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		// Cloning: project components copy their public fields, engine and plug-in components
		// (types of this assembly) copy all their fields; references into the cloned hierarchy are remapped.
		static readonly HashSet<Type> coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
		static readonly Dictionary<Type, FieldInfo[]> copied = new Dictionary<Type, FieldInfo[]>();

		static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				var copy = (Object)original.MemberwiseClone();
				copy.id = ++lastId;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root = Build(src, null, map);
			root.name = src.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
			root.transform.position = place ? position : src.transform.position;
			root.transform.rotation = place ? rotation : src.transform.rotation;
			foreach (var o in map.Values)
				if (o is Component c) c.OnCloned();
			root.SetActive(src.activeSelf);
			return map[original];
		}

		static GameObject Build(GameObject s, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(s.name, s.transform is RectTransform, parent != null && s.activeSelf);
			g.layer = s.layer;
			g.tag = s.tag;
			map[s] = g;
			map[s.transform] = g.transform;
			Transform st = s.transform, gt = g.transform;
			if (parent != null) gt.Attach(parent);
			gt.lp = st.lp; gt.lr = st.lr; gt.ls = st.ls;
			if (st is RectTransform sr) CopyFields(sr, gt, map);
			foreach (var c in s.components)
			{
				if (c is Transform) continue;
				var n = g.Attach(c.GetType());
				if (c is Behaviour b) ((Behaviour)n).on = b.on;
				map[c] = n;
			}
			foreach (Transform child in st) Build(child.gameObject, gt, map);
			return g;
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			foreach (var f in CopiedFields(from.GetType()))
			{
				bool engine = f.DeclaringType.Assembly == typeof(Object).Assembly;
				f.SetValue(to, CopyValue(f.GetValue(from), map, !engine));
			}
		}

		static FieldInfo[] CopiedFields(Type t)
		{
			FieldInfo[] r;
			if (copied.TryGetValue(t, out r)) return r;
			var list = new List<FieldInfo>();
			for (var k = t; k != null && !coreTypes.Contains(k); k = k.BaseType)
				foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && (k.Assembly == typeof(Object).Assembly || (Serialized(f) && !f.IsInitOnly)))
						list.Add(f);
			return copied[t] = list.ToArray();
		}

		static bool Serialized(FieldInfo f)
		{
			// Only public fields qualify here, while Unity's Instantiate also copies private
			// fields marked with SerializeField.
			return f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType);
		}

		static bool UserSerializable(Type t)
		{
			return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || UserSerializable(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, bool deep)
		{
			if (v == null) return null;
			if (v is Object o) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			var t = v.GetType();
			if (v is Array a && t.GetArrayRank() == 1)
			{
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, deep), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var e in (IList)v) nl.Add(CopyValue(e, map, deep));
				return nl;
			}
			if (deep && UserSerializable(t))
			{
				var n = Activator.CreateInstance(t, true);
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (Serialized(f))
						f.SetValue(n, CopyValue(f.GetValue(v), map, true));
				return n;
			}
			return v;
		}
	}
}
