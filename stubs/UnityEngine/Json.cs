// Stand-in for the Unity engine: JsonUtility and ColorUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    // Public and [SerializeField] fields of [Serializable] classes.
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Compact = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly JsonSerializerOptions Indented = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            return WriteObject(obj, 0).ToJsonString(prettyPrint ? Indented : Compact);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            object obj = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
                ? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type)
                : Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (JsonNode.Parse(json) is not JsonObject node)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            ReadObject(node, objectToOverwrite);
        }

        private static bool Writable(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || IsStruct(t) || IsClass(t)
            || t.IsArray && Writable(t.GetElementType()) && !t.GetElementType().IsArray
            || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Writable(t.GetGenericArguments()[0]);

        private static bool IsStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false);

        private static bool IsClass(Type t) => t.IsClass && t != typeof(string) && !t.IsArray && t.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");

        private static JsonObject WriteObject(object obj, int depth)
        {
            var node = new JsonObject();
            foreach (var f in EngineHost.SerializedFields(obj.GetType()))
            {
                if (Writable(f.FieldType) && !(depth >= 7 && IsClass(f.FieldType)))
                {
                    node[f.Name] = Write(f.GetValue(obj), f.FieldType, depth);
                }
            }
            return node;
        }

        private static JsonNode Write(object v, Type t, int depth)
        {
            switch (v)
            {
                case string s:
                    return JsonValue.Create(s);
                case bool b:
                    return JsonValue.Create(b);
                case float f:
                    return JsonValue.Create(f);
                case double d:
                    return JsonValue.Create(d);
                case Enum e:
                    return JsonValue.Create(Convert.ToInt64(e));
                case IConvertible c when t.IsPrimitive:
                    return JsonValue.Create(c.ToDecimal(CultureInfo.InvariantCulture));
            }
            if (t == typeof(string))
            {
                return JsonValue.Create("");
            }
            if (t.IsArray || t.IsGenericType)
            {
                var arr = new JsonArray();
                var elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                if (v != null)
                {
                    foreach (var item in (IEnumerable)v)
                    {
                        arr.Add(Write(item, elem, depth + 1));
                    }
                }
                return arr;
            }
            return WriteObject(v ?? Activator.CreateInstance(t, true), depth + 1);
        }

        private static void ReadObject(JsonObject node, object obj)
        {
            foreach (var f in EngineHost.SerializedFields(obj.GetType()))
            {
                if (Writable(f.FieldType) && node.TryGetPropertyValue(f.Name, out var value) && value != null)
                {
                    try
                    {
                        f.SetValue(obj, Read(value, f.FieldType, f.GetValue(obj)));
                    }
                    catch (InvalidOperationException)
                    {
                        // A value of another kind than the field keeps the field's value.
                    }
                }
            }
        }

        private static object Read(JsonNode node, Type t, object current)
        {
            if (t == typeof(string))
            {
                return node.GetValue<string>();
            }
            if (t == typeof(bool))
            {
                return node.GetValue<bool>();
            }
            if (t.IsEnum)
            {
                return Enum.ToObject(t, (long)node.GetValue<double>());
            }
            if (t.IsPrimitive)
            {
                return Convert.ChangeType(node.GetValue<double>(), t, CultureInfo.InvariantCulture);
            }
            if (t.IsArray || t.IsGenericType)
            {
                var elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elem));
                foreach (var item in node.AsArray())
                {
                    list.Add(item == null ? null : Read(item, elem, null));
                }
                if (!t.IsArray)
                {
                    return list;
                }
                var arr = Array.CreateInstance(elem, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            object obj = current ?? Activator.CreateInstance(t, true);
            ReadObject(node.AsObject(), obj);
            return obj;
        }
    }

    public static class ColorUtility
    {
        private static readonly Dictionary<string, Color> Named = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            ["red"] = Rgb(255, 0, 0), ["cyan"] = Rgb(0, 255, 255), ["blue"] = Rgb(0, 0, 255),
            ["darkblue"] = Rgb(0, 0, 160), ["lightblue"] = Rgb(173, 216, 230), ["purple"] = Rgb(128, 0, 128),
            ["yellow"] = Rgb(255, 255, 0), ["lime"] = Rgb(0, 255, 0), ["fuchsia"] = Rgb(255, 0, 255),
            ["white"] = Rgb(255, 255, 255), ["silver"] = Rgb(192, 192, 192), ["grey"] = Rgb(128, 128, 128),
            ["black"] = Rgb(0, 0, 0), ["orange"] = Rgb(255, 165, 0), ["brown"] = Rgb(165, 42, 42),
            ["maroon"] = Rgb(128, 0, 0), ["green"] = Rgb(0, 128, 0), ["olive"] = Rgb(128, 128, 0),
            ["navy"] = Rgb(0, 0, 128), ["teal"] = Rgb(0, 128, 128), ["aqua"] = Rgb(0, 255, 255),
            ["magenta"] = Rgb(255, 0, 255),
        };

        private static Color Rgb(int r, int g, int b, int a = 255) => new Color(r / 255f, g / 255f, b / 255f, a / 255f);

        // "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a named colour.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }
            if (htmlString[0] != '#')
            {
                return Named.TryGetValue(htmlString, out color);
            }
            string hex = htmlString.Substring(1);
            if (hex.Length != 3 && hex.Length != 4 && hex.Length != 6 && hex.Length != 8
                || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _))
            {
                return false;
            }
            int digits = hex.Length <= 4 ? 1 : 2;
            var parts = new int[] { 255, 255, 255, 255 };
            for (int i = 0; i < hex.Length / digits; i++)
            {
                int n = Convert.ToInt32(hex.Substring(i * digits, digits), 16);
                parts[i] = digits == 1 ? n * 17 : n;
            }
            color = Rgb(parts[0], parts[1], parts[2], parts[3]);
            return true;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            return $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}";
        }

        private static int Byte(float v) => (int)Math.Round(Mathf.Clamp01(v) * 255f);
    }
}
