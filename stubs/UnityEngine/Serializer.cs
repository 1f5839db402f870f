// Stand-in for UnityEngine: the field copy Instantiate does, following the engine's serialization rules; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	static class Serializer {
		// Copies public and [SerializeField] fields of serializable types; references into the clone are remapped.
		internal static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map){
			for(Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)){
					if(f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
					object v;
					if(Copy(f.FieldType, f.GetValue(src), map, out v)) f.SetValue(dst, v);
				}
		}

		static bool Marked(Type t){ return t.IsDefined(typeof(SerializableAttribute), false); }

		static bool IsSerializableClass(Type t){
			return t.IsClass && Marked(t) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
				&& !typeof(Object).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true;
		}

		static bool IsElement(Type t){
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsValueType && (t.Namespace == "UnityEngine" || Marked(t))) || IsSerializableClass(t);
		}

		static bool Copy(Type type, object value, Dictionary<Object, Object> map, out object result){
			result = value;
			if(type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
			if(typeof(Object).IsAssignableFrom(type)){
				Object mapped;
				if(value != null && map.TryGetValue((Object)value, out mapped)) result = mapped;
				return true;
			}
			if(type.IsValueType) return type.Namespace == "UnityEngine" || Marked(type);
			Type elem = type.IsArray ? type.GetElementType()
				: type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
			if(elem != null){
				if(!IsElement(elem)) return false;
				if(value == null) return true;
				IList source = (IList)value;
				IList copy = type.IsArray ? (IList)Array.CreateInstance(elem, source.Count) : (IList)Activator.CreateInstance(type);
				for(int i = 0; i < source.Count; i++){
					object e;
					Copy(elem, source[i], map, out e);
					if(type.IsArray) copy[i] = e; else copy.Add(e);
				}
				result = copy;
				return true;
			}
			if(!IsSerializableClass(type)) return false;
			// A null field of a serializable class stays null in the clone in this stub, whereas
			// Unity's serializer does not keep null there and gives a new instance with default
			// field values.
			if(value == null) return true;
			result = Activator.CreateInstance(value.GetType(), true);
			CopyFields(value, result, value.GetType(), map);
			return true;
		}
	}
}
