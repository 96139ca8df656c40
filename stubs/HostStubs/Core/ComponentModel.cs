// Stand-in for the host's component model (dependency injection of service providers).
using System;
using System.Collections.Generic;
using System.Reflection;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Core.ComponentModel
{
	public interface ISingleInstanceProvider<T>
	{
		T Create();
	}

	public interface ISharedSingleInstanceProvider<T>
	{
		T Value { get; }
	}

	public interface ISharedMultipleInstancesProvider<T>
	{
		IEnumerable<T> Value { get; }
	}

	public interface IDependencyInjectable
	{
		void InjectionComplete();
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class InjectSingleInstanceAttribute : Attribute
	{
		public bool Shared { get; set; }
		public bool Optional { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class InjectMultipleInstancesAttribute : Attribute
	{
		public bool Shared { get; set; }
		public bool Optional { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class InjectFrameFormAttribute : Attribute
	{
	}

	/// <summary>
	/// Registry of services. The start registers implementation types (a new instance per Create,
	/// one shared instance per Value) and ready instances; InjectDependencies fills the attributed
	/// provider properties of an object.
	/// </summary>
	public class ComponentModel
	{
		private static readonly ComponentModel s_singleton = new ComponentModel();

		private readonly Dictionary<Type, List<Type>> _implementations = new Dictionary<Type, List<Type>>();
		private readonly Dictionary<Type, List<object>> _instances = new Dictionary<Type, List<object>>();
		private readonly Dictionary<Type, object> _sharedCreated = new Dictionary<Type, object>();

		public static ComponentModel Singleton
		{
			get { return s_singleton; }
		}

		/// <summary>The main window, set by the start; handed out through [InjectFrameForm].</summary>
		public IWinFormWrapper FrameForm { get; set; }

		public void Register(Type service, Type implementation)
		{
			if (!service.IsAssignableFrom(implementation))
				throw new ArgumentException(implementation.FullName + " does not implement " + service.FullName);
			List<Type> list;
			if (!_implementations.TryGetValue(service, out list))
				_implementations[service] = list = new List<Type>();
			list.Add(implementation);
		}

		public void RegisterInstance(Type service, object instance)
		{
			if (!service.IsInstanceOfType(instance))
				throw new ArgumentException(instance.GetType().FullName + " does not implement " + service.FullName);
			List<object> list;
			if (!_instances.TryGetValue(service, out list))
				_instances[service] = list = new List<object>();
			list.Add(instance);
		}

		public bool IsRegistered(Type service)
		{
			return _implementations.ContainsKey(service) || _instances.ContainsKey(service);
		}

		public object CreateInstance(Type service, bool bOptional)
		{
			List<Type> list;
			if (_implementations.TryGetValue(service, out list) && list.Count > 0)
				return Activator.CreateInstance(list[list.Count - 1], true);
			// A service registered only as a ready instance hands out that instance.
			List<object> instances;
			if (_instances.TryGetValue(service, out instances) && instances.Count > 0)
				return instances[instances.Count - 1];
			if (bOptional)
				return null;
			throw new InvalidOperationException("No implementation registered for " + service.FullName);
		}

		public object GetSharedInstance(Type service, bool bOptional)
		{
			List<object> instances;
			if (_instances.TryGetValue(service, out instances) && instances.Count > 0)
				return instances[instances.Count - 1];
			object obj;
			if (_sharedCreated.TryGetValue(service, out obj))
				return obj;
			obj = CreateInstance(service, bOptional);
			if (obj != null)
				_sharedCreated[service] = obj;
			return obj;
		}

		public List<object> GetAllInstances(Type service, bool bShared)
		{
			List<object> result = new List<object>();
			List<object> instances;
			if (_instances.TryGetValue(service, out instances))
				result.AddRange(instances);
			List<Type> types;
			if (_implementations.TryGetValue(service, out types))
			{
				foreach (Type t in types)
				{
					object obj;
					Type key = t;
					if (bShared && _sharedCreated.TryGetValue(key, out obj))
					{
						result.Add(obj);
						continue;
					}
					obj = Activator.CreateInstance(t, true);
					if (bShared)
						_sharedCreated[key] = obj;
					result.Add(obj);
				}
			}
			return result;
		}

		public void InjectDependencies(object target, Type type)
		{
			if (target == null)
				throw new ArgumentNullException("target");
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = null;
					InjectSingleInstanceAttribute single = (InjectSingleInstanceAttribute)Attribute.GetCustomAttribute(pi, typeof(InjectSingleInstanceAttribute));
					InjectMultipleInstancesAttribute multi = (InjectMultipleInstancesAttribute)Attribute.GetCustomAttribute(pi, typeof(InjectMultipleInstancesAttribute));
					if (single != null)
						value = CreateProvider(pi.PropertyType, single.Optional);
					else if (multi != null)
						value = CreateProvider(pi.PropertyType, multi.Optional);
					else if (Attribute.IsDefined(pi, typeof(InjectFrameFormAttribute)))
						value = new WinFormWrapperProxy(this);
					else
						continue;
					MethodInfo setter = pi.GetSetMethod(true);
					if (setter == null)
						throw new InvalidOperationException("Property " + pi.Name + " has no setter");
					setter.Invoke(target, new object[] { value });
				}
			}
			IDependencyInjectable injectable = target as IDependencyInjectable;
			if (injectable != null)
				injectable.InjectionComplete();
		}

		private object CreateProvider(Type providerType, bool bOptional)
		{
			if (!providerType.IsGenericType)
				throw new InvalidOperationException("Not a provider type: " + providerType.FullName);
			Type def = providerType.GetGenericTypeDefinition();
			Type arg = providerType.GetGenericArguments()[0];
			Type impl;
			if (def == typeof(ISingleInstanceProvider<>))
				impl = typeof(SingleInstanceProvider<>);
			else if (def == typeof(ISharedSingleInstanceProvider<>))
				impl = typeof(SharedSingleInstanceProvider<>);
			else if (def == typeof(ISharedMultipleInstancesProvider<>))
				impl = typeof(SharedMultipleInstancesProvider<>);
			else
				throw new InvalidOperationException("Not a provider type: " + providerType.FullName);
			// A missing non-optional service is reported when the provider is first used, so a
			// start that registers only part of the services can still build the bag.
			return Activator.CreateInstance(impl.MakeGenericType(arg), this, bOptional);
		}

		private class SingleInstanceProvider<T> : ISingleInstanceProvider<T>
		{
			private readonly ComponentModel _model;
			private readonly bool _bOptional;

			public SingleInstanceProvider(ComponentModel model, bool bOptional)
			{
				_model = model;
				_bOptional = bOptional;
			}

			public T Create()
			{
				return (T)_model.CreateInstance(typeof(T), _bOptional);
			}
		}

		private class SharedSingleInstanceProvider<T> : ISharedSingleInstanceProvider<T>
		{
			private readonly ComponentModel _model;
			private readonly bool _bOptional;

			public SharedSingleInstanceProvider(ComponentModel model, bool bOptional)
			{
				_model = model;
				_bOptional = bOptional;
			}

			public T Value
			{
				get { return (T)_model.GetSharedInstance(typeof(T), _bOptional); }
			}
		}

		private class SharedMultipleInstancesProvider<T> : ISharedMultipleInstancesProvider<T>
		{
			private readonly ComponentModel _model;
			private List<T> _values;

			public SharedMultipleInstancesProvider(ComponentModel model, bool bOptional)
			{
				_model = model;
			}

			public IEnumerable<T> Value
			{
				get
				{
					if (_values == null)
					{
						_values = new List<T>();
						foreach (object obj in _model.GetAllInstances(typeof(T), true))
							_values.Add((T)obj);
					}
					return _values;
				}
			}
		}

		private class WinFormWrapperProxy : IWinFormWrapperProxy
		{
			private readonly ComponentModel _model;

			public WinFormWrapperProxy(ComponentModel model)
			{
				_model = model;
			}

			public IWinFormWrapper FrameForm
			{
				get { return _model.FrameForm; }
			}
		}
	}
}
