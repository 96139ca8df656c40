// Stand-in for the host's project compare (ProjectCompare and the per-kind embedded diff viewers of POUEditor,
// ActionEditor, MethodEditor, PropertyEditor, TransitionEditor): a plain diff engine over two item lists compared by
// the comparer the caller gives, and viewers that show the declaration texts above the implementation diff viewer.
namespace PELTELOR.ElreVia.ProjectCompare
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.Core.Objects;

	public enum DiffState
	{
		Equal = 0,
		Equals = Equal,
		Insert = 1,
		Added = Insert,
		Delete = 2,
		Deleted = Delete,
		Change = 3,
		Changed = Change,
		Conflict = 4
	}

	[Flags]
	public enum DiffDisplayMode
	{
		LeftRight = 1,
		RightFull = 2
	}

	/// <summary>How an item comparer compares: CompareItemWithParameters also compares an item's parameters.</summary>
	public enum DiffComparerParams
	{
		CompareItem = 0,
		CompareItemWithParameters = 1
	}

	public interface IDiffComparer
	{
		bool Equals(object leftItem, object rightItem, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
		int GetHashCode(object item, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
	}

	public interface IDiffItem
	{
		DiffState DiffState { get; }
		object LeftItem { get; }
		object RightItem { get; }
	}

	public interface IDiffEngine
	{
		IDiffItem[] Compare(IList leftItems, IList rightItems, IDiffComparer comparer, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges);
	}

	public class DiffItem : IDiffItem
	{
		public DiffItem(DiffState state, object leftItem, object rightItem)
		{
			DiffState = state;
			LeftItem = leftItem;
			RightItem = rightItem;
		}

		public DiffState DiffState { get; private set; }
		public object LeftItem { get; private set; }
		public object RightItem { get; private set; }
	}

	/// <summary>
	/// Longest common subsequence of the two lists under the comparer's Equals; between two matched
	/// items the unmatched ones are paired in order as changes when they are of the same type, the
	/// rest are insertions (left only: the left side added them) and deletions (right only).
	/// </summary>
	public class DiffEngine : IDiffEngine
	{
		public IDiffItem[] Compare(IList leftItems, IList rightItems, IDiffComparer comparer, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges)
		{
			int n = leftItems.Count;
			int m = rightItems.Count;
			bool[,] equal = new bool[n, m];
			for (int i = 0; i < n; i++)
			{
				for (int j = 0; j < m; j++)
				{
					equal[i, j] = comparer.Equals(leftItems[i], rightItems[j], bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
				}
			}
			int[,] lcs = new int[n + 1, m + 1];
			for (int i = n - 1; i >= 0; i--)
			{
				for (int j = m - 1; j >= 0; j--)
				{
					lcs[i, j] = equal[i, j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
				}
			}
			List<IDiffItem> result = new List<IDiffItem>();
			List<object> gapLeft = new List<object>();
			List<object> gapRight = new List<object>();
			int a = 0;
			int b = 0;
			while (a < n || b < m)
			{
				if (a < n && b < m && equal[a, b] && lcs[a, b] == lcs[a + 1, b + 1] + 1)
				{
					FlushGap(result, gapLeft, gapRight);
					result.Add(new DiffItem(DiffState.Equal, leftItems[a], rightItems[b]));
					a++;
					b++;
				}
				else if (b < m && (a == n || lcs[a, b + 1] >= lcs[a + 1, b]))
				{
					gapRight.Add(rightItems[b]);
					b++;
				}
				else
				{
					gapLeft.Add(leftItems[a]);
					a++;
				}
			}
			FlushGap(result, gapLeft, gapRight);
			return result.ToArray();
		}

		private static void FlushGap(List<IDiffItem> result, List<object> gapLeft, List<object> gapRight)
		{
			int nMax = Math.Max(gapLeft.Count, gapRight.Count);
			for (int k = 0; k < nMax; k++)
			{
				object left = k < gapLeft.Count ? gapLeft[k] : null;
				object right = k < gapRight.Count ? gapRight[k] : null;
				if (left != null && right != null && left.GetType() == right.GetType())
				{
					result.Add(new DiffItem(DiffState.Change, left, right));
					continue;
				}
				if (left != null)
				{
					result.Add(new DiffItem(DiffState.Insert, left, null));
				}
				if (right != null)
				{
					result.Add(new DiffItem(DiffState.Delete, null, right));
				}
			}
			gapLeft.Clear();
			gapRight.Clear();
		}
	}

	public interface IEmbeddedDiffViewer
	{
		Control EmbeddedControl { get; }
		Control[] Panes { get; }
		string LeftLabel { get; }
		string RightLabel { get; }
		bool CanNextDiff { get; }
		bool CanPreviousDiff { get; }
		bool CanAcceptBlock { get; }
		bool CanAcceptSingle { get; }
		bool CanAcceptProperties { get; }
		bool CanHandleIgnoreWhitespace { get; }
		bool CanHandleIgnoreComments { get; }
		bool CanHandleIgnoreProperties { get; }
		int AdditionsCount { get; }
		int DeletionsCount { get; }
		int ChangesCount { get; }
		void NextDiff();
		void PreviousDiff();
		void AcceptBlock();
		void AcceptSingle();
		void AcceptProperties();
		bool IsDirty();
		void Finish(bool bCommit);
	}

	public interface IEmbeddedDiffViewer2 : IEmbeddedDiffViewer
	{
		bool CanOpposeChanges { get; }
		AcceptState? CurrentAcceptState { get; set; }
		DiffState? CurrentDiffState { get; }
		DiffDisplayMode CurrentDisplayMode { get; }
		DiffDisplayMode SupportedDisplayModes { get; }
		void UpdateContents(bool bOpposeChanges);
		void SetAllAcceptStates(AcceptState acceptState);
		bool IsEverythingAccepted();
		void SetBlockAcceptState(AcceptState state);
		void SetSingleAcceptState(AcceptState state);
		void SetDisplayMode(DiffDisplayMode mode);
		int? GetAcceptionCount(DiffState state);
	}

	public interface IEmbeddedDiffViewerFactory
	{
		bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes);
		IEmbeddedDiffViewer Create(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel);
	}
}

namespace PELTELOR.ElreVia.POUEditor
{
	using System;
	using PELTELOR.ElreVia.ProjectCompare;

	public interface IPOUEmbeddedDiffViewer : IEmbeddedDiffViewer
	{
		void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, IEmbeddedDiffViewer implementationDiffViewer);
	}
}

namespace PELTELOR.ElreVia.ActionEditor
{
	using System;
	using PELTELOR.ElreVia.ProjectCompare;

	public interface IActionEmbeddedDiffViewer : IEmbeddedDiffViewer
	{
		void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, IEmbeddedDiffViewer implementationDiffViewer);
	}
}

