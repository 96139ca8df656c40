// Stand-in for smaller host parts: library manager object and loader (LibManObject), project localization and
// project structure events (ProjectLocalization), the POU image property (POUImage) and update-pins refactoring (Refactoring).
namespace PELTELOR.ElreVia.LibManObject
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using PELTELOR.ElreVia.Core.ComponentModel;
	using PELTELOR.ElreVia.Core.Objects;

	public interface IFileReference
	{
		string RelativePath { get; }
	}

	public interface ILibManItem
	{
		IFileReference FileReference { get; }
	}

	public interface ILibraryLoader6
	{
		void LoadLibrary(string stLibrary, int nProjectHandle, Guid libManObjectGuid, bool bSystemLibrary);
		void LoadPlaceholderLibrary(string stPlaceholder, string stLibrary, int nProjectHandle, Guid libManObjectGuid, Guid libraryGuid, bool bSystemLibrary);
	}

	public class FileReference : IFileReference
	{
		public FileReference(string stRelativePath)
		{
			RelativePath = stRelativePath;
		}

		public string RelativePath { get; private set; }
	}

	public class LibManItem : ILibManItem
	{
		public LibManItem(string stName, string stPlaceholder, bool bSystemLibrary, string stRelativePath)
		{
			Name = stName;
			Placeholder = stPlaceholder;
			IsSystemLibrary = bSystemLibrary;
			FileReference = stRelativePath != null ? new FileReference(stRelativePath) : null;
		}

		public string Name { get; private set; }
		public string Placeholder { get; private set; }
		public bool IsSystemLibrary { get; private set; }
		public IFileReference FileReference { get; private set; }
	}

	/// <summary>The library manager of a project: the libraries it references (with their referenced libraries when recursive).</summary>
	public class LibManObject : ILibManObject, IObject
	{
		private readonly List<LibManItem> _items = new List<LibManItem>();

		public IMetaObject MetaObject { get; set; }
		public IUniqueIdGenerator UniqueIdGenerator { get; set; }

		/// <summary>Library managers of referenced libraries, for the recursive listing.</summary>
		public List<LibManObject> ReferencedLibraryManagers { get; private set; } = new List<LibManObject>();

		public IEmbeddedObject[] EmbeddedObjects
		{
			get { return new IEmbeddedObject[0]; }
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			return string.Empty;
		}

		public void Add(LibManItem item)
		{
			if (!_items.Exists(i => string.Equals(i.Name, item.Name, StringComparison.OrdinalIgnoreCase) && i.Placeholder == item.Placeholder))
			{
				_items.Add(item);
			}
		}

		public ILibManItem[] GetAllLibraries(bool bRecursive)
		{
			List<ILibManItem> result = new List<ILibManItem>(_items);
			if (bRecursive)
			{
				foreach (LibManObject referenced in ReferencedLibraryManagers)
				{
					result.AddRange(referenced.GetAllLibraries(true));
				}
			}
			return result.ToArray();
		}
	}

	/// <summary>Adds a library ("Name, Version (Vendor)" or a file path) to the library manager object given by its guid.</summary>
	public class LibraryLoader : ILibraryLoader6
	{
		public void LoadLibrary(string stLibrary, int nProjectHandle, Guid libManObjectGuid, bool bSystemLibrary)
		{
			Add(null, stLibrary, nProjectHandle, libManObjectGuid, bSystemLibrary);
		}

		public void LoadPlaceholderLibrary(string stPlaceholder, string stLibrary, int nProjectHandle, Guid libManObjectGuid, Guid libraryGuid, bool bSystemLibrary)
		{
			Add(stPlaceholder, stLibrary, nProjectHandle, libManObjectGuid, bSystemLibrary);
		}

		private static void Add(string stPlaceholder, string stLibrary, int nProjectHandle, Guid libManObjectGuid, bool bSystemLibrary)
		{
			IObjectManager8 objectManager = (IObjectManager8)ComponentModel.Singleton.GetSharedInstance(typeof(IObjectManager8), false);
			IMetaObject mo = objectManager.GetObjectToModify(nProjectHandle, libManObjectGuid);
			LibManObject libMan = mo != null ? mo.Object as LibManObject : null;
			if (libMan == null)
			{
				throw new InvalidOperationException("No library manager " + libManObjectGuid + " in project " + nProjectHandle);
			}
			string stName = stLibrary.Split(',')[0].Trim();
			bool bPath = stLibrary.IndexOfAny(new[] { '/', '\\' }) >= 0;
			libMan.Add(new LibManItem(bPath ? Path.GetFileNameWithoutExtension(stLibrary) : stName, stPlaceholder, bSystemLibrary, bPath ? stLibrary : null));
			objectManager.SetObject(mo, true, null);
		}
	}
}

