// Stand-in for the maker's Serialization library: writes an object graph field by field, by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Serialization.Context;

namespace Serialization
{
	public static class Serializer
	{
		internal static Assembly[] assemblies = { typeof(Serializer).Assembly };

		public static void BeginStaticInitialize(Assembly[] serializeAssemblies, Type[] extraTypes, bool validate)
		{
			assemblies = serializeAssemblies.Append(typeof(Serializer).Assembly).Distinct().ToArray();
		}
	}

	public static class Field
	{
		public static void Serialize<T>(SerializeContext context, BinaryWriter bw, ref T value)
		{
			context.WriteRoot(value, typeof(T));
		}

		public static void Deserialize<T>(DeserializeContext context, BinaryReader br, ref T value)
		{
			value = (T)context.ReadRoot(value, typeof(T));
		}
	}

	// Breadth first; objects of the definition table are written as their index, objects already written as a back reference;
	// types outside the serialized assemblies (graphics, delegates, the Game) only by name.
	public class SerializeContext
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		readonly BinaryWriter bw;
		readonly bool serializeValidation;
		readonly DefinitionObjectTable definitionObjectTable;
		readonly Dictionary<object, int> visited = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
		readonly List<object> objects = new List<object>();
		readonly Dictionary<Type, int> typeIds = new Dictionary<Type, int>();
		readonly Queue<object> pending = new Queue<object>();
		int currentObject = -1;
		string currentField;

		public SerializeContext(BinaryWriter bw, bool serializeValidation = false, DefinitionObjectTable definitionObjectTable = null)
		{
			this.bw = bw;
			this.serializeValidation = serializeValidation;
			this.definitionObjectTable = definitionObjectTable;
		}

		public DefinitionObjectTable GetAsDefinitionObjectTable()
		{
			return new DefinitionObjectTable(objects);
		}

		protected virtual void Visited(object o, int index, int parent, string field) { }

		internal void WriteRoot(object value, Type type)
		{
			currentObject = -1;
			currentField = null;
			Write(value, type);
			while (pending.Count > 0)
			{
				var o = pending.Dequeue();
				currentObject = visited[o];
				WriteBody(o, o.GetType());
			}
		}

