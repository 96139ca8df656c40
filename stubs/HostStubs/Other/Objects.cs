// Stand-in for the host's POU-like objects (POUObject, ActionObject, MethodObject, PropertyObject, TransitionObject,
// VarDeclObject, ApplicationObject): objects holding a declaration (plain text) and an implementation object.
namespace PELTELOR.ElreVia.VarDeclObject
{
	using System;
	using PELTELOR.ElreVia.Core.Objects;

	/// <summary>The declaration part of a POU: its declaration text (header and VAR sections).</summary>
	public interface IVarDeclObject
	{
		string Text { get; set; }
	}

	public class VarDeclObject : IVarDeclObject, IEmbeddedObject
	{
		public VarDeclObject(string stText)
		{
			Text = stText ?? string.Empty;
		}

		public string Text { get; set; }
		public IObject OwnerObject { get; set; }

		public IMetaObject MetaObject
		{
			get { return OwnerObject != null ? OwnerObject.MetaObject : null; }
		}

		public IEmbeddedObject[] EmbeddedObjects
		{
			get { return new IEmbeddedObject[0]; }
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return OwnerObject != null ? OwnerObject.UniqueIdGenerator : null; }
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			int nStart = (int)Math.Max(0, Math.Min(nPosition, Text.Length));
			int nLen = Math.Max(0, Math.Min(nLength, Text.Length - nStart));
			return Text.Substring(nStart, nLen);
		}
	}
}

namespace PELTELOR.ElreVia.POUObject
{
	using System.Collections.Generic;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.VarDeclObject;

	public interface IPOUObject
	{
		object Implementation { get; }
		POULevel Level { get; }
	}

	/// <summary>
	/// Common part of the stand-in objects: an optional declaration and an implementation, both
	/// embedded objects of this object (declaration first).
	/// </summary>
	public abstract class DeclaredObject : IObject
	{
		protected DeclaredObject(IVarDeclObject declaration, object implementation)
		{
			Declaration = declaration;
			SetImplementation(implementation);
			IEmbeddedObject embeddedDecl = declaration as IEmbeddedObject;
			if (embeddedDecl != null)
			{
				embeddedDecl.OwnerObject = this;
			}
		}

		public IVarDeclObject Declaration { get; private set; }
		public object Implementation { get; private set; }
		public IMetaObject MetaObject { get; set; }
		public IUniqueIdGenerator UniqueIdGenerator { get; set; }

		public void SetImplementation(object implementation)
		{
			Implementation = implementation;
			IEmbeddedObject embedded = implementation as IEmbeddedObject;
			if (embedded != null)
			{
				embedded.OwnerObject = this;
			}
		}

		public IEmbeddedObject[] EmbeddedObjects
		{
			get
			{
				List<IEmbeddedObject> list = new List<IEmbeddedObject>();
				if (Declaration is IEmbeddedObject)
				{
					list.Add((IEmbeddedObject)Declaration);
				}
				if (Implementation is IEmbeddedObject)
				{
					list.Add((IEmbeddedObject)Implementation);
				}
				return list.ToArray();
			}
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			IObject impl = Implementation as IObject;
			return impl != null ? impl.GetContentString(ref nPosition, ref nLength, bWord) : string.Empty;
		}
	}

	public class POUObject : DeclaredObject, IPOUObject
	{
		public POUObject(IVarDeclObject declaration, object implementation, POULevel level) : base(declaration, implementation)
		{
			Level = level;
		}

		public POULevel Level { get; private set; }
	}
}

namespace PELTELOR.ElreVia.ActionObject
{
	using PELTELOR.ElreVia.POUObject;

	public enum PSChangeAction
	{
		Add,
		Remove,
		Reorder
	}

	public interface IActionObject
	{
		object Implementation { get; }
	}

	public interface IActionObject2 : IActionObject, PELTELOR.ElreVia.Core.Objects.IObject
	{
		void SetImplementation(object implementation);
	}

	/// <summary>An action: an implementation only (its variables are those of the owning POU).</summary>
	public class ActionObject : DeclaredObject, IActionObject2
	{
		public ActionObject() : base(null, null)
		{
		}

		public ActionObject(object implementation) : base(null, implementation)
		{
		}
	}
}

namespace PELTELOR.ElreVia.MethodObject
{
	using PELTELOR.ElreVia.POUObject;
	using PELTELOR.ElreVia.VarDeclObject;

	public interface IPOUMethodObject
	{
		object Implementation { get; }
	}

	public class MethodObject : DeclaredObject, IPOUMethodObject
	{
		public MethodObject(IVarDeclObject declaration, object implementation) : base(declaration, implementation)
		{
		}
	}
}

namespace PELTELOR.ElreVia.PropertyObject
{
	using PELTELOR.ElreVia.POUObject;
	using PELTELOR.ElreVia.VarDeclObject;

	public interface IPropertyAccessorObject
	{
		object Implementation { get; }
	}

	public class PropertyAccessorObject : DeclaredObject, IPropertyAccessorObject
	{
		public PropertyAccessorObject(IVarDeclObject declaration, object implementation) : base(declaration, implementation)
		{
		}
	}
}

namespace PELTELOR.ElreVia.TransitionObject
{
	using PELTELOR.ElreVia.POUObject;

	public interface ITransitionObject
	{
		object Implementation { get; }
	}

	public class TransitionObject : DeclaredObject, ITransitionObject
	{
		public TransitionObject(object implementation) : base(null, implementation)
		{
		}
	}
}

namespace PELTELOR.ElreVia.ApplicationObject
{
	using System;
	using PELTELOR.ElreVia.Core.Objects;

	public interface IApplicationObject
	{
	}

	/// <summary>An application: a container object without content of its own.</summary>
	public class ApplicationObject : IApplicationObject, IObject
	{
		public IMetaObject MetaObject { get; set; }
		public IUniqueIdGenerator UniqueIdGenerator { get; set; }

		public IEmbeddedObject[] EmbeddedObjects
		{
			get { return new IEmbeddedObject[0]; }
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			return string.Empty;
		}
	}
}
