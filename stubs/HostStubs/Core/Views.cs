// Stand-in for the host's view framework (views, editor views, view events) and online help markers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Views
{
	public interface IView
	{
		Control Control { get; }

		Icon SmallIcon { get; }

		Icon LargeIcon { get; }

		string Caption { get; }

		string Description { get; }

		DockingPosition DefaultDockingPosition { get; }

		DockingPosition PossibleDockingPositions { get; }
	}

	public interface IEditorView : IView
	{
		IEditor Editor { get; }

		Control[] Panes { get; }

		void GetSelection(out long nPosition, out int nLength);

		void Select(long nPosition, int nLength);
	}

	public interface INotifyOnVisibilityChanged
	{
		void OnVisibilityChanged(bool bVisible);
	}

	public interface ISupportsMultiSelection
	{
		IEnumerable<SourceRange> GetSelection();

		void Select(IEnumerable<SourceRange> selection);
	}

	public interface IModelessEditorViewFactory
	{
		string Name { get; }

		string Description { get; }

		Icon SmallIcon { get; }

		Icon LargeIcon { get; }

		bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes);

		IEditorView Create();
	}

	public class ViewEventArgs : EventArgs
	{
		public ViewEventArgs(IView view)
		{
			View = view;
		}

		public IView View { get; private set; }
	}

	public delegate void ViewEventHandler(object sender, ViewEventArgs e);

	public class ViewCancelEventArgs : System.ComponentModel.CancelEventArgs
	{
		public ViewCancelEventArgs(IView view)
		{
			View = view;
		}

		public IView View { get; private set; }
	}

	public delegate void ViewCancelEventHandler(object sender, ViewCancelEventArgs e);
}

namespace PELTELOR.ElreVia.Core.OnlineHelp
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class AssociatedOnlineHelpTopicAttribute : Attribute
	{
		public AssociatedOnlineHelpTopicAttribute(string stTopic)
		{
			Topic = stTopic;
		}

		public string Topic { get; private set; }
	}

	public interface IHasAssociatedOnlineHelpTopic
	{
		string GetOnlineHelpKeyword();

		string GetOnlineHelpUrl();
	}
}
