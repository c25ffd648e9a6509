// Stand-in for the maker's Serialization library: reads what SerializeContext wrote back into an object graph.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Serialization.Context;

namespace Serialization
{
	// Reads into the graph already there: an object the local graph holds at the same place (same type, not a definition) is filled
	// in place, so what was only named (delegates, graphics, the Game) or not written ([NonSerialized]) keeps its local value.
	public class DeserializeContext
	{
		readonly BinaryReader br;
		readonly DefinitionObjectTable definitionObjectTable;
		readonly List<object> objects = new List<object>();
		readonly HashSet<object> used = new HashSet<object>(ReferenceEqualityComparer.Instance);
		readonly List<Type> types = new List<Type>();
		readonly Queue<object> pending = new Queue<object>();
		readonly List<Action> refills = new List<Action>();

		public DeserializeContext(BinaryReader br, DefinitionObjectTable definitionObjectTable)
		{
			this.br = br;
			this.definitionObjectTable = definitionObjectTable;
		}

		internal object ReadRoot(object local, Type type)
		{
			var value = Read(local, type);
			while (pending.Count > 0)
				ReadBody(pending.Dequeue());
			refills.ForEach(refill => refill()); // hashed collections, once their items are complete
			return value;
		}

		object Read(object local, Type type)
		{
			if (!type.IsValueType)
				return ReadObject(local);
			object value;
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: value = br.ReadBoolean(); break;
				case TypeCode.Char: value = br.ReadChar(); break;
				case TypeCode.SByte: value = br.ReadSByte(); break;
				case TypeCode.Byte: value = br.ReadByte(); break;
				case TypeCode.Int16: value = br.ReadInt16(); break;
				case TypeCode.UInt16: value = br.ReadUInt16(); break;
				case TypeCode.Int32: value = br.ReadInt32(); break;
				case TypeCode.UInt32: value = br.ReadUInt32(); break;
				case TypeCode.Int64: value = br.ReadInt64(); break;
				case TypeCode.UInt64: value = br.ReadUInt64(); break;
				case TypeCode.Single: value = br.ReadSingle(); break;
				case TypeCode.Double: value = br.ReadDouble(); break;
				case TypeCode.Decimal: value = br.ReadDecimal(); break;
				case TypeCode.DateTime: return new DateTime(br.ReadInt64());
				default:
					if (type.IsPrimitive || type.IsPointer)
						return local;
					var underlying = Nullable.GetUnderlyingType(type);
					if (underlying != null)
						return br.ReadBoolean() ? Read(local, underlying) : null;
					var box = local != null && local.GetType() == type ? local : RuntimeHelpers.GetUninitializedObject(type);
					ReadFields(box, type);
					return box;
			}
			return type.IsEnum ? Enum.ToObject(type, value) : value;
		}

		object ReadObject(object local)
		{
			switch (br.ReadByte())
			{
				case 0: return null;
				case 1: return definitionObjectTable.objects[br.ReadInt32()];
				case 2: return objects[br.ReadInt32()];
				case 3: return br.ReadString();
				case 4:
					br.ReadString();
					return local;
			}
			int typeId = br.ReadInt32();
			if (typeId == types.Count)
			{
				var name = br.ReadString();
				types.Add(Type.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null));
			}
			var type = types[typeId];
			if (type.IsValueType)
				return Read(local, type);
			int length = type.IsArray ? br.ReadInt32() : 0;
			bool reuse = local != null && local.GetType() == type && !used.Contains(local) && !definitionObjectTable.TryGetIndex(local, out _)
				&& (!type.IsArray || ((Array)local).Length == length);
			var o = reuse ? local : type.IsArray ? Array.CreateInstance(type.GetElementType(), length) : New(type);
			objects.Add(o);
			used.Add(o);
			pending.Enqueue(o);
			return o;
		}

		// what is not written keeps what a constructor that needs no arguments gives it, where there is one
		static object New(Type type)
		{
			var constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(c => c.GetParameters().All(p => p.IsOptional));
			return constructor == null ? RuntimeHelpers.GetUninitializedObject(type) : constructor.Invoke(constructor.GetParameters().Select(p => Type.Missing).ToArray());
		}

		void ReadBody(object o)
		{
			var type = o.GetType();
			if (o is Array array)
			{
				var elementType = type.GetElementType();
				if (elementType.IsPrimitive)
					Buffer.BlockCopy(br.ReadBytes(Buffer.ByteLength(array)), 0, array, 0, Buffer.ByteLength(array));
				else
					for (int i = 0; i < array.Length; i++)
						array.SetValue(Read(array.GetValue(i), elementType), i);
			}
			else if (SerializeContext.IsHashed(type))
			{
				var items = new object[br.ReadInt32()];
				for (int i = 0; i < items.Length; i++)
					items[i] = Read(null, typeof(object));
				refills.Add(() =>
				{
					type.GetMethod("Clear").Invoke(o, null);
					foreach (var item in items)
					{
						if (o is IDictionary dictionary)
							dictionary.Add(item.GetType().GetProperty("Key").GetValue(item), item.GetType().GetProperty("Value").GetValue(item));
						else
							type.GetMethod("Add").Invoke(o, new[] { item });
					}
				});
			}
			else
				ReadFields(o, type);
		}

		void ReadFields(object o, Type type)
		{
			foreach (var f in SerializeContext.FieldsOf(type))
				f.SetValue(o, Read(f.GetValue(o), f.FieldType));
		}
	}
}
