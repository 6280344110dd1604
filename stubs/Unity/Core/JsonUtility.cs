// Stand-in for UnityEngine.JsonUtility (Unity engine, not available outside the editor): Unity's serialization rules, compact JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // JSON names of the engine structs, as "jsonName:member" (member defaults to the JSON name).
        private static readonly Dictionary<string, string[]> engineStructMembers = new Dictionary<string, string[]>
        {
            ["UnityEngine.Vector2"] = new[] { "x", "y" },
            ["UnityEngine.Vector3"] = new[] { "x", "y", "z" },
            ["UnityEngine.Vector4"] = new[] { "x", "y", "z", "w" },
            ["UnityEngine.Quaternion"] = new[] { "x", "y", "z", "w" },
            ["UnityEngine.Vector2Int"] = new[] { "x", "y" },
            ["UnityEngine.Vector3Int"] = new[] { "x", "y", "z" },
            ["UnityEngine.Color"] = new[] { "r", "g", "b", "a" },
            ["UnityEngine.Color32"] = new[] { "r", "g", "b", "a" },
            ["UnityEngine.Rect"] = new[] { "x", "y", "width", "height" },
            ["UnityEngine.RectInt"] = new[] { "x", "y", "width", "height" },
            ["UnityEngine.Bounds"] = new[] { "m_Center:center", "m_Extent:extents" },
            ["UnityEngine.LayerMask"] = new[] { "m_Bits:value" },
            ["UnityEngine.Matrix4x4"] = MatrixMembers(),
        };

        private static string[] MatrixMembers()
        {
            List<string> members = new List<string>();
            for (int c = 0; c < 4; c++)
            {
                for (int r = 0; r < 4; r++)
                {
                    members.Add("e" + r + c + ":m" + r + c);
                }
            }
            return members.ToArray();
        }

        //-------------- WRITE --------------

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            JsonWriter writer = new JsonWriter { pretty = prettyPrint };
            writer.WriteRecord(obj, obj.GetType(), 0);
            return writer.sb.ToString();
        }

        private class JsonWriter
        {
            internal readonly StringBuilder sb = new StringBuilder();
            internal bool pretty;
            private int indent;

            internal void WriteRecord(object obj, Type type, int depth)
            {
                List<(string name, Type type, object value)> members = new List<(string, Type, object)>();
                if (SerializedFields.IsEngineStruct(type))
                {
                    foreach (string spec in MembersOf(type))
                    {
                        (string jsonName, MemberInfo member) = Member(type, spec);
                        if (member != null)
                        {
                            members.Add((jsonName, MemberType(member), GetMember(member, obj)));
                        }
                    }
                }
                else
                {
                    foreach (FieldInfo f in SerializedFields.Unity(type))
                    {
                        members.Add((f.Name, f.FieldType, f.GetValue(obj)));
                    }
                }
                if (members.Count == 0)
                {
                    sb.Append("{}");
                    return;
                }
                sb.Append('{');
                indent++;
                for (int i = 0; i < members.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    NewLine();
                    WriteString(members[i].name);
                    sb.Append(pretty ? ": " : ":");
                    WriteValue(members[i].type, members[i].value, depth + 1);
                }
                indent--;
                NewLine();
                sb.Append('}');
            }

            private void WriteValue(Type t, object value, int depth)
            {
                if (t == typeof(string))
                {
                    WriteString((string)value ?? "");
                }
                else if (t == typeof(bool))
                {
                    sb.Append((bool)value ? "true" : "false");
                }
                else if (t == typeof(float))
                {
                    sb.Append(FormatReal(((float)value).ToString("R", CultureInfo.InvariantCulture)));
                }
                else if (t == typeof(double))
                {
                    sb.Append(FormatReal(((double)value).ToString("R", CultureInfo.InvariantCulture)));
                }
                else if (t == typeof(char))
                {
                    sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture));
                }
                else if (t.IsEnum)
                {
                    sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                }
                else if (t.IsPrimitive)
                {
                    sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                else if (SerializedFields.IsUnityObject(t))
                {
                    // Every reference to an engine object is written with instance ID 0, and the
                    // field's value is never read; Unity writes the referenced object's own
                    // instance ID.
                    sb.Append(pretty ? "{\"instanceID\": 0}" : "{\"instanceID\":0}");
                }
                else if (SerializedFields.ListElement(t) is Type element)
                {
                    WriteList(element, value as IList, depth);
                }
                else if (depth > SerializedFields.MaxDepth)
                {
                    sb.Append("{}");
                }
                else
                {
                    WriteRecord(value ?? SerializedFields.CreateInstance(t), t, depth);
                }
            }

            private void WriteList(Type element, IList list, int depth)
            {
                if (list == null || list.Count == 0)
                {
                    sb.Append("[]");
                    return;
                }
                sb.Append('[');
                indent++;
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    NewLine();
                    WriteValue(element, list[i], depth);
                }
                indent--;
                NewLine();
                sb.Append(']');
            }

            private void NewLine()
            {
                if (pretty)
                {
                    sb.Append('\n').Append(' ', indent * 4);
                }
            }

            private void WriteString(string s)
            {
                sb.Append('"');
                foreach (char c in s)
                {
                    switch (c)
                    {
                        case '"': sb.Append("\\\""); break;
                        case '\\': sb.Append("\\\\"); break;
                        case '\n': sb.Append("\\n"); break;
                        case '\r': sb.Append("\\r"); break;
                        case '\t': sb.Append("\\t"); break;
                        case '\b': sb.Append("\\b"); break;
                        case '\f': sb.Append("\\f"); break;
                        default:
                            if (c < 0x20)
                            {
                                sb.Append("\\u").Append(((int)c).ToString("x4"));
                            }
                            else
                            {
                                sb.Append(c);
                            }
                            break;
                    }
                }
                sb.Append('"');
            }

            // Shortest round-trip text; whole numbers keep a ".0" as Unity writes them.
            private static string FormatReal(string s)
            {
                foreach (char c in s)
                {
                    if (c != '-' && (c < '0' || c > '9'))
                    {
                        return s;
                    }
                }
                return s + ".0";
            }
        }

        //-------------- READ --------------

        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default : (T)result;
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (SerializedFields.IsUnityObject(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object obj = SerializedFields.CreateInstance(type);
            Populate(obj, type, Parse(json), 0);
            return obj;
        }

        private static JToken Parse(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                try
                {
                    return JToken.ReadFrom(reader);
                }
                catch (JsonReaderException e)
                {
                    throw new ArgumentException("JSON parse error: " + e.Message);
                }
            }
        }

        private static void Populate(object obj, Type type, JToken token, int depth)
        {
            if (!(token is JObject jo))
            {
                return;
            }
            if (SerializedFields.IsEngineStruct(type))
            {
                foreach (string spec in MembersOf(type))
                {
                    (string jsonName, MemberInfo member) = Member(type, spec);
                    if (member != null && jo.TryGetValue(jsonName, out JToken value))
                    {
                        SetMember(member, obj, ReadValue(MemberType(member), value, GetMember(member, obj), depth + 1));
                    }
                }
                return;
            }
            foreach (FieldInfo f in SerializedFields.Unity(type))
            {
                JToken value = FindToken(jo, f);
                if (value != null)
                {
                    f.SetValue(obj, ReadValue(f.FieldType, value, f.GetValue(obj), depth + 1));
                }
            }
        }

        private static JToken FindToken(JObject jo, FieldInfo f)
        {
            if (jo.TryGetValue(f.Name, out JToken value))
            {
                return value;
            }
            foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes<FormerlySerializedAsAttribute>(true))
            {
                if (jo.TryGetValue(old.oldName, out value))
                {
                    return value;
                }
            }
            return null;
        }

        private static object ReadValue(Type t, JToken token, object existing, int depth)
        {
            if (token.Type == JTokenType.Null)
            {
                return t == typeof(string) ? null : existing;
            }
            if (t == typeof(string))
            {
                return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            }
            if (t.IsEnum)
            {
                if (token.Type == JTokenType.String)
                {
                    return Enum.TryParse(t, (string)token, true, out object parsed) ? parsed : existing;
                }
                return token is JValue ev && ev.Value != null ? Enum.ToObject(t, Convert.ToInt64(ev.Value, CultureInfo.InvariantCulture)) : existing;
            }
            if (t.IsPrimitive)
            {
                if (!(token is JValue v) || v.Value == null)
                {
                    return existing;
                }
                if (t == typeof(char))
                {
                    return v.Value is string s ? (s.Length > 0 ? s[0] : '\0') : (object)(char)Convert.ToInt32(v.Value, CultureInfo.InvariantCulture);
                }
                if (t == typeof(bool) && !(v.Value is bool))
                {
                    return Convert.ToDouble(v.Value, CultureInfo.InvariantCulture) != 0d;
                }
                try
                {
                    return Convert.ChangeType(v.Value, t, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return existing;
                }
            }
            if (SerializedFields.IsUnityObject(t))
            {
                return existing;
            }
            if (SerializedFields.ListElement(t) is Type element)
            {
                JArray array = token as JArray;
                int count = array?.Count ?? 0;
                if (t.IsArray)
                {
                    Array result = Array.CreateInstance(element, count);
                    for (int i = 0; i < count; i++)
                    {
                        result.SetValue(ReadValue(element, array[i], null, depth + 1) ?? Default(element), i);
                    }
                    return result;
                }
                IList list = (IList)Activator.CreateInstance(t);
                for (int i = 0; i < count; i++)
                {
                    list.Add(ReadValue(element, array[i], null, depth + 1) ?? Default(element));
                }
                return list;
            }
            if (depth > SerializedFields.MaxDepth)
            {
                return existing;
            }
            object target = existing != null && existing.GetType() == t ? existing : SerializedFields.CreateInstance(t);
            Populate(target, t, token, depth);
            return target;
        }

        private static object Default(Type t)
        {
            if (t == typeof(string))
            {
                return "";
            }
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        //-------------- ENGINE STRUCTS --------------

        private static string[] MembersOf(Type type)
        {
            if (engineStructMembers.TryGetValue(type.FullName, out string[] members))
            {
                return members;
            }
            List<string> fields = new List<string>();
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                fields.Add(f.Name);
            }
            return fields.ToArray();
        }

        private static (string, MemberInfo) Member(Type type, string spec)
        {
            int colon = spec.IndexOf(':');
            string jsonName = colon < 0 ? spec : spec.Substring(0, colon);
            string memberName = colon < 0 ? spec : spec.Substring(colon + 1);
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            MemberInfo member = (MemberInfo)type.GetField(memberName, flags) ?? type.GetProperty(memberName, flags);
            return (jsonName, member);
        }

        private static Type MemberType(MemberInfo member)
        {
            return member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
        }

        private static object GetMember(MemberInfo member, object obj)
        {
            return member is FieldInfo f ? f.GetValue(obj) : ((PropertyInfo)member).GetValue(obj);
        }

        private static void SetMember(MemberInfo member, object obj, object value)
        {
            if (member is FieldInfo f)
            {
                f.SetValue(obj, value);
            }
            else if (((PropertyInfo)member).CanWrite)
            {
                ((PropertyInfo)member).SetValue(obj, value);
            }
        }
    }
}
