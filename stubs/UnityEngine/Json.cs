// Stand-in for Unity's JsonUtility: public fields and [SerializeField] fields of plain classes, through System.Text.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static JsonSerializerOptions Options(bool pretty) => new JsonSerializerOptions
        {
            IncludeFields = true, WriteIndented = pretty, NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
        };
        static readonly JsonSerializerOptions s_Compact = Options(false), s_Pretty = Options(true);

        /// <summary>As Unity: public fields and [SerializeField] private fields, no properties.</summary>
        static void FieldsOnly(JsonTypeInfo ti)
        {
            // Dictionaries, lists and other non-object kinds keep System.Text.Json's own handling,
            // so a dictionary field is written here, unlike Unity, which skips dictionary fields;
            // nor does this stub require [Serializable] on a field's type, as Unity does.
            if (ti.Kind != JsonTypeInfoKind.Object) return;
            ti.Properties.Clear();
            for (var t = ti.Type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || ti.Properties.Any(p => p.Name == f.Name)) continue;
                    var fi = f;
                    var p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = o => fi.GetValue(o); p.Set = (o, v) => fi.SetValue(o, v);
                    ti.Properties.Add(p);
                }
        }
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_Pretty : s_Compact);
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            var o = JsonSerializer.Deserialize(json, type, s_Compact);
            (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return o;
        }
    }
}
