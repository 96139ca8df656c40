// Stand-in for the host's breakpoint and bookmark managers (Breakpoints, Bookmarks): lists of breakpoints and
// bookmarks at positions of an object, set, toggled and removed on request, with the events editors subscribe to.
namespace PELTELOR.ElreVia.Breakpoints
{
	using System;
	using System.Collections.Generic;

	public interface IBP
	{
		Guid ObjectGuid { get; }
		long Position { get; }
		bool IsEnabled { get; }
	}

	public class BPEventArgs : EventArgs
	{
		public BPEventArgs(IBP breakpoint)
		{
			Breakpoint = breakpoint;
		}

		public IBP Breakpoint { get; private set; }
	}

	/// <summary>An editor whose breakpoint positions may be moved to the nearest valid position.</summary>
	public interface IHasModifiableBreakpoints
	{
		long ModifyPositionForBreakpoint(long nPosition);
		void SelectPositionForBreakpoint(long nPosition, int nLength);
	}

	public interface IBPManager
	{
		event EventHandler<BPEventArgs> BreakpointSet;
		event EventHandler<BPEventArgs> BreakpointCleared;
		event EventHandler<BPEventArgs> BreakpointChanged;
		event EventHandler CurrentStatementChanged;
		IBP[] GetBreakpoints(Guid applicationGuid, int nProjectHandle, Guid objectGuid, string stInstancePath);
		bool GetCurrentStatement(Guid applicationGuid, out int nProjectHandle, out Guid objectGuid, out long nPosition, out int nLength, out string stInstancePath, out string stInstancePathLocal, out int nTopLevelSrcFileNode);
		void GetImplicitReturnPosition(int nProjectHandle, Guid objectGuid, out long nPosition, out int nLength);
	}

	public class Breakpoint : IBP
	{
		public Guid ApplicationGuid { get; internal set; }
		public int ProjectHandle { get; internal set; }
		public Guid ObjectGuid { get; internal set; }
		public long Position { get; internal set; }
		public string InstancePath { get; internal set; }
		public bool IsEnabled { get; internal set; }
	}

	/// <summary>Breakpoints by application; the current statement is set by whoever halts (the start).</summary>
	public class BPManager : IBPManager
	{
		/// <summary>
		/// The position of the implicit return (the end of a POU): item id 0x7FFFFFFF, offset 0, as
		/// combined by PositionHelper (item id in the upper bits, offset in the lower 16 bits).
		/// </summary>
		public const long IMPLICIT_RETURN_POSITION = 0x7FFFFFFFL << 16;

		private readonly List<Breakpoint> _breakpoints = new List<Breakpoint>();
		private bool _bHalted;
		private Guid _currentApplication;
		private int _nCurrentProject;
		private Guid _currentObject;
		private long _nCurrentPosition;
		private int _nCurrentLength;
		private string _stCurrentInstancePath;

		public event EventHandler<BPEventArgs> BreakpointSet;
		public event EventHandler<BPEventArgs> BreakpointCleared;
		public event EventHandler<BPEventArgs> BreakpointChanged;
		public event EventHandler CurrentStatementChanged;

		public IBP[] GetBreakpoints(Guid applicationGuid, int nProjectHandle, Guid objectGuid, string stInstancePath)
		{
			return _breakpoints.FindAll(bp => bp.ApplicationGuid == applicationGuid && bp.ProjectHandle == nProjectHandle
				&& bp.ObjectGuid == objectGuid && (stInstancePath == null || bp.InstancePath == stInstancePath)).ToArray();
		}

		public IBP GetBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath)
		{
			return _breakpoints.Find(bp => bp.ApplicationGuid == applicationGuid && bp.ProjectHandle == nProjectHandle
				&& bp.ObjectGuid == objectGuid && bp.Position == nPosition && bp.InstancePath == stInstancePath);
		}

