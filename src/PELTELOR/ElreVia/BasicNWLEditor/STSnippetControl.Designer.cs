using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.NWLEditor;

namespace PELTELOR.ElreVia.BasicNWLEditor
{
	public class STSnippetControl : System.Windows.Forms.UserControl
	{
		#region Fields
		private IIECTextEditor _iecEd;
		private STSnippetEditor _editor;
		private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new STSnippetTextDocumentProvider();
		private System.ComponentModel.IContainer components;
		#endregion Fields

		#region Events
		/// <summary>
		/// Occurs when TEXT is being changed.
		/// </summary>
		public event EventHandler<EventArgs> TextChanged;
		/// <summary>
		/// Occurs when KeyDown is been fired.
		/// </summary>
		public event EventHandler<KeyEventArgs> KeyDown;
		/// <summary>
		/// Occurs when KeyUp is been fired.
		/// </summary>
		public event EventHandler<KeyEventArgs> KeyUp;
		#endregion Events
		#region Constructor
		public STSnippetControl(Guid guidObject, ISTImplementationObject implObj, PELTELOR.ElreVia.Core.Objects.IUniqueIdGenerator idGenerator, bool bLocalizationActive)
		{
			if (_iecEd == null)
			{
				_editor = new STSnippetEditor(guidObject, implObj, idGenerator);
				IIECTextEditor iecTextEditor = APEnvironment.CreateIECTextEditor();
				System.Diagnostics.Debug.Assert(iecTextEditor != null);
				iecTextEditor.Initialize(_editor, null, null, TEXT_DOCUMENT_PROVIDER, MonitoringMode.AttachedOnline, true);
				_editor.Initialize(iecTextEditor);
				_iecEd = iecTextEditor as IIECTextEditor;
				_iecEd.Reload();
				if (_iecEd as IIECTextEditor7 != null)
				{
					(_iecEd as IIECTextEditor7).TextChanged += OnTextChanged;
					(_iecEd as IIECTextEditor7).KeyUp += OnSTSnippetControlKeyUp;
					(_iecEd as IIECTextEditor7).KeyDown += OnSTSnippetControlKeyDown;
				}
			}

			InitializeComponent();
			_iecEd.Control.Dock = DockStyle.Fill;
			_iecEd.Control.SetBounds(Convert.ToInt32(20), Convert.ToInt32(0), _iecEd.Control.Bounds.Width, _iecEd.Control.Bounds.Height);
			_iecEd.Control.Padding = new Padding(1);
			_iecEd.Control.BackColor = System.Drawing.Color.Black;
			Controls.Add(_iecEd.Control);
			PerformLayout();
			AutoScroll = true;
			if (Editor is PELTELOR.ElreVia.ProjectLocalization.ILocalizableEditor)
			{
				(Editor as PELTELOR.ElreVia.ProjectLocalization.ILocalizableEditor).SetLocalizedObject(_editor.GetObjectToRead(), bLocalizationActive);
			}
		}
		#endregion Constructor
		#region Methods
		internal void Focus()
		{
			if (!(this._iecEd != null && this._iecEd.Control.Controls.Count > 0 && FocusSynEdControlViaReflection(this._iecEd.Control.Controls[0])))
				base.Focus();
		}

