// Stand-in for the host's binary archive (storing IArchivable object graphs, e.g. for the clipboard).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Core
{
	/// <summary>Marks objects that can be stored in an archive.</summary>
	public interface IArchivable
	{
	}
}

namespace PELTELOR.ElreVia.Core.Objects
{
	public interface IArchiveWriter
	{
		void Initialize(Stream stream, Encoding encoding);

		void Save(IArchivable obj);
	}

	public interface IArchiveReader
	{
		void Initialize(Stream stream);

		IArchivable Load();
	}

	/// <summary>
	/// Writes the object graph field by field (all instance fields of the class and its bases;
	/// delegates, pointers and [NonSerialized] fields are left out). Shared references and cycles
	/// are kept.
	/// </summary>
	public class BinaryArchiveWriter : IArchiveWriter
	{
		internal const int MAGIC = 0x41524348;
		internal const byte T_NULL = 0, T_REF = 1, T_PRIMITIVE = 2, T_ARRAY = 3, T_OBJECT = 4, T_TYPE = 5;

		private BinaryWriter _writer;
		private Dictionary<object, int> _ids;

		public void Initialize(Stream stream, Encoding encoding)
		{
			_writer = new BinaryWriter(stream, encoding ?? Encoding.UTF8);
			_writer.Write(MAGIC);
			_writer.Write(encoding != null ? encoding.CodePage : Encoding.UTF8.CodePage);
		}

		public void Save(IArchivable obj)
		{
			if (_writer == null)
				throw new InvalidOperationException("Initialize was not called");
			_ids = new Dictionary<object, int>(new ReferenceComparer());
			WriteValue(obj);
			_writer.Flush();
		}

		private void WriteValue(object value)
		{
			if (value == null || value is Delegate || value is IntPtr || value is UIntPtr || value is Pointer)
			{
				_writer.Write(T_NULL);
				return;
			}
			Type type = value.GetType();
			if (value is Type)
			{
				_writer.Write(T_TYPE);
				_writer.Write(((Type)value).AssemblyQualifiedName);
				return;
			}
			if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || value is DateTime || value is Guid || value is TimeSpan)
			{
				_writer.Write(T_PRIMITIVE);
				_writer.Write(type.AssemblyQualifiedName);
				WritePrimitive(value);
				return;
			}
			if (!type.IsValueType)
			{
				int id;
				if (_ids.TryGetValue(value, out id))
				{
					_writer.Write(T_REF);
					_writer.Write(id);
					return;
				}
				_ids[value] = _ids.Count;
			}
			if (type.IsArray)
			{
				Array array = (Array)value;
				if (array.Rank != 1)
					throw new NotSupportedException("Multi-dimensional arrays are not supported");
				_writer.Write(T_ARRAY);
				_writer.Write(type.GetElementType().AssemblyQualifiedName);
				_writer.Write(array.Length);
				foreach (object item in array)
					WriteValue(item);
				return;
			}
			_writer.Write(T_OBJECT);
			_writer.Write(type.AssemblyQualifiedName);
			List<FieldInfo> fields = GetFields(type);
			_writer.Write(fields.Count);
			foreach (FieldInfo fi in fields)
			{
				_writer.Write(fi.DeclaringType.FullName + "::" + fi.Name);
				WriteValue(fi.GetValue(value));
			}
		}

		private void WritePrimitive(object value)
		{
			Type type = value.GetType();
			if (type.IsEnum)
				value = Convert.ChangeType(value, Enum.GetUnderlyingType(type));
			if (value is string) _writer.Write((string)value);
			else if (value is bool) _writer.Write((bool)value);
			else if (value is byte) _writer.Write((byte)value);
			else if (value is sbyte) _writer.Write((sbyte)value);
			else if (value is char) _writer.Write((char)value);
			else if (value is short) _writer.Write((short)value);
			else if (value is ushort) _writer.Write((ushort)value);
			else if (value is int) _writer.Write((int)value);
			else if (value is uint) _writer.Write((uint)value);
			else if (value is long) _writer.Write((long)value);
			else if (value is ulong) _writer.Write((ulong)value);
			else if (value is float) _writer.Write((float)value);
			else if (value is double) _writer.Write((double)value);
			else if (value is decimal) _writer.Write((decimal)value);
			else if (value is DateTime) _writer.Write(((DateTime)value).ToBinary());
			else if (value is TimeSpan) _writer.Write(((TimeSpan)value).Ticks);
			else if (value is Guid) _writer.Write(((Guid)value).ToByteArray());
			else throw new NotSupportedException(type.FullName);
		}

