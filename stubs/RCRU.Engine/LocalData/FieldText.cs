// Stand-in helper for the game engine's local data: writes an object's public fields as "path=value" lines and reads them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace RCRU.Engine.LocalData
{
	internal static class FieldText
	{
		private const int MaxDepth = 4;

		public static void WriteFile(string path, object obj, Definitions definitions)
		{
			var lines = new List<string>();
			Write(obj, "", lines, definitions, 0);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(path, lines);
		}

		public static void ReadFile(string path, object obj, Definitions definitions)
		{
			var values = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(path))
			{
				int equals = line.IndexOf('=');
				if (equals > 0)
				{
					values[line.Substring(0, equals)] = Regex.Unescape(line.Substring(equals + 1));
				}
			}
			Read(obj, "", values, definitions, 0);
		}

		private static IEnumerable<FieldInfo> Fields(Type type)
		{
			return type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => !f.IsNotSerialized);
		}

		private static bool IsSimple(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
		}

		private static bool IsNested(Type type, int depth)
		{
			return depth < MaxDepth && type != typeof(Definitions) && !typeof(Delegate).IsAssignableFrom(type) &&
				(type.IsValueType || (type.Namespace ?? "").StartsWith("RCRU.Engine"));
		}

		private static void Write(object obj, string prefix, List<string> lines, Definitions definitions, int depth)
		{
			foreach (FieldInfo field in Fields(obj.GetType()))
			{
				WriteValue(field.FieldType, field.GetValue(obj), prefix + field.Name, lines, definitions, depth);
			}
		}

		private static void WriteValue(Type type, object value, string path, List<string> lines, Definitions definitions, int depth)
		{
			if (value == null)
			{
				return;
			}
			if (IsSimple(type))
			{
				string text = Convert.ToString(value, CultureInfo.InvariantCulture);
				lines.Add(path + "=" + text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r"));
			}
			else if (value is Levels.Level level)
			{
				string name = definitions?.GetLevelName(level);
				if (name != null)
				{
					lines.Add(path + "=" + name.Replace("\\", "\\\\"));
				}
			}
			else if (value is Array array && type.IsArray)
			{
				lines.Add(path + ".Length=" + array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					WriteValue(type.GetElementType(), array.GetValue(i), path + "." + i, lines, definitions, depth + 1);
				}
			}
			else if (value is IList list && type.IsGenericType)
			{
				lines.Add(path + ".Count=" + list.Count);
				for (int i = 0; i < list.Count; i++)
				{
					WriteValue(type.GetGenericArguments()[0], list[i], path + "." + i, lines, definitions, depth + 1);
				}
			}
			else if (IsNested(type, depth))
			{
				Write(value, path + ".", lines, definitions, depth + 1);
			}
		}

		private static void Read(object obj, string prefix, Dictionary<string, string> values, Definitions definitions, int depth)
		{
			foreach (FieldInfo field in Fields(obj.GetType()))
			{
				field.SetValue(obj, ReadValue(field.FieldType, field.GetValue(obj), prefix + field.Name, values, definitions, depth));
			}
		}

		private static object ReadValue(Type type, object current, string path, Dictionary<string, string> values, Definitions definitions, int depth)
		{
			string text;
			if (IsSimple(type))
			{
				if (!values.TryGetValue(path, out text))
				{
					return current;
				}
				Type simple = Nullable.GetUnderlyingType(type) ?? type;
				return simple.IsEnum ? Enum.Parse(simple, text) : Convert.ChangeType(text, simple, CultureInfo.InvariantCulture);
			}
			if (type == typeof(Levels.Level))
			{
				return values.TryGetValue(path, out text) && definitions != null && definitions.levels.TryGetValue(text, out Levels.Level level) ? level : current;
			}
			if (type.IsArray && values.TryGetValue(path + ".Length", out text))
			{
				Type element = type.GetElementType();
				var array = current as Array;
				if (array == null || array.Length != int.Parse(text))
				{
					array = Array.CreateInstance(element, int.Parse(text));
				}
				for (int i = 0; i < array.Length; i++)
				{
					array.SetValue(ReadValue(element, array.GetValue(i) ?? Create(element), path + "." + i, values, definitions, depth + 1), i);
				}
				return array;
			}
			if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType && values.TryGetValue(path + ".Count", out text))
			{
				Type element = type.GetGenericArguments()[0];
				var list = (IList)(current ?? Create(type));
				list.Clear();
				for (int i = 0; i < int.Parse(text); i++)
				{
					list.Add(ReadValue(element, Create(element), path + "." + i, values, definitions, depth + 1));
				}
				return list;
			}
			if (IsNested(type, depth) && values.Keys.Any(k => k.StartsWith(path + ".")))
			{
				object nested = current ?? Create(type);
				if (nested != null)
				{
					Read(nested, path + ".", values, definitions, depth + 1);
				}
				return nested;
			}
			return current;
		}

		private static object Create(Type type)
		{
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			return type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : null;
		}
	}
}