namespace PELTELOR.ElreVia.MethodEditor
{
	using System;
	using PELTELOR.ElreVia.ProjectCompare;

	public interface IMethodEmbeddedDiffViewer : IEmbeddedDiffViewer
	{
		void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, IEmbeddedDiffViewer implementationDiffViewer);
	}
}

namespace PELTELOR.ElreVia.PropertyEditor
{
	using System;
	using PELTELOR.ElreVia.ProjectCompare;

	public interface IPropertyAccessorEmbeddedDiffViewer : IEmbeddedDiffViewer
	{
		void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, IEmbeddedDiffViewer implementationDiffViewer);
	}
}

namespace PELTELOR.ElreVia.TransitionEditor
{
	using System;
	using PELTELOR.ElreVia.ProjectCompare;

	public interface ITransitionEmbeddedDiffViewer : IEmbeddedDiffViewer
	{
		void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, IEmbeddedDiffViewer implementationDiffViewer);
	}
}

namespace PELTELOR.ElreVia.ProjectCompare
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.ActionEditor;
	using PELTELOR.ElreVia.MethodEditor;
	using PELTELOR.ElreVia.POUEditor;
	using PELTELOR.ElreVia.PropertyEditor;
	using PELTELOR.ElreVia.TransitionEditor;
	using PELTELOR.ElreVia.VarDeclObject;

	/// <summary>
	/// The per-kind diff viewer: both declaration texts side by side (read only) above the
	/// implementation diff viewer, to which every diff operation is passed.
	/// </summary>
	public class ObjectEmbeddedDiffViewer : IPOUEmbeddedDiffViewer, IActionEmbeddedDiffViewer, IMethodEmbeddedDiffViewer, IPropertyAccessorEmbeddedDiffViewer, ITransitionEmbeddedDiffViewer
	{
		private readonly SplitContainer _split = new SplitContainer();
		private IEmbeddedDiffViewer _inner;

		public ObjectEmbeddedDiffViewer()
		{
			_split.Orientation = Orientation.Horizontal;
			_split.Dock = DockStyle.Fill;
		}

		public void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, IEmbeddedDiffViewer implementationDiffViewer)
		{
			_inner = implementationDiffViewer;
			string stLeft = DeclarationAccess.Read(nLeftProjectHandle, leftObjectGuid);
			string stRight = DeclarationAccess.Read(nRightProjectHandle, rightObjectGuid);
			if (stLeft == null && stRight == null)
			{
				_split.Panel1Collapsed = true;
			}
			else
			{
				SplitContainer declarations = new SplitContainer { Dock = DockStyle.Fill };
				declarations.Panel1.Controls.Add(DeclarationBox(stLeft));
				declarations.Panel2.Controls.Add(DeclarationBox(stRight));
				_split.Panel1.Controls.Add(declarations);
			}
			Control inner = _inner.EmbeddedControl;
			inner.Dock = DockStyle.Fill;
			_split.Panel2.Controls.Add(inner);
			// The compare is worked out once the viewer is set up, with the changes inside changed
			// items shown.
			IEmbeddedDiffViewer2 inner2 = _inner as IEmbeddedDiffViewer2;
			if (inner2 != null)
			{
				inner2.UpdateContents(true);
			}
		}

		private static TextBox DeclarationBox(string stText)
		{
			return new TextBox
			{
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Both,
				WordWrap = false,
				Dock = DockStyle.Fill,
				Font = new Font(FontFamily.GenericMonospace, 9f),
				Text = (stText ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n")
			};
		}

		public Control EmbeddedControl
		{
			get { return _split; }
		}

		public Control[] Panes
		{
			get { return _inner.Panes; }
		}

		public string LeftLabel
		{
			get { return _inner.LeftLabel; }
		}

		public string RightLabel
		{
			get { return _inner.RightLabel; }
		}

		public bool CanNextDiff
		{
			get { return _inner.CanNextDiff; }
		}

		public bool CanPreviousDiff
		{
			get { return _inner.CanPreviousDiff; }
		}

		public bool CanAcceptBlock
		{
			get { return _inner.CanAcceptBlock; }
		}

		public bool CanAcceptSingle
		{
			get { return _inner.CanAcceptSingle; }
		}

		public bool CanAcceptProperties
		{
			get { return _inner.CanAcceptProperties; }
		}

		public bool CanHandleIgnoreWhitespace
		{
			get { return _inner.CanHandleIgnoreWhitespace; }
		}

		public bool CanHandleIgnoreComments
		{
			get { return _inner.CanHandleIgnoreComments; }
		}

		public bool CanHandleIgnoreProperties
		{
			get { return _inner.CanHandleIgnoreProperties; }
		}

		public int AdditionsCount
		{
			get { return _inner.AdditionsCount; }
		}

		public int DeletionsCount
		{
			get { return _inner.DeletionsCount; }
		}

		public int ChangesCount
		{
			get { return _inner.ChangesCount; }
		}

		public void NextDiff()
		{
			_inner.NextDiff();
		}

		public void PreviousDiff()
		{
			_inner.PreviousDiff();
		}

		public void AcceptBlock()
		{
			_inner.AcceptBlock();
		}

		public void AcceptSingle()
		{
			_inner.AcceptSingle();
		}

		public void AcceptProperties()
		{
			_inner.AcceptProperties();
		}

		public bool IsDirty()
		{
			return _inner.IsDirty();
		}

		public void Finish(bool bCommit)
		{
			_inner.Finish(bCommit);
		}
	}
}