		internal static List<FieldInfo> GetFields(Type type)
		{
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (fi.IsNotSerialized || typeof(Delegate).IsAssignableFrom(fi.FieldType) || fi.FieldType.IsPointer)
						continue;
					fields.Add(fi);
				}
			}
			return fields;
		}

		private class ReferenceComparer : IEqualityComparer<object>
		{
			bool IEqualityComparer<object>.Equals(object x, object y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(object obj)
			{
				return RuntimeHelpers.GetHashCode(obj);
			}
		}
	}

	/// <summary>Reads back what BinaryArchiveWriter wrote.</summary>
	public class BinaryArchiveReader : IArchiveReader
	{
		private BinaryReader _reader;
		private List<object> _objects;

		public void Initialize(Stream stream)
		{
			BinaryReader header = new BinaryReader(stream, Encoding.UTF8, true);
			if (header.ReadInt32() != BinaryArchiveWriter.MAGIC)
				throw new InvalidDataException("The stream holds no archive");
			Encoding encoding = Encoding.GetEncoding(header.ReadInt32());
			_reader = new BinaryReader(stream, encoding);
		}

		public IArchivable Load()
		{
			if (_reader == null)
				throw new InvalidOperationException("Initialize was not called");
			_objects = new List<object>();
			return (IArchivable)ReadValue();
		}

		private object ReadValue()
		{
			byte tag = _reader.ReadByte();
			switch (tag)
			{
				case BinaryArchiveWriter.T_NULL:
					return null;
				case BinaryArchiveWriter.T_REF:
					return _objects[_reader.ReadInt32()];
				case BinaryArchiveWriter.T_TYPE:
					return ResolveType(_reader.ReadString());
				case BinaryArchiveWriter.T_PRIMITIVE:
					return ReadPrimitive(ResolveType(_reader.ReadString()));
				case BinaryArchiveWriter.T_ARRAY:
				{
					Type elementType = ResolveType(_reader.ReadString());
					int nLength = _reader.ReadInt32();
					Array array = Array.CreateInstance(elementType, nLength);
					_objects.Add(array);
					for (int i = 0; i < nLength; i++)
						array.SetValue(ReadValue(), i);
					return array;
				}
				case BinaryArchiveWriter.T_OBJECT:
				{
					Type type = ResolveType(_reader.ReadString());
					object obj = FormatterServices.GetUninitializedObject(type);
					if (!type.IsValueType)
						_objects.Add(obj);
					Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();
					foreach (FieldInfo fi in BinaryArchiveWriter.GetFields(type))
						fields[fi.DeclaringType.FullName + "::" + fi.Name] = fi;
					int nCount = _reader.ReadInt32();
					for (int i = 0; i < nCount; i++)
					{
						string stName = _reader.ReadString();
						object value = ReadValue();
						FieldInfo fi;
						if (fields.TryGetValue(stName, out fi))
							fi.SetValue(obj, value);
					}
					return obj;
				}
				default:
					throw new InvalidDataException("Unknown archive tag " + tag);
			}
		}

		private object ReadPrimitive(Type type)
		{
			Type t = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
			object value;
			if (t == typeof(string)) value = _reader.ReadString();
			else if (t == typeof(bool)) value = _reader.ReadBoolean();
			else if (t == typeof(byte)) value = _reader.ReadByte();
			else if (t == typeof(sbyte)) value = _reader.ReadSByte();
			else if (t == typeof(char)) value = _reader.ReadChar();
			else if (t == typeof(short)) value = _reader.ReadInt16();
			else if (t == typeof(ushort)) value = _reader.ReadUInt16();
			else if (t == typeof(int)) value = _reader.ReadInt32();
			else if (t == typeof(uint)) value = _reader.ReadUInt32();
			else if (t == typeof(long)) value = _reader.ReadInt64();
			else if (t == typeof(ulong)) value = _reader.ReadUInt64();
			else if (t == typeof(float)) value = _reader.ReadSingle();
			else if (t == typeof(double)) value = _reader.ReadDouble();
			else if (t == typeof(decimal)) value = _reader.ReadDecimal();
			else if (t == typeof(DateTime)) value = DateTime.FromBinary(_reader.ReadInt64());
			else if (t == typeof(TimeSpan)) value = new TimeSpan(_reader.ReadInt64());
			else if (t == typeof(Guid)) value = new Guid(_reader.ReadBytes(16));
			else throw new NotSupportedException(type.FullName);
			return type.IsEnum ? Enum.ToObject(type, value) : value;
		}

		private static Type ResolveType(string stName)
		{
			Type type = Type.GetType(stName, false);
			if (type != null)
				return type;
			string stFullName = stName;
			int nComma = stName.IndexOf(", ", StringComparison.Ordinal);
			if (nComma > 0 && stName.IndexOf('[') < 0)
				stFullName = stName.Substring(0, nComma);
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = asm.GetType(stFullName, false);
				if (type != null)
					return type;
			}
			throw new TypeLoadException("Type not found: " + stName);
		}
	}
}