		void Write(object value, Type type)
		{
			if (!type.IsValueType)
			{
				WriteObject(value);
				return;
			}
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: bw.Write((bool)value); return;
				case TypeCode.Char: bw.Write((char)value); return;
				case TypeCode.SByte: bw.Write((sbyte)value); return;
				case TypeCode.Byte: bw.Write((byte)value); return;
				case TypeCode.Int16: bw.Write((short)value); return;
				case TypeCode.UInt16: bw.Write((ushort)value); return;
				case TypeCode.Int32: bw.Write((int)value); return;
				case TypeCode.UInt32: bw.Write((uint)value); return;
				case TypeCode.Int64: bw.Write((long)value); return;
				case TypeCode.UInt64: bw.Write((ulong)value); return;
				case TypeCode.Single: bw.Write((float)value); return;
				case TypeCode.Double: bw.Write((double)value); return;
				case TypeCode.Decimal: bw.Write((decimal)value); return;
				case TypeCode.DateTime: bw.Write(((DateTime)value).Ticks); return;
			}
			if (type.IsPrimitive || type.IsPointer)
				return; // IntPtr, UIntPtr: not state
			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				bw.Write(value != null);
				if (value != null)
					Write(value, underlying);
				return;
			}
			WriteFields(value, type);
		}

		void WriteFields(object o, Type type)
		{
			foreach (var f in FieldsOf(type))
			{
				if (serializeValidation)
					bw.Write(f.Name);
				var saved = currentField;
				currentField = f.Name;
				Write(f.GetValue(o), f.FieldType);
				currentField = saved;
			}
		}

		void WriteObject(object o)
		{
			int index;
			if (o == null)
				bw.Write((byte)0);
			else if (definitionObjectTable != null && definitionObjectTable.TryGetIndex(o, out index))
			{
				bw.Write((byte)1);
				bw.Write(index);
			}
			else if (visited.TryGetValue(o, out index))
			{
				bw.Write((byte)2);
				bw.Write(index);
			}
			else if (o is string s)
			{
				bw.Write((byte)3);
				bw.Write(s);
			}
			else if (!IsWalkable(o.GetType()))
			{
				bw.Write((byte)4);
				bw.Write(o.GetType().FullName);
			}
			else
			{
				var type = o.GetType();
				bw.Write((byte)5);
				if (!typeIds.TryGetValue(type, out int typeId))
				{
					typeIds.Add(type, typeId = typeIds.Count);
					bw.Write(typeId);
					bw.Write(type.FullName);
				}
				else
					bw.Write(typeId);
				if (type.IsValueType)
				{
					Write(o, type); // boxed value
					return;
				}
				if (o is Array array)
					bw.Write(array.Length);
				index = objects.Count;
				visited.Add(o, index);
				objects.Add(o);
				Visited(o, index, currentObject, currentField);
				pending.Enqueue(o);
			}
		}

		void WriteBody(object o, Type type)
		{
			currentField = null;
			if (o is Array array)
			{
				var elementType = type.GetElementType();
				if (elementType.IsPrimitive)
				{
					var bytes = new byte[Buffer.ByteLength(array)];
					Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
					bw.Write(bytes);
				}
				else
					foreach (var item in array)
						Write(item, elementType);
			}
			else if (IsHashed(type))
			{
				// hashed collections: their contents in order, not their buckets (hash codes differ between processes)
				var items = ((IEnumerable)o).Cast<object>().ToList();
				bw.Write(items.Count);
				foreach (var item in items)
					Write(item, typeof(object));
			}
			else
				WriteFields(o, type);
		}

		internal static bool IsHashed(Type type)
		{
			return type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(HashSet<>));
		}

		static bool IsWalkable(Type type)
		{
			if (type.IsValueType || type.IsArray)
				return true;
			if (typeof(Delegate).IsAssignableFrom(type) || typeof(MemberInfo).IsAssignableFrom(type) || typeof(Microsoft.Xna.Framework.Game).IsAssignableFrom(type))
				return false;
			if (type.Namespace == "System.Collections.Generic" || type == typeof(Random) || type.DeclaringType == typeof(Random))
				return true;
			return Array.IndexOf(Serializer.assemblies, type.Assembly) >= 0;
		}

		internal static FieldInfo[] FieldsOf(Type type)
		{
			lock (fieldCache)
			{
				if (!fieldCache.TryGetValue(type, out var fields))
				{
					var chain = new List<FieldInfo>();
					for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
						chain.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.Where(f => !f.IsNotSerialized && !f.FieldType.IsPointer).OrderBy(f => f.MetadataToken));
					fieldCache.Add(type, fields = chain.ToArray());
				}
				return fields;
			}
		}
	}

	public class SerializeContextWithStatistics : SerializeContext
	{
		readonly List<(object o, int parent, string field)> graph = new List<(object, int, string)>();

		public SerializeContextWithStatistics(BinaryWriter bw, DefinitionObjectTable definitionObjectTable = null)
			: base(bw, false, definitionObjectTable)
		{
		}

		protected override void Visited(object o, int index, int parent, string field)
		{
			graph.Add((o, parent, field));
		}

		public void WriteObjectTableReport(TextWriter writer)
		{
			writer.WriteLine("{0} objects", graph.Count);
			foreach (var g in graph.GroupBy(g => g.o.GetType()).OrderByDescending(g => g.Count()))
				writer.WriteLine("{0,8}  {1}", g.Count(), g.Key.FullName);
		}

		public void WriteSerializationTypeGraph(TextWriter writer, List<Type> ignoreTypes)
		{
			foreach (var type in graph.Select(g => g.o.GetType()).Distinct().OrderBy(t => t.FullName))
			{
				if (ignoreTypes != null && ignoreTypes.Any(t => t.IsAssignableFrom(type)))
					continue;
				writer.WriteLine(type.FullName);
				foreach (var f in FieldsOf(type))
					writer.WriteLine("    {0} : {1}", f.Name, f.FieldType.FullName);
			}
		}

		public void WriteSerializationGraph(TextWriter writer)
		{
			for (int i = 0; i < graph.Count; i++)
				writer.WriteLine("#{0} {1} <- #{2}.{3}", i, graph[i].o.GetType().FullName, graph[i].parent, graph[i].field);
		}
	}
}
