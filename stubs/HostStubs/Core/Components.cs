// Stand-in for the host's component manager (creating classes by their type Guid).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Components
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
	public class TypeGuidAttribute : Attribute
	{
		private readonly Guid _guid;

		public TypeGuidAttribute(string stGuid)
		{
			_guid = new Guid(stGuid);
		}

		public Guid Guid
		{
			get { return _guid; }
		}

		/// <summary>The [TypeGuid] of the object's class; throws when the class has none.</summary>
		public static TypeGuidAttribute FromObject(object obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			return FromType(obj.GetType());
		}

		public static TypeGuidAttribute FromType(Type type)
		{
			TypeGuidAttribute attr = (TypeGuidAttribute)Attribute.GetCustomAttribute(type, typeof(TypeGuidAttribute), false);
			if (attr == null)
				throw new ArgumentException("Type " + type.FullName + " has no TypeGuid attribute");
			return attr;
		}
	}

	public interface IHasDynamicIcons
	{
		Icon GetSmallIcon(IMetaObjectStub mos);

		Icon GetLargeIcon(IMetaObjectStub mos);
	}

	public enum POULevel
	{
		Standard,
		SafetyBasic,
		SafetyExtended
	}

	/// <summary>
	/// Creates instances of classes by their [TypeGuid]. The start registers the assemblies to
	/// search (and may register single types).
	/// </summary>
	public class ComponentManager
	{
		private static readonly ComponentManager s_singleton = new ComponentManager();

		private readonly Dictionary<Guid, Type> _types = new Dictionary<Guid, Type>();

		public static ComponentManager Singleton
		{
			get { return s_singleton; }
		}

		public void RegisterAssembly(Assembly assembly)
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				types = ex.Types;
			}
			foreach (Type t in types)
			{
				if (t == null || t.IsAbstract || t.IsInterface)
					continue;
				TypeGuidAttribute attr = (TypeGuidAttribute)Attribute.GetCustomAttribute(t, typeof(TypeGuidAttribute), false);
				if (attr != null)
					_types[attr.Guid] = t;
			}
		}

		public void RegisterType(Guid typeGuid, Type type)
		{
			_types[typeGuid] = type;
		}

		public Type GetType(Guid typeGuid)
		{
			Type t;
			return _types.TryGetValue(typeGuid, out t) ? t : null;
		}

		public object CreateInstance(Guid typeGuid)
		{
			Type t = GetType(typeGuid);
			if (t == null)
				throw new ArgumentException("No class with type Guid " + typeGuid.ToString("B") + " is registered");
			return Activator.CreateInstance(t, true);
		}
	}
}