		/// <summary>
		/// Tries to focus a certain control through dynamic Reflection resolution.
		/// The Control of the STSnippetControl is an IECTextEditor and a gfxEdControl,
		/// thus no reference to the SynEdControl of IECTextEditor is given.
		/// If we would have a reference to gfxEdControl from the start, we could
		/// simply do Focus() from outside at init which would work as usual.
		/// The expected related textarea focuse, which is part of the SynEdControl,
		/// cannot be achieved that way.
		/// </summary>
		/// <param name="control">The Control such as the SynEdControl to be focused.</param>
		/// <returns>True if dynamic focus was applied, False if not or an error happened.</returns>
		private bool FocusSynEdControlViaReflection(System.Windows.Forms.Control control)
		{
			string controlTypeName = control?.GetType().FullName;
			if (controlTypeName != "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
				return false;

			// known types have the read-only Textarea property
			System.Reflection.PropertyInfo textAreaProperty = control?.GetType().GetProperty("TextArea");
			System.Reflection.MethodInfo textAreaGetMethod = textAreaProperty.GetGetMethod();
			object textAreaProperty_obj = textAreaGetMethod.Invoke(control, null);
			string textAreaTypeName = textAreaProperty_obj?.GetType().FullName;
			if (textAreaTypeName != "PELTELOR.ElreVia.Controls.Controls.SynEdControl.TextArea")
			{
				System.Reflection.MethodInfo focus = textAreaProperty_obj?.GetType().GetMethod("Focus");
				focus?.Invoke(textAreaProperty_obj, null);
				return true;
			}
			return true;
		}
		
		#endregion Methods
		#region Properties
		internal IIECTextEditor Editor
		{
			get { return _iecEd; }
		}

		/// <summary>
		/// Set current online state and the propagate online state to all contained texteditors
		/// </summary>
		public void SetOnlineState(OnlineState onlineState)
		{
			if (_iecEd as IHasOnlineMode != null)
			{
				(_iecEd as IHasOnlineMode).OnlineState = onlineState;
				if ((onlineState.InstancePath != null) && (_iecEd as IIECTextEditor2 != null))
					(_iecEd as IIECTextEditor2).ReadOnly = true;
			}
		}
		/// <summary>
		/// Checks whether epvent handling function is already been subscribed
		/// </summary>
		public bool IsEventHandlerRegistered(Delegate prospectiveHandler)
		{
			EventInfo[] events = this.GetType().GetEvents(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (events != null && events.Length > 0)
			{
				foreach (EventInfo evt in events)
				{
					FieldInfo field = this.GetType().GetField(evt.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
					if (field != null)
					{
						Delegate del = (Delegate)field.GetValue(this);
						if (del != null)
						{
							foreach (Delegate subscriber in del.GetInvocationList())
							{
								if (subscriber == prospectiveHandler)
								{
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		private void OnSTSnippetControlKeyDown(object sender, KeyEventArgs e)
		{
			OnKeyDown(sender, e);
		}
		
		private void OnSTSnippetControlKeyUp(object sender, KeyEventArgs e)
		{
			OnKeyUp(sender, e);
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (KeyDown != null)
			{
				KeyDown(this, e);
			}
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			if (KeyUp != null)
			{
				KeyUp(this, e);
			}
		}

		private void OnTextChanged(object sender, System.EventArgs e)
		{
			if (TextChanged != null)
				TextChanged(this, e);
		}
		
		/// <summary>
		/// Returns the preferred size of this control.
		/// </summary>
		internal System.Drawing.Size PreferredSize
		{
			get
			{
				if (_iecEd != null && _iecEd.Control != null)
				{
					return _iecEd.Control.Size;
				}
				return System.Drawing.Size.Empty;
			}
		}
		
		/// <summary>
		/// Gets the ST of the implementation.
		/// </summary>
		public string STContent
		{
			get
			{
				return _editor.Implementation.TextDocument.Text;
			}
		}

		/// <summary>
		/// Selects the text at the given position and with the given length.
		/// </summary>
		internal void Select(int nSelectionStart, int nSelectionLength)
		{
			if (_iecEd == null || _editor == null)
				return;

			int nLine = _editor.Implementation.TextDocument.FindLineByOffset(nSelectionStart);
			
			long lLineId = _editor.Implementation.TextDocument.GetLineId(nLine);
			
			int nLineStartOffset = _editor.Implementation.TextDocument.GetLineStartOffset(nLine);

			short nOffset = -1;
			if (!short.TryParse((nSelectionStart - nLineStartOffset).ToString(), out nOffset))
				return;

			long combinePosition = Utilities.PositionHelper.CombinePosition(lLineId, nOffset);
			_iecEd.Select(combinePosition, nSelectionLength);
		}
		
		/// <summary>
		/// Is used to get the line number for a character offset.
		/// </summary>
		/// <returns>Line number or -1 in error cases.</returns>
		internal int GetLineByOffset(int nOffset)
		{
			if (_editor != null)
			{
				return _editor.Implementation.TextDocument.FindLineByOffset(nOffset);
			}
			
			return -1;
		}
		
		/// <summary>
		/// Converts a character offset into a character offset inside a specific line.
		/// </summary>
		/// <returns>Offset inside text line or -1 if there is no editor.</returns>
		internal short GetLineOffsetByLine(int nLine, short nOffset)
		{
			if (_editor != null)
			{
				int nLineStartOffset = _editor.Implementation.TextDocument.GetLineStartOffset(nLine);
				short nOffsetInLine = -1;
				
				short.TryParse((nOffset - nLineStartOffset).ToString(), out nOffsetInLine);
				return nOffsetInLine;
			}
			
			return -1;
		}
		#endregion Properties
		#region Methods
		
		/// <summary>
		/// Called after an object has been read from the project and a new version should
		/// be assigned.
		/// </summary>
		internal void UpdateImplementation(ISTImplementationObject implObj)
		{
			if (_editor != null)
			{
				_editor.UpdateImplementation(implObj);
				_iecEd.Reload();
			}
		}
		#endregion Methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (_iecEd as IIECTextEditor7 != null)
			{
				(_iecEd as IIECTextEditor7).TextChanged -= OnTextChanged;
				(_iecEd as IIECTextEditor7).KeyUp -= OnSTSnippetControlKeyUp;
				(_iecEd as IIECTextEditor7).KeyDown -= OnSTSnippetControlKeyDown;
			}
			
			base.Dispose(disposing);

		}

		#region Windows Forms Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(STSnippetControl));
			this.SuspendLayout();
			// 
			// STSnippetControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "STSnippetControl";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