		public IBP SetBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath)
		{
			IBP existing = GetBreakpoint(applicationGuid, nProjectHandle, objectGuid, nPosition, stInstancePath);
			if (existing != null)
			{
				return existing;
			}
			Breakpoint bp = new Breakpoint { ApplicationGuid = applicationGuid, ProjectHandle = nProjectHandle, ObjectGuid = objectGuid, Position = nPosition, InstancePath = stInstancePath, IsEnabled = true };
			_breakpoints.Add(bp);
			if (BreakpointSet != null)
			{
				BreakpointSet(this, new BPEventArgs(bp));
			}
			return bp;
		}

		public void ClearBreakpoint(IBP breakpoint)
		{
			Breakpoint bp = breakpoint as Breakpoint;
			if (bp != null && _breakpoints.Remove(bp) && BreakpointCleared != null)
			{
				BreakpointCleared(this, new BPEventArgs(bp));
			}
		}

		/// <summary>Sets a breakpoint at the position, or removes the one that is there.</summary>
		public void ToggleBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath)
		{
			IBP existing = GetBreakpoint(applicationGuid, nProjectHandle, objectGuid, nPosition, stInstancePath);
			if (existing != null)
			{
				ClearBreakpoint(existing);
			}
			else
			{
				SetBreakpoint(applicationGuid, nProjectHandle, objectGuid, nPosition, stInstancePath);
			}
		}

		public void EnableBreakpoint(IBP breakpoint, bool bEnable)
		{
			Breakpoint bp = breakpoint as Breakpoint;
			if (bp != null && bp.IsEnabled != bEnable)
			{
				bp.IsEnabled = bEnable;
				if (BreakpointChanged != null)
				{
					BreakpointChanged(this, new BPEventArgs(bp));
				}
			}
		}

		/// <summary>Marks where the application halts; null instance path or Guid.Empty application clears it.</summary>
		public void SetCurrentStatement(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, int nLength, string stInstancePath)
		{
			_bHalted = applicationGuid != Guid.Empty && stInstancePath != null;
			_currentApplication = applicationGuid;
			_nCurrentProject = nProjectHandle;
			_currentObject = objectGuid;
			_nCurrentPosition = nPosition;
			_nCurrentLength = nLength;
			_stCurrentInstancePath = stInstancePath;
			if (CurrentStatementChanged != null)
			{
				CurrentStatementChanged(this, EventArgs.Empty);
			}
		}

		public bool GetCurrentStatement(Guid applicationGuid, out int nProjectHandle, out Guid objectGuid, out long nPosition, out int nLength, out string stInstancePath, out string stInstancePathLocal, out int nTopLevelSrcFileNode)
		{
			bool bHere = _bHalted && applicationGuid == _currentApplication;
			nProjectHandle = bHere ? _nCurrentProject : -1;
			objectGuid = bHere ? _currentObject : Guid.Empty;
			nPosition = bHere ? _nCurrentPosition : -1;
			nLength = bHere ? _nCurrentLength : 0;
			stInstancePath = bHere ? _stCurrentInstancePath : null;
			stInstancePathLocal = stInstancePath;
			nTopLevelSrcFileNode = -1;
			return bHere;
		}

		public void GetImplicitReturnPosition(int nProjectHandle, Guid objectGuid, out long nPosition, out int nLength)
		{
			nPosition = IMPLICIT_RETURN_POSITION;
			nLength = 0;
		}
	}
}

namespace PELTELOR.ElreVia.Bookmarks
{
	using System;
	using System.Collections.Generic;

	public interface IBookmark
	{
		Guid ObjectGuid { get; }
		long Position { get; }
	}

	public class Bookmark : IBookmark
	{
		public Bookmark(int nProjectHandle, Guid objectGuid, long nPosition)
		{
			ProjectHandle = nProjectHandle;
			ObjectGuid = objectGuid;
			Position = nPosition;
		}

		public int ProjectHandle { get; private set; }
		public Guid ObjectGuid { get; private set; }
		public long Position { get; private set; }
	}

	public class BookmarkEventArgs : EventArgs
	{
		public BookmarkEventArgs(IBookmark bookmark)
		{
			Bookmark = bookmark;
		}

		public IBookmark Bookmark { get; private set; }
	}

	public delegate void BookmarkEventHandler(object sender, BookmarkEventArgs e);

	/// <summary>An editor whose bookmark positions may be moved to the nearest valid position.</summary>
	public interface IHasBookmarks
	{
		long ModifyPositionForBookmark(long nPosition);
	}

	public interface IBookmarkManager
	{
		IBookmark GetBookmark(int nProjectHandle, Guid objectGuid, long nPosition);
	}

	public interface IBookmarkManager3 : IBookmarkManager
	{
		event BookmarkEventHandler BookmarkSet;
		event BookmarkEventHandler BookmarkCleared;
	}

	public class BookmarkManager : IBookmarkManager3
	{
		private readonly List<Bookmark> _bookmarks = new List<Bookmark>();

		public event BookmarkEventHandler BookmarkSet;
		public event BookmarkEventHandler BookmarkCleared;

		public IBookmark GetBookmark(int nProjectHandle, Guid objectGuid, long nPosition)
		{
			return _bookmarks.Find(b => b.ProjectHandle == nProjectHandle && b.ObjectGuid == objectGuid && b.Position == nPosition);
		}

		public IBookmark[] GetBookmarks(int nProjectHandle, Guid objectGuid)
		{
			return _bookmarks.FindAll(b => b.ProjectHandle == nProjectHandle && b.ObjectGuid == objectGuid).ToArray();
		}

		public IBookmark SetBookmark(int nProjectHandle, Guid objectGuid, long nPosition)
		{
			IBookmark existing = GetBookmark(nProjectHandle, objectGuid, nPosition);
			if (existing != null)
			{
				return existing;
			}
			Bookmark bookmark = new Bookmark(nProjectHandle, objectGuid, nPosition);
			_bookmarks.Add(bookmark);
			if (BookmarkSet != null)
			{
				BookmarkSet(this, new BookmarkEventArgs(bookmark));
			}
			return bookmark;
		}

		public void ClearBookmark(IBookmark bookmark)
		{
			Bookmark b = bookmark as Bookmark;
			if (b != null && _bookmarks.Remove(b) && BookmarkCleared != null)
			{
				BookmarkCleared(this, new BookmarkEventArgs(b));
			}
		}

		/// <summary>Sets a bookmark at the position (the editor's ModifyPositionForBookmark gives it), or removes it.</summary>
		public void ToggleBookmark(int nProjectHandle, Guid objectGuid, long nPosition)
		{
			IBookmark existing = GetBookmark(nProjectHandle, objectGuid, nPosition);
			if (existing != null)
			{
				ClearBookmark(existing);
			}
			else
			{
				SetBookmark(nProjectHandle, objectGuid, nPosition);
			}
		}
	}
}