namespace PELTELOR.ElreVia.ProjectLocalization
{
	using System;
	using System.Collections.Generic;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;

	public static class ProjectAttributes
	{
		/// <summary>Attribute of a project that is a compiled library (its objects cannot be opened).</summary>
		public const string CompiledLibrary = "compiled-library";
	}

	public interface ILocalizableEditor
	{
		void SetLocalizedObject(IMetaObject obj, bool bLocalizationActive);
	}

	public interface ILocalizationManager
	{
		bool IsLocalizationActive { get; }
		string GetLocalizedExpression(string stExpression);
	}

	/// <summary>Translations of texts (by exact text); active only when switched on and a translation exists.</summary>
	public class LocalizationManager : ILocalizationManager
	{
		public Dictionary<string, string> Translations { get; private set; } = new Dictionary<string, string>();
		public bool Active { get; set; }

		public bool IsLocalizationActive
		{
			get { return Active; }
		}

		public string GetLocalizedExpression(string stExpression)
		{
			string stLocalized;
			if (Active && stExpression != null && Translations.TryGetValue(stExpression, out stLocalized))
			{
				return stLocalized;
			}
			return stExpression;
		}
	}

	public interface IProjectStructure2
	{
		event EventHandler<PSChangedEventArgs> TransactionCompleted;
	}

	/// <summary>The project structure of a project: reports completed changes (adds, removes, reorders) to listeners.</summary>
	public class ProjectStructure : IProjectStructure2
	{
		public event EventHandler<PSChangedEventArgs> TransactionCompleted;

		public void CompleteTransaction(IPSChange[] changes)
		{
			if (TransactionCompleted != null)
			{
				TransactionCompleted(this, new PSChangedEventArgs(changes));
			}
		}
	}
}

namespace PELTELOR.ElreVia.POUImage
{
	using System.Drawing;
	using System.Drawing.Imaging;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;

	public interface IPOUImageProperty : IObjectProperty
	{
		Image RenderedImage { get; }
	}

	public interface IPOUImageProperty2 : IPOUImageProperty
	{
		Image FadedImage { get; }
	}

	/// <summary>An image shown in the box of a POU; the faded image is the same at a third of its opacity.</summary>
	[TypeGuid("{BB741845-1EC5-4be9-BB0D-2CF7058AF574}")]
	public class POUImageProperty : IPOUImageProperty2
	{
		private Image _faded;

		public POUImageProperty(Image image)
		{
			RenderedImage = image;
		}

		public Image RenderedImage { get; private set; }

		public Image FadedImage
		{
			get
			{
				if (_faded == null && RenderedImage != null)
				{
					Bitmap faded = new Bitmap(RenderedImage.Width, RenderedImage.Height);
					using (Graphics g = Graphics.FromImage(faded))
					using (ImageAttributes attributes = new ImageAttributes())
					{
						attributes.SetColorMatrix(new ColorMatrix { Matrix33 = 1f / 3f });
						g.DrawImage(RenderedImage, new Rectangle(0, 0, faded.Width, faded.Height), 0, 0, RenderedImage.Width, RenderedImage.Height, GraphicsUnit.Pixel, attributes);
					}
					_faded = faded;
				}
				return _faded;
			}
		}
	}
}

namespace PELTELOR.ElreVia.Refactoring
{
	using PELTELOR.ElreVia.Core.LanguageModel;

	public interface IRefactoringUpdatePinsContext
	{
		ISignature2 OldSignature { get; }
	}

	public interface ISupportsUpdatePins
	{
		void PrepareOperation(IRefactoringUpdatePinsContext context);
		void Perform(IRefactoringUpdatePinsContext context);
	}

	/// <summary>An update of the pins of calls after a signature changed; holds the signature as it was before.</summary>
	public class RefactoringUpdatePinsContext : IRefactoringUpdatePinsContext
	{
		public RefactoringUpdatePinsContext(ISignature2 oldSignature)
		{
			OldSignature = oldSignature;
		}

		public ISignature2 OldSignature { get; private set; }
	}
}
