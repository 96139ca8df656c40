// Stand-in host program: the main window with the project tree, the toolbox, the editor area and the
// menus built from the plug-in's commands.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.HostStart
{
	public class MainForm : Form
	{
		// The standard edit commands (the plug-in's Common GUIDs).
		private static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
		private static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
		private static readonly Guid GUID_EDITCUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
		private static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		private static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
		private static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
		private static readonly Guid GUID_EDITSELECTALL = new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}");

		private readonly HostSetup _host;
		private readonly MenuStrip _menu = new MenuStrip();
		private readonly TreeView _tree = new TreeView();
		private readonly System.Windows.Forms.ImageList _treeIcons = new System.Windows.Forms.ImageList();
		private readonly Dictionary<Icon, int> _treeIconIndexes = new Dictionary<Icon, int>();
		private readonly ToolBoxPane _toolBox = new ToolBoxPane();
		private readonly TabControl _editors = new TabControl();
		private readonly StatusStrip _status = new StatusStrip();
		private readonly ToolStripStatusLabel _statusText = new ToolStripStatusLabel();
		private readonly Dictionary<TabPage, IEditorView> _pageViews = new Dictionary<TabPage, IEditorView>();
		private Action _updateOnlineMenu;

		public MainForm(HostSetup host)
		{
			_host = host;
			Text = "NWL editor - stand-in host";
			ClientSize = new Size(1240, 860);
			StartPosition = FormStartPosition.Manual;
			Location = new Point(0, 0);

			SplitContainer left = new SplitContainer();
			left.Dock = DockStyle.Fill;
			left.Orientation = Orientation.Horizontal;
			_tree.Dock = DockStyle.Fill;
			_tree.HideSelection = false;
			_tree.ImageList = _treeIcons;
			_tree.NodeMouseDoubleClick += (s, e) => OpenNode(e.Node);
			_tree.KeyDown += (s, e) =>
			{
				if (e.KeyCode == Keys.Enter && _tree.SelectedNode != null)
				{
					OpenNode(_tree.SelectedNode);
				}
			};
			left.Panel1.Controls.Add(_tree);
			left.Panel2.Controls.Add(_toolBox.Control);

			SplitContainer main = new SplitContainer();
			main.Dock = DockStyle.Fill;
			main.Panel1.Controls.Add(left);
			_editors.Dock = DockStyle.Fill;
			_editors.SelectedIndexChanged += (s, e) => BringSelectedToFront();
			main.Panel2.Controls.Add(_editors);

			// The splitters are placed once the window has its size.
			Load += (s, e) =>
			{
				main.SplitterDistance = 230;
				left.SplitterDistance = Math.Max(100, left.Height / 2);
			};
			_status.Items.Add(_statusText);
			Controls.Add(main);
			Controls.Add(_status);
			Controls.Add(_menu);
			MainMenuStrip = _menu;

			_host.Frame.ShowView = ShowView;
			_host.Frame.ShowContextMenu = ShowContextMenu;
			_host.Frame.RegisterViewFactory(TypeGuidAttribute.FromObject(_toolBox).Guid, () => _toolBox);
			_host.MessageService.Owner = this;
			FillTree();
			_host.ObjectManager.ObjectModified += (s, e) => UpdateTreeIcons(_tree.Nodes);
			BuildMenus();
			Application.Idle += (s, e) => AskStandardCommandStates();
		}

		public HostSetup Host
		{
			get { return _host; }
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			PELTELOR.ElreVia.Core.ComponentModel.ComponentModel.Singleton.FrameForm = new WinFormWrapper(this);
		}

		// ---- project tree ----

		private void FillTree()
		{
			_tree.BeginUpdate();
			_tree.Nodes.Clear();
			TreeNode root = new TreeNode(_host.HostProject.Id);
			_tree.Nodes.Add(root);
			foreach (Guid guid in _host.ObjectManager.GetAllObjects(_host.ProjectHandle))
			{
				IMetaObject mo = _host.ObjectManager.GetObjectToRead(_host.ProjectHandle, guid);
				if (mo.ParentObjectGuid == Guid.Empty)
				{
					root.Nodes.Add(CreateNode(mo));
				}
			}
			_tree.ExpandAll();
			_tree.EndUpdate();
		}

		private TreeNode CreateNode(IMetaObject mo)
		{
			TreeNode node = new TreeNode(mo.Name);
			node.Tag = mo.ObjectGuid;
			SetTreeIcon(node);
			foreach (Guid child in mo.SubObjectGuids)
			{
				node.Nodes.Add(CreateNode(_host.ObjectManager.GetObjectToRead(_host.ProjectHandle, child)));
			}
			return node;
		}

		/// <summary>The icon of the object's editor factory (by the object's state where the factory has dynamic icons); the first image (blank) when none.</summary>
		private void SetTreeIcon(TreeNode node)
		{
			if (_treeIcons.Images.Count == 0)
			{
				_treeIcons.Images.Add(new Bitmap(16, 16));
			}
			int nIndex = 0;
			IModelessEditorViewFactory factory = node.Tag is Guid ? _host.FindEditorFactory((Guid)node.Tag) : null;
			if (factory != null)
			{
				IHasDynamicIcons dynamicIcons = factory as IHasDynamicIcons;
				Icon icon = dynamicIcons != null ? dynamicIcons.GetSmallIcon(_host.ObjectManager.GetMetaObjectStub(_host.ProjectHandle, (Guid)node.Tag)) : factory.SmallIcon;
				if (icon != null && !_treeIconIndexes.TryGetValue(icon, out nIndex))
				{
					_treeIcons.Images.Add(icon);
					nIndex = _treeIcons.Images.Count - 1;
					_treeIconIndexes[icon] = nIndex;
				}
			}
			node.ImageIndex = nIndex;
			node.SelectedImageIndex = nIndex;
		}

		/// <summary>An object changed (e.g. its view or level): its factory may give it another icon.</summary>
		private void UpdateTreeIcons(TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.Tag is Guid)
				{
					SetTreeIcon(node);
				}
				UpdateTreeIcons(node.Nodes);
			}
		}

		private void OpenNode(TreeNode node)
		{
			if (node != null && node.Tag is Guid)
			{
				Open((Guid)node.Tag);
			}
		}

		/// <summary>Opens the object's editor, shows it in front and gives it the focus.</summary>
		public IEditorView Open(Guid objectGuid)
		{
			IEditorView view = _host.OpenEditor(objectGuid);
			if (view == null)
			{
				IMetaObjectStub mos = _host.ObjectManager.GetMetaObjectStub(_host.ProjectHandle, objectGuid);
				_statusText.Text = "No editor for " + (mos != null ? mos.Name : objectGuid.ToString());
				return null;
			}
			BringSelectedToFront();
			// The host checks the attribute pragmas of the declaration it opens.
			List<string> errors = _host.CheckAttributes(objectGuid);
			if (errors.Count > 0)
			{
				_statusText.Text = string.Join("; ", errors);
			}
			HostSetup.FocusEditor(view);
			return view;
		}

		/// <summary>Gives the focus to the network editor of the view in front (the commands act on the focused editor).</summary>
		public void FocusEditorInFront()
		{
			HostSetup.FocusEditor(_host.Frame.EditorViewInFront);
		}

		// ---- views ----

		private void ShowView(IView view)
		{
			IEditorView editorView = view as IEditorView;
			if (editorView == null)
			{
				return;
			}
			// An editor that is open already is brought to the front: its page is selected.
			TabPage page = null;
			foreach (KeyValuePair<TabPage, IEditorView> pair in _pageViews)
			{
				if (pair.Value == editorView)
				{
					page = pair.Key;
				}
			}
			bool bOpen = page != null;
			if (!bOpen)
			{
				page = new TabPage(editorView.Caption);
				Control control = editorView.Control;
				control.Dock = DockStyle.Fill;
				page.Controls.Add(control);
				_pageViews[page] = editorView;
				_editors.TabPages.Add(page);
			}
			_editors.SelectedTab = page;
			// An editor opened while logged in is online too, in the state the online UI chooses (a preselected instance, if any);
			// an open editor takes only a preselected instance.
			IHasOnlineMode2 online = HostSetup.GetNWLEditor(editorView);
			OnlineUIServices uiServices = (OnlineUIServices)PELTELOR.ElreVia.Core.ComponentModel.ComponentModel.Singleton.GetSharedInstance(typeof(IOnlineUIServices5), false);
			OnlineState state;
			if (_host.IsLoggedIn && online != null && (!bOpen || uiServices.IsPreselecting) && online.SelectOnlineState(uiServices, out state))
			{
				online.OnlineState = state;
			}
		}

		private void BringSelectedToFront()
		{
			IEditorView view;
			TabPage page = _editors.SelectedTab;
			if (page == null || !_pageViews.TryGetValue(page, out view))
			{
				return;
			}
			_host.Frame.EditorViewInFront = view;
			_toolBox.InvalidateItems(HostSetup.GetNWLEditor(view));
			_statusText.Text = view.Caption;
		}

		private void CloseSelected()
		{
			IEditorView view;
			TabPage page = _editors.SelectedTab;
			if (page == null || !_pageViews.TryGetValue(page, out view))
			{
				return;
			}
			view.Editor.Save(true);
			if (_host.Frame.CloseView(view))
			{
				// The focus leaves the page first: mono's TabControl, entered again while the page
				// goes, reads a selected page that is gone.
				_editors.Focus();
				_pageViews.Remove(page);
				_editors.TabPages.Remove(page);
				page.Dispose();
				BringSelectedToFront();
			}
		}

		private PELTELOR.ElreVia.NWLEditor.NWLEditor EditorInFront
		{
			get { return HostSetup.GetNWLEditor(_host.Frame.EditorViewInFront); }
		}

		// ---- menus ----

		private void BuildMenus()
		{
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			file.DropDownItems.Add(new ToolStripMenuItem("&Close editor", null, (s, e) => CloseSelected()));
			file.DropDownItems.Add(new ToolStripMenuItem("Print pre&view...", null, (s, e) => PrintPreview()));
			file.DropDownItems.Add(new ToolStripMenuItem("Co&mpare with opened version...", null, (s, e) => Compare()));
			file.DropDownItems.Add(new ToolStripSeparator());
			file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, (s, e) => Close()));
			file.DropDownOpening += (s, e) =>
			{
				bool bEditor = _host.Frame.EditorViewInFront != null;
				file.DropDownItems[0].Enabled = bEditor;
				file.DropDownItems[1].Enabled = EditorInFront != null;
				file.DropDownItems[2].Enabled = bEditor;
			};
			_menu.Items.Add(file);

			ToolStripMenuItem edit = new ToolStripMenuItem("&Edit");
			AddStandardCommand(edit, "&Undo", GUID_EDITUNDO, Keys.Control | Keys.Z, text => text.Undo());
			AddStandardCommand(edit, "&Redo", GUID_EDITREDO, Keys.Control | Keys.Y, null);
			edit.DropDownItems.Add(new ToolStripSeparator());
			AddStandardCommand(edit, "Cu&t", GUID_EDITCUT, Keys.Control | Keys.X, text => text.Cut());
			AddStandardCommand(edit, "&Copy", GUID_EDITCOPY, Keys.Control | Keys.C, text => text.Copy());
			AddStandardCommand(edit, "&Paste", GUID_EDITPASTE, Keys.Control | Keys.V, text => text.Paste());
			AddStandardCommand(edit, "&Delete", GUID_EDITDELETE, Keys.Delete, text => text.SelectedText = string.Empty);
			AddStandardCommand(edit, "Select &all", GUID_EDITSELECTALL, Keys.Control | Keys.A, text => text.SelectAll());
			edit.DropDownItems.Add(new ToolStripSeparator());
			ToolStripMenuItem find = new ToolStripMenuItem("&Find/Replace...", null, (s, e) => ShowFind());
			find.ShortcutKeys = Keys.Control | Keys.F;
			edit.DropDownItems.Add(find);
			ToolStripMenuItem bookmark = new ToolStripMenuItem("Toggle &bookmark", null, (s, e) => ToggleBookmark());
			bookmark.ShortcutKeys = Keys.Control | Keys.F2;
			edit.DropDownItems.Add(bookmark);
			edit.DropDownOpening += (s, e) => find.Enabled = bookmark.Enabled = EditorInFront != null;
			_menu.Items.Add(edit);

			// The plug-in's commands, one menu per category, in the order found.
			List<Guid> order = new List<Guid>();
			Dictionary<Guid, List<ICommand>> byCategory = new Dictionary<Guid, List<ICommand>>();
			foreach (ICommand command in _host.Commands)
			{
				Guid category = command.Category;
				if (!byCategory.ContainsKey(category))
				{
					byCategory[category] = new List<ICommand>();
					order.Add(category);
				}
				byCategory[category].Add(command);
			}
			foreach (Guid category in order)
			{
				string stText = _host.GetCategoryText(category) ?? (category == Guid.Empty ? "Commands" : "Category " + category.ToString("B").Substring(1, 8));
				ToolStripMenuItem menu = new ToolStripMenuItem(stText);
				foreach (ICommand command in byCategory[category])
				{
					ToolStripMenuItem item = new ToolStripMenuItem(SafeName(command));
					item.Image = SafeImage(command);
					item.Tag = command;
					item.ToolTipText = command.Description;
					ICommand cmd = command;
					item.Click += (s, e) => RunCommand(cmd);
					menu.DropDownItems.Add(item);
				}
				menu.DropDownOpening += (s, e) => UpdateCommandItems((ToolStripMenuItem)s);
				_menu.Items.Add(menu);
			}

			// The host's build of the object in front; the editor marks the elements its errors name.
			ToolStripMenuItem build = new ToolStripMenuItem("&Build");
			ToolStripMenuItem buildObject = new ToolStripMenuItem("&Build", null, (s, e) => Build());
			buildObject.ShortcutKeys = Keys.F11;
			build.DropDownItems.Add(buildObject);
			_menu.Items.Add(build);

			ToolStripMenuItem online = new ToolStripMenuItem("&Online");
			ToolStripMenuItem login = new ToolStripMenuItem("&Login", null, (s, e) => SetOnline(true));
			ToolStripMenuItem logout = new ToolStripMenuItem("Log&out", null, (s, e) => SetOnline(false));
			// Write / force hand the prepared values of the application to the device, as the host's commands do.
			ToolStripMenuItem write = new ToolStripMenuItem("&Write values", null, (s, e) => _host.OnlineManager.WriteValues(_host.HostProject.ActiveApplication));
			ToolStripMenuItem force = new ToolStripMenuItem("&Force values", null, (s, e) => _host.OnlineManager.ForceValues(_host.HostProject.ActiveApplication));
			write.ShortcutKeys = Keys.Control | Keys.F7;
			force.ShortcutKeys = Keys.F7;
			online.DropDownItems.Add(login);
			online.DropDownItems.Add(logout);
			online.DropDownItems.Add(new ToolStripSeparator());
			online.DropDownItems.Add(write);
			online.DropDownItems.Add(force);
			ToolStripMenuItem breakpoint = new ToolStripMenuItem("Toggle &breakpoint", null, (s, e) => ToggleBreakpoint());
			ToolStripMenuItem halt = new ToolStripMenuItem("&Halt at breakpoint", null, (s, e) => HaltAtBreakpoint());
			ToolStripMenuItem flow = new ToolStripMenuItem("Flow &control", null, (s, e) => ToggleFlowControl());
			breakpoint.ShortcutKeys = Keys.F9;
			online.DropDownItems.Add(new ToolStripSeparator());
			online.DropDownItems.Add(breakpoint);
			online.DropDownItems.Add(halt);
			online.DropDownItems.Add(flow);
			// also run at login and logout, so that the shortcut keys follow at once
			_updateOnlineMenu = () =>
			{
				login.Enabled = !_host.IsLoggedIn;
				logout.Enabled = _host.IsLoggedIn;
				write.Enabled = _host.IsLoggedIn;
				force.Enabled = _host.IsLoggedIn;
				breakpoint.Enabled = _host.IsLoggedIn;
				halt.Enabled = _host.IsLoggedIn;
				flow.Enabled = _host.IsLoggedIn;
				OnlineApplication app = _host.OnlineManager.GetApplication(_host.HostProject.ActiveApplication) as OnlineApplication;
				flow.Checked = app != null && app.FlowControlEnabled;
			};
			online.DropDownOpening += (s, e) => _updateOnlineMenu();
			_menu.Items.Add(online);

			ToolStripMenuItem tools = new ToolStripMenuItem("&Tools");
			tools.DropDownItems.Add(new ToolStripMenuItem("&Options...", null, (s, e) => ShowOptions()));
			tools.DropDownItems.Add(new ToolStripMenuItem("&Export options...", null, (s, e) => ExportOptions()));
			tools.DropDownItems.Add(new ToolStripMenuItem("&Import options...", null, (s, e) => ImportOptions()));
			_menu.Items.Add(tools);

			// Zoom of the editor in front (the editor keeps it per object in its options).
			ToolStripMenuItem view = new ToolStripMenuItem("&View");
			foreach (int nPercent in new int[] { 50, 75, 100, 150, 200 })
			{
				float fZoom = nPercent / 100f;
				view.DropDownItems.Add(new ToolStripMenuItem("Zoom " + nPercent + " %", null, (s, e) =>
				{
					if (EditorInFront != null)
					{
						EditorInFront.SetZoomFactor(fZoom);
					}
				}));
			}
			view.DropDownOpening += (s, e) =>
			{
				foreach (ToolStripItem item in view.DropDownItems)
				{
					item.Enabled = EditorInFront != null;
				}
			};
			_menu.Items.Add(view);
		}

		private static string SafeName(ICommand command)
		{
			try
			{
				string stName = command.Name;
				return string.IsNullOrEmpty(stName) ? command.GetType().Name : stName;
			}
			catch (Exception)
			{
				return command.GetType().Name;
			}
		}

		/// <summary>The command's small icon as a menu image, null when it has none.</summary>
		private static Image SafeImage(ICommand command)
		{
			try
			{
				Icon icon = command.SmallIcon;
				return icon != null ? icon.ToBitmap() : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>Reads visibility, Enabled and the checked state of the menu's commands, as the host does when a menu opens.</summary>
		private void UpdateCommandItems(ToolStripMenuItem menu)
		{
			foreach (ToolStripItem item in menu.DropDownItems)
			{
				ToolStripMenuItem menuItem = item as ToolStripMenuItem;
				ICommand command = item.Tag as ICommand;
				if (menuItem == null || command == null)
				{
					continue;
				}
				try
				{
					IHasConditionalVisibility conditional = command as IHasConditionalVisibility;
					menuItem.Visible = command.IsVisible(false) && (conditional == null || !conditional.Hidden);
					menuItem.Enabled = command.Enabled;
					IToggleCommand toggle = command as IToggleCommand;
					menuItem.Checked = toggle != null && toggle.Checked;
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("HostStart: " + command.GetType().Name + ": " + ex);
					menuItem.Enabled = false;
				}
			}
		}

		/// <summary>Runs a command as the host does: the arguments from CreateBatchArguments, then ExecuteBatch.</summary>
		private void RunCommand(ICommand command)
		{
			IStandardCommand standard = command as IStandardCommand;
			if (standard == null)
			{
				return;
			}
			HostSetup.FocusEditor(_host.Frame.EditorViewInFront);
			try
			{
				string[] arguments = _host.CreateBatchArguments(standard);
				if (arguments == null)
				{
					return;
				}
				_host.CommandManager.ExecuteCommand(TypeGuidAttribute.FromObject(command).Guid, arguments);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("HostStart: " + command.GetType().Name + ": " + ex);
				MessageBox.Show(this, ex.Message, SafeName(command));
			}
		}

		/// <summary>Runs a standard command on the editor in front, as the Edit menu and the context menu do.</summary>
		private void ExecuteStandardCommand(Guid commandGuid, string stText)
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = EditorInFront;
			if (editor != null && editor.CanExecuteStandardCommand(commandGuid))
			{
				editor.Focus();
				// Like the host's command execution, one command is one undo step, whatever the
				// editor records for it.
				bool bCompound = commandGuid != GUID_EDITUNDO && commandGuid != GUID_EDITREDO && editor.UndoManager != null;
				if (bCompound)
				{
					editor.UndoManager.BeginCompoundAction(stText.Replace("&", string.Empty));
				}
				try
				{
					editor.ExecuteStandardCommand(commandGuid);
				}
				finally
				{
					if (bCompound)
					{
						editor.UndoManager.EndCompoundAction();
					}
				}
			}
		}

		/// <summary>An Edit menu item: it acts on the declaration text by textCommand when that has the focus, else on the editor in front.</summary>
		private void AddStandardCommand(ToolStripMenuItem menu, string stText, Guid commandGuid, Keys shortcut, Action<TextBoxBase> textCommand)
		{
			StandardCommandItem item = new StandardCommandItem(this, stText);
			item.ShortcutKeys = shortcut;
			item.Click += (s, e) =>
			{
				TextBoxBase text = FocusedText;
				if (text == null)
				{
					ExecuteStandardCommand(commandGuid, stText);
				}
				else if (textCommand != null)
				{
					textCommand(text);
				}
			};
			menu.DropDownItems.Add(item);
			item.UpdateEnabled = () =>
			{
				PELTELOR.ElreVia.NWLEditor.NWLEditor editor = EditorInFront;
				item.Enabled = FocusedText != null ? textCommand != null : editor != null && editor.CanExecuteStandardCommand(commandGuid);
			};
			menu.DropDownOpening += (s, e) => item.UpdateEnabled();
		}

		/// <summary>The text box pane of the editor in front (the declaration text) when it has the focus, else null.</summary>
		private TextBoxBase FocusedText
		{
			get
			{
				IEditorView view = _host.Frame.EditorViewInFront;
				foreach (Control pane in view != null ? view.Panes : new Control[0])
				{
					if (pane is TextBoxBase && pane.Focused)
					{
						return (TextBoxBase)pane;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// An Edit menu item whose shortcut key the declaration text keeps for itself when it has the
		/// focus; its Enabled state is read anew when its key is pressed, as when the menu opens.
		/// </summary>
		private class StandardCommandItem : ToolStripMenuItem
		{
			private readonly MainForm _form;
			public Action UpdateEnabled;

			public StandardCommandItem(MainForm form, string stText) : base(stText)
			{
				_form = form;
			}

			protected override bool ProcessCmdKey(ref Message m, Keys keyData)
			{
				if (_form.FocusedText != null)
				{
					return false;
				}
				if (keyData == ShortcutKeys)
				{
					UpdateEnabled();
				}
				return base.ProcessCmdKey(ref m, keyData);
			}
		}

		// ---- find / replace ----

		private FindReplaceDialog _find;

		/// <summary>The find/replace dialog (modeless) on the editor in front.</summary>
		public FindReplaceDialog ShowFind()
		{
			if (_find == null || _find.IsDisposed)
			{
				_find = new FindReplaceDialog(() => EditorInFront);
			}
			_find.Show(this);
			_find.Activate();
			return _find;
		}

		// ---- context menu ----

		private ContextMenuStrip _contextMenu;

		/// <summary>The context menu shown last (the editor asks the frame for it on a right click).</summary>
		public ContextMenuStrip LastContextMenu
		{
			get { return _contextMenu; }
		}

		/// <summary>The edit commands and the plug-in's commands that are visible in a context menu, enabled as they say.</summary>
		private void ShowContextMenu(Guid menuGuid, Control control, Point point)
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = EditorInFront;
			if (editor == null)
			{
				return;
			}
			if (_contextMenu != null)
			{
				_contextMenu.Dispose();
			}
			_contextMenu = new ContextMenuStrip();
			foreach (KeyValuePair<Guid, string> standard in new KeyValuePair<Guid, string>[] {
				new KeyValuePair<Guid, string>(GUID_EDITCUT, "Cu&t"), new KeyValuePair<Guid, string>(GUID_EDITCOPY, "&Copy"),
				new KeyValuePair<Guid, string>(GUID_EDITPASTE, "&Paste"), new KeyValuePair<Guid, string>(GUID_EDITDELETE, "&Delete") })
			{
				Guid commandGuid = standard.Key;
				string stText = standard.Value;
				ToolStripMenuItem item = new ToolStripMenuItem(stText, null, (s, e) => ExecuteStandardCommand(commandGuid, stText));
				item.Enabled = editor.CanExecuteStandardCommand(commandGuid);
				_contextMenu.Items.Add(item);
			}
			_contextMenu.Items.Add(new ToolStripSeparator());
			foreach (ICommand command in _host.Commands)
			{
				try
				{
					IHasConditionalVisibility conditional = command as IHasConditionalVisibility;
					if (command is IStandardCommand && command.IsVisible(true) && (conditional == null || !conditional.Hidden) && command.Enabled)
					{
						ICommand cmd = command;
						_contextMenu.Items.Add(new ToolStripMenuItem(SafeName(command), null, (s, e) => RunCommand(cmd)));
					}
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("HostStart: " + command.GetType().Name + ": " + ex);
				}
			}
			_contextMenu.Show(control, point);
		}

		// ---- bookmarks ----

		/// <summary>Sets or clears the bookmark at the editor's selection (at the position the editor gives for it).</summary>
		public void ToggleBookmark()
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = EditorInFront;
			if (editor == null)
			{
				return;
			}
			long nPosition;
			int nLength;
			editor.GetSelection(out nPosition, out nLength);
			long nBookmark = ((PELTELOR.ElreVia.Bookmarks.IHasBookmarks)editor).ModifyPositionForBookmark(nPosition);
			PELTELOR.ElreVia.Bookmarks.BookmarkManager bookmarks = (PELTELOR.ElreVia.Bookmarks.BookmarkManager)PELTELOR.ElreVia.Core.ComponentModel.ComponentModel.Singleton.GetSharedInstance(typeof(PELTELOR.ElreVia.Bookmarks.IBookmarkManager3), false);
			bookmarks.ToggleBookmark(_host.ProjectHandle, editor.ObjectGuid, nBookmark);
		}

		// ---- build ----

		/// <summary>Builds the object in front (the host's build); the status bar shows the errors.</summary>
		private void Build()
		{
			List<string> errors = _host.Build();
			_statusText.Text = errors.Count == 0 ? "Build: no errors" : "Build: " + string.Join("; ", errors);
		}

		// ---- idle ----

		/// <summary>
		/// Asks the editor in front for the state of its standard commands, as a host's toolbar does
		/// whenever the application is idle (the editor builds its current selection then). Paste,
		/// which reads the clipboard, is asked for when the Edit menu opens.
		/// </summary>
		private void AskStandardCommandStates()
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = EditorInFront;
			if (editor != null)
			{
				foreach (Guid commandGuid in new Guid[] { GUID_EDITUNDO, GUID_EDITREDO, GUID_EDITCUT, GUID_EDITCOPY, GUID_EDITDELETE })
				{
					editor.CanExecuteStandardCommand(commandGuid);
				}
			}
		}

		// ---- print ----

		/// <summary>Size of a preview page (A4 at 100 dots per inch) and its printable area inside the margins.</summary>
		private static readonly Size PreviewPageSize = new Size(827, 1169);
		private static readonly Rectangle PreviewMarginBounds = new Rectangle(60, 60, 707, 1049);

		/// <summary>
		/// Prints the editor in front page by page into images, as the host's print preview does,
		/// and shows them (the system's print preview needs an installed printer).
		/// </summary>
		private void PrintPreview()
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = EditorInFront;
			if (editor == null)
			{
				return;
			}
			List<Bitmap> pages = PrintPages(editor, PreviewPageSize, PreviewMarginBounds);
			using (Form dlg = new Form())
			{
				dlg.Text = "Print preview: " + _host.Frame.EditorViewInFront.Caption + " (" + pages.Count + (pages.Count == 1 ? " page)" : " pages)");
				dlg.ClientSize = new Size(1000, 700);
				dlg.StartPosition = FormStartPosition.CenterParent;
				FlowLayoutPanel panel = new FlowLayoutPanel();
				panel.Dock = DockStyle.Fill;
				panel.AutoScroll = true;
				panel.BackColor = SystemColors.AppWorkspace;
				foreach (Bitmap page in pages)
				{
					PictureBox box = new PictureBox();
					box.Size = new Size(page.Width * 2 / 3, page.Height * 2 / 3);
					box.SizeMode = PictureBoxSizeMode.Zoom;
					box.BorderStyle = BorderStyle.FixedSingle;
					box.Margin = new Padding(10);
					box.Image = page;
					panel.Controls.Add(box);
				}
				dlg.Controls.Add(panel);
				dlg.ShowDialog(this);
				foreach (Bitmap page in pages)
				{
					page.Dispose();
				}
			}
		}

		/// <summary>The pages of the editor's print painter (IPrintableEx.CreatePrintPainter), drawn into the margins of white pages.</summary>
		public static List<Bitmap> PrintPages(IPrintableEx printable, Size pageSize, Rectangle marginBounds)
		{
			IPrintPainterEx painter = printable.CreatePrintPainter(-1, 0);
			List<Bitmap> pages = new List<Bitmap>();
			bool bMore = true;
			while (bMore)
			{
				Bitmap page = new Bitmap(pageSize.Width, pageSize.Height);
				using (Graphics g = Graphics.FromImage(page))
				{
					g.Clear(Color.White);
					int nConsumed;
					bMore = painter.PrintPage(new PrintContext(g, marginBounds, marginBounds), out nConsumed);
				}
				pages.Add(page);
			}
			return pages;
		}

		// ---- compare ----

		private void Compare()
		{
			IEditorView view = _host.Frame.EditorViewInFront;
			if (view == null)
			{
				return;
			}
			using (CompareForm dlg = CompareForm.Create(_host, view))
			{
				if (dlg == null)
				{
					MessageBox.Show(this, "No diff viewer for this object.", "Compare");
					return;
				}
				dlg.ShowDialog(this);
			}
		}

		// ---- online ----

		/// <summary>Logs in to / out of the stand-in device and hands the open editors their online state.</summary>
		private void SetOnline(bool bOnline)
		{
			if (bOnline)
			{
				_host.Login();
			}
			else
			{
				_host.Logout();
			}
			foreach (IEditorView view in _pageViews.Values)
			{
				IHasOnlineMode online = HostSetup.GetNWLEditor(view);
				if (online == null)
				{
					continue;
				}
				OnlineState state = new OnlineState();
				if (bOnline)
				{
					state.OnlineApplication = _host.HostProject.ActiveApplication;
					state.InstancePath = _host.Project.ApplicationName + "." + view.Caption;
				}
				else
				{
					// flow control ends at logout
					((PELTELOR.ElreVia.NWLEditor.NWLEditor)online).FlowControlEnabled = false;
				}
				online.OnlineState = state;
			}
			_statusText.Text = bOnline ? "Online" : "Offline";
			_updateOnlineMenu();
		}

		/// <summary>Sets a breakpoint at the selected element of the editor in front (where the editor moves it), or removes it.</summary>
		private void ToggleBreakpoint()
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = EditorInFront;
			if (editor == null || !_host.IsLoggedIn)
			{
				return;
			}
			long nPosition;
			int nLength;
			editor.GetSelection(out nPosition, out nLength);
			nPosition = ((IHasModifiableBreakpoints)editor).ModifyPositionForBreakpoint(nPosition);
			_host.BPManager.ToggleBreakpoint(_host.HostProject.ActiveApplication, editor.ProjectHandle, editor.ObjectGuid, nPosition, editor.OnlineState.InstancePath);
		}

		/// <summary>The device halts at the first enabled breakpoint of the application (the current statement), or runs on when there is none.</summary>
		private void HaltAtBreakpoint()
		{
			Guid app = _host.HostProject.ActiveApplication;
			foreach (Guid objectGuid in _host.ObjectManager.GetAllObjects(_host.ProjectHandle))
			{
				foreach (IBP bp in _host.BPManager.GetBreakpoints(app, _host.ProjectHandle, objectGuid, null))
				{
					if (bp.IsEnabled)
					{
						_host.BPManager.SetCurrentStatement(app, _host.ProjectHandle, objectGuid, bp.Position, 0, ((Breakpoint)bp).InstancePath);
						return;
					}
				}
			}
			_host.BPManager.SetCurrentStatement(Guid.Empty, -1, Guid.Empty, -1, 0, null);
		}

		/// <summary>Switches flow control of the application and of the open editors on or off.</summary>
		private void ToggleFlowControl()
		{
			OnlineApplication app = _host.OnlineManager.GetApplication(_host.HostProject.ActiveApplication) as OnlineApplication;
			if (app == null)
			{
				return;
			}
			bool bEnabled = !app.FlowControlEnabled;
			app.FlowControlEnabled = bEnabled;
			foreach (IEditorView view in _pageViews.Values)
			{
				PELTELOR.ElreVia.NWLEditor.NWLEditor editor = HostSetup.GetNWLEditor(view);
				if (editor != null)
				{
					editor.FlowControlEnabled = bEnabled;
				}
			}
		}

		// ---- options ----

		private void ShowOptions()
		{
			using (Form dlg = new Form())
			{
				dlg.Text = "Options";
				dlg.ClientSize = new Size(760, 560);
				TabControl tabs = new TabControl();
				tabs.Dock = DockStyle.Fill;
				List<KeyValuePair<IOptionEditor, Control>> pages = new List<KeyValuePair<IOptionEditor, Control>>();
				foreach (Type t in _host.PlugInAssembly.GetTypes())
				{
					if (!t.IsAbstract && typeof(IOptionEditor).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
					{
						IOptionEditor optionEditor = (IOptionEditor)Activator.CreateInstance(t);
						Control control = optionEditor.CreateControl();
						control.Dock = DockStyle.Fill;
						TabPage page = new TabPage(optionEditor.Name);
						page.Controls.Add(control);
						tabs.TabPages.Add(page);
						pages.Add(new KeyValuePair<IOptionEditor, Control>(optionEditor, control));
					}
				}
				Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
				Button ok = new Button { Text = "OK", Left = 580, Top = 8, Width = 80 };
				Button cancel = new Button { Text = "Cancel", Left = 670, Top = 8, Width = 80, DialogResult = DialogResult.Cancel };
				buttons.Controls.Add(ok);
				buttons.Controls.Add(cancel);
				ok.Click += (s, e) =>
				{
					foreach (KeyValuePair<IOptionEditor, Control> pair in pages)
					{
						string stMessage = null;
						Control failed = null;
						if (!pair.Key.Save(pair.Value, ref stMessage, ref failed))
						{
							MessageBox.Show(dlg, stMessage ?? "The options could not be saved.", pair.Key.Name);
							if (failed != null)
							{
								failed.Focus();
							}
							return;
						}
					}
					dlg.DialogResult = DialogResult.OK;
				};
				dlg.Controls.Add(tabs);
				dlg.Controls.Add(buttons);
				dlg.CancelButton = cancel;
				dlg.ShowDialog(this);
			}
		}

		private void ExportOptions()
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Filter = "Options (*.xml)|*.xml";
				dlg.FileName = "Options.xml";
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					_host.ExportOptions().Save(dlg.FileName);
				}
			}
		}

		private void ImportOptions()
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Filter = "Options (*.xml)|*.xml";
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					try
					{
						_host.ImportOptions(System.Xml.Linq.XElement.Load(dlg.FileName));
					}
					catch (System.Xml.XmlException ex)
					{
						// A file that is no XML: the host tells the user through its message service and goes on.
						_host.MessageService.Error(dlg.FileName + ": " + ex.Message);
					}
				}
			}
		}
	}

	/// <summary>The toolbox pane: lists the items of the editor in front; items are dragged onto the editor.</summary>
	[TypeGuid("{1C243B97-28C7-494b-BF6C-4B158342FA86}")]
	internal class ToolBoxPane : IView, IToolBoxView
	{
		private readonly ListView _list = new ListView();
		private readonly System.Windows.Forms.ImageList _images = new System.Windows.Forms.ImageList();

		public ToolBoxPane()
		{
			_list.View = System.Windows.Forms.View.List;
			_list.Dock = DockStyle.Fill;
			_list.SmallImageList = _images;
			_list.ItemDrag += (s, e) =>
			{
				ListViewItem item = e.Item as ListViewItem;
				IToolBoxItem toolBoxItem = item != null ? item.Tag as IToolBoxItem : null;
				if (toolBoxItem != null && toolBoxItem.Enabled && toolBoxItem.Draggable)
				{
					_list.DoDragDrop(new DataObject(toolBoxItem.GetType().FullName, toolBoxItem), DragDropEffects.Copy | DragDropEffects.Move);
				}
			};
		}

		public void InvalidateItems(IHasToolBoxItems source)
		{
			_list.BeginUpdate();
			_list.Items.Clear();
			_images.Images.Clear();
			IHasToolBoxItems2 source2 = source as IHasToolBoxItems2;
			IToolBoxItem[] items = source != null && (source2 == null || source2.HasToolBoxItems) ? source.ToolBoxItems : null;
			foreach (IToolBoxItem item in items ?? new IToolBoxItem[0])
			{
				ListViewItem lvi = new ListViewItem(item.Name);
				lvi.Tag = item;
				lvi.ToolTipText = item.Description;
				lvi.ForeColor = item.Enabled ? SystemColors.WindowText : SystemColors.GrayText;
				if (item.SmallIcon != null)
				{
					_images.Images.Add(item.SmallIcon);
					lvi.ImageIndex = _images.Images.Count - 1;
				}
				_list.Items.Add(lvi);
			}
			_list.EndUpdate();
		}

		public Control Control
		{
			get { return _list; }
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public Icon LargeIcon
		{
			get { return null; }
		}

		public string Caption
		{
			get { return "ToolBox"; }
		}

		public string Description
		{
			get { return "ToolBox"; }
		}

		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Float; }
		}

		public DockingPosition PossibleDockingPositions
		{
			get { return DockingPosition.Float; }
		}
	}
}
