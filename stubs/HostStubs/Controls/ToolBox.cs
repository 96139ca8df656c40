// Stand-in for the host's toolbox view (ToolBox): toolbox items and categories, views that offer them, and the toolbox view.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.ToolBox
{
	public interface IToolBoxCategory
	{
		string Text { get; }
		string Description { get; }
	}

	public interface IToolBoxItem
	{
		string Name { get; }
		string Description { get; }
		Icon SmallIcon { get; }
		Icon LargeIcon { get; }
		bool Enabled { get; }
		bool Draggable { get; }
	}

	/// <summary>
	/// A view that offers items to the toolbox.
	/// </summary>
	public interface IHasToolBoxItems
	{
		IToolBoxItem[] ToolBoxItems { get; }
	}

	public interface IHasToolBoxItems2 : IHasToolBoxItems
	{
		bool HasToolBoxItems { get; }
	}

	public interface IToolBoxView
	{
		/// <summary>
		/// Reads the items of the source again.
		/// </summary>
		void InvalidateItems(IHasToolBoxItems source);
	}

	/// <summary>
	/// The toolbox: lists the items of the view that offered them last.
	/// </summary>
	public class ToolBoxView : IToolBoxView
	{
		private readonly List<IToolBoxItem> _items = new List<IToolBoxItem>();

		public event EventHandler ItemsChanged;

		public IHasToolBoxItems Source { get; private set; }

		public IList<IToolBoxItem> Items
		{
			get { return _items.AsReadOnly(); }
		}

		public void InvalidateItems(IHasToolBoxItems source)
		{
			Source = source;
			_items.Clear();
			IHasToolBoxItems2 source2 = source as IHasToolBoxItems2;
			if (source != null && (source2 == null || source2.HasToolBoxItems))
			{
				IToolBoxItem[] items = source.ToolBoxItems;
				if (items != null)
				{
					_items.AddRange(items);
				}
			}
			if (ItemsChanged != null)
			{
				ItemsChanged(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// The pointer tool of a graphical editor.
	/// </summary>
	public class MouseTool
	{
	}
}
