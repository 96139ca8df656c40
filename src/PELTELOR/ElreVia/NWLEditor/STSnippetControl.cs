namespace PELTELOR.ElreVia.NWLEditor
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Diagnostics;
	using System;
	using System.Reflection;

	using PELTELOR.ElreVia.ActionObject;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Dialogs;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Storage;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.ImplementationObject;
	using PELTELOR.ElreVia.IECTextEditor;
	using PELTELOR.ElreVia.OnlineUI;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.TextDocument;
	using PELTELOR.ElreVia.STObject;

	/// <summary>
	/// UserControl used to embed ST Snippets inside the NWL Editor
	/// </summary>
	public class STSnippetControl : System.Windows.Forms.UserControl
	{
		// Container for all required ST Components
		private PELTELOR.ElreVia.IECTextEditor.IIECTextEditor _iecEd = null;
		private STSnippetEditor _editor = null;
		/// <summary>
		/// The provider keeps no state of its own, so every snippet control shares this one
		/// instance.
		/// </summary>
		private static readonly PELTELOR.ElreVia.IECTextEditor.ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new STSnippetTextDocumentProvider();

		// Event handling
		public event System.EventHandler<System.EventArgs> TextChanged;
		/// <summary>
		/// These declarations hide the Control events of the same name, so subscribers receive the
		/// keys from the nested text editor, with this control as sender.
		/// </summary>
		public event System.EventHandler<System.Windows.Forms.KeyEventArgs> KeyDown;
		public event System.EventHandler<System.Windows.Forms.KeyEventArgs> KeyUp;

		#region Constructor / Destructor

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Constructor
		/// </summary>
		public STSnippetControl(Guid guidObject, ISTImplementationObject implObj, IUniqueIdGenerator idGenerator)
		{
			// Creation of the IIECTextEditor
			if (_iecEd == null)
			{
				// The snippet editor must exist before the text editor is initialized, because it
				// is handed to Initialize below.
				_editor = new STSnippetEditor(guidObject, implObj, idGenerator);

				PELTELOR.ElreVia.IECTextEditor.IIECTextEditor iecEd = APEnvironment.CreateIECTextEditor ();
				// Debug.Assert only runs in debug builds. In a release build a null editor fails
				// on the next line with a NullReferenceException.
				Debug.Assert (iecEd != null);
				iecEd.Initialize (_editor, null, null,
					TEXT_DOCUMENT_PROVIDER,
					PELTELOR.ElreVia.IECTextEditor.MonitoringMode.Disabled,
					true/*multiLineModeOnly*/);
				// Each side is linked to the other before Reload, so that Reload can reach the
				// implementation's document.
				_editor.Initialize (iecEd);
				_iecEd = iecEd;
				_iecEd.Reload ();

				// The events are only attached when the editor implements IIECTextEditor7.
				// Otherwise TextChanged, KeyDown and KeyUp of this control never fire.
				if (_iecEd is IIECTextEditor7)
				{
					((IIECTextEditor7)_iecEd).TextChanged += OnTextChanged;
					((IIECTextEditor7)_iecEd).KeyUp += OnSTSnippetControlKeyUp;
                    ((IIECTextEditor7)_iecEd).KeyDown += OnSTSnippetControlKeyDown;
				}
			}

			// The designer setup runs after the editor exists but before its control is added
			// below.
			InitializeComponent();

			// Make sure Control fills complete area of STSnippetControl
			_iecEd.Control.Dock = DockStyle.Fill;
			_iecEd.Control.SetBounds(20, 0, _iecEd.Control.Bounds.Width, _iecEd.Control.Bounds.Height);
			_iecEd.Control.Padding = new Padding(1);
			_iecEd.Control.BackColor = Color.Black;
			this.Controls.Add(_iecEd.Control);

			this.PerformLayout();

			// Make sure scrollbar is shown when needed
			this.AutoScroll = true;
		}

		/// <summary>
		/// Pratical Focus function to make sure the ST editor is getting the focus.
		/// </summary>
		internal new void Focus()
		{
			// Focus goes to the text area of the inner SynEdControl. Any other child layout falls
			// back to focusing this control itself.
			if (_iecEd != null &&         // If ST Editor exists
				_iecEd.Control.Controls[0] is PELTELOR.ElreVia.Controls.Controls.SynEdControl) // If 1st control is SynEdControl
			{
				PELTELOR.ElreVia.Controls.Controls.SynEdControl sc = ((PELTELOR.ElreVia.Controls.Controls.SynEdControl) _iecEd.Control.Controls[0]);
				sc.TextArea.Focus();
			}
			else
				base.Focus();
		}

		/// <summary>
		/// Getter for IECTextEditor
		/// </summary>
		internal PELTELOR.ElreVia.IECTextEditor.IIECTextEditor Editor
		{
			get { return _iecEd; }
		}

		/// <summary>
		/// Function to set the current online state
		/// </summary>
		/// <param name="onlineState"></param>
		public void SetOnlineState(OnlineState onlineState)
		{
			// The online state is only passed on when the editor supports IHasOnlineMode.
			if (_iecEd is IHasOnlineMode)
			{
				((IHasOnlineMode) _iecEd).OnlineState = onlineState;
				// Read-only is only set when there is an instance path. Nothing in this class ever
				// sets ReadOnly back to false.
				if (onlineState.InstancePath != null)
				{
					// Set ST editor as readonly in online mode
					if (_iecEd is PELTELOR.ElreVia.IECTextEditor.IIECTextEditor2)
					{
						((PELTELOR.ElreVia.IECTextEditor.IIECTextEditor2)_iecEd).ReadOnly = true;
					}
				}
			}
		}

		/// <summary>
		/// Function to check if an event-handler is already registered (needed for Textchanged event since the added EventHandler can be removed again).
		/// </summary>
		public bool IsEventHandlerRegistered(System.Delegate prospectiveHandler)
		{

			// DeclaredOnly limits the search to events declared on this class (TextChanged,
			// KeyDown, KeyUp), not the inherited Control events.
			System.Reflection.EventInfo[] eventInfo = GetType().GetEvents(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (eventInfo != null)
			{
				if (eventInfo.Length > 0)
				{
					foreach (EventInfo info in eventInfo)
					{
						// Field-like events keep their delegate in a private field with the
						// event's name, so the field is looked up by that name.
						FieldInfo fieldInfo = GetType().GetField(info.Name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy);
						if (fieldInfo != null)
						{
							Delegate del = (Delegate)fieldInfo.GetValue(this);
							if (del != null)
							{
								// Execute all callbacks
								Delegate[] delegates = del.GetInvocationList();

								foreach (Delegate existingHandler in delegates)
								{
									// Delegate equality compares target and method, so a
									// separately created delegate for the same method on the same
									// object also matches.
									if (existingHandler == prospectiveHandler)
										return true;
								}
							}
						}
					}
				}
			}

			// This is also reached when none of the events has any handler attached.
			return false;
		}


		#endregion

		#region EventHandling

		/// <summary>
		/// Handles the Event from the Editor's KeyDown-Event and fires it again since it's nested in the IECTextEditor!
		/// </summary>
		private void OnSTSnippetControlKeyDown(object sender, KeyEventArgs e)
		{
			OnKeyDown(sender, e);
		}

		/// <summary>
		/// Handles the Event from the Editor's KeyUp-Event and fires it again since it's nested in the IECTextEditor!
		/// </summary>
		private void OnSTSnippetControlKeyUp(object sender, KeyEventArgs e)
		{
			OnKeyUp(sender, e);
		}

        private void OnKeyDown(Object sender, KeyEventArgs e)
        {
            if (KeyDown != null)
                KeyDown(this, e);
        }

		private void OnKeyUp(Object sender, KeyEventArgs e)
		{
			if (KeyUp != null)
				KeyUp (this, e);
		}

		/// <summary>
		/// Funciton that's executed after a text-content-change
		/// </summary>
		private void OnTextChanged(object sender, System.EventArgs e)
		{
			if (TextChanged != null)
				TextChanged (this, e);
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// Getter for preferred size of Control.
		/// </summary>
		internal System.Drawing.Size PreferredSize
		{
			get
			{
				// Size.Empty is returned when there is no editor or its first child is not a
				// SynEdControl.
				if (_iecEd != null &&                               // If ST Editor exists
					_iecEd.Control.Controls.Count > 0 &&            // If ST Editor contains controls
					_iecEd.Control.Controls[0] is PELTELOR.ElreVia.Controls.Controls.SynEdControl) // If 1st control is SynEdControl
				{
					PELTELOR.ElreVia.Controls.Controls.SynEdControl sc = ((PELTELOR.ElreVia.Controls.Controls.SynEdControl) _iecEd.Control.Controls[0]);
					return sc.Size;
				}
				else
					return Size.Empty;
			}
		}

		/// <summary>
		/// Accessor to the text content of IECTextEditor
		/// </summary>
		public String STContent
		{
			// This reads the current implementation, so after UpdateImplementation it returns the
			// new object's text.
			get { return _editor.Implementation.TextDocument.Text; }
		}

		/// <summary>
		/// Selection of ST content
		/// </summary>
		/// <param name="nSelectionStart"></param>
		/// <param name="nSelectionLength"></param>
		internal void Select(int nSelectionStart, int nSelectionLength)
		{
			if (_iecEd != null &&                         // If ST Editor exists
				_editor != null)
			{
				// Select must be called in this strange way because of 
				// PELTELOR-internal position handling with lines and characters
				int nLine = _editor.Implementation.TextDocument.FindLineByOffset(nSelectionStart);
				// The editor addresses a position as a line id plus an offset within that line,
				// not as an absolute offset.
				long nPosition = _editor.Implementation.TextDocument.GetLineId(nLine);
				int nStartLine = _editor.Implementation.TextDocument.GetLineStartOffset(nLine);
				short nOffset = -1;
				// The in-line offset must fit a short, or the selection is silently skipped.
				// Example: start 130 with the line starting at 100 gives offset 30.
				if (Int16.TryParse((nSelectionStart - nStartLine).ToString(), out nOffset))
				{
					// Combines the line id with the in-line offset into the single long that the
					// editor's Select expects.
					long remotePosition = PositionHelper.CombinePosition(nPosition, nOffset);
					_iecEd.Select(remotePosition, nSelectionLength);
				}
			}
		}

		/// <summary>
		/// Gets the line of the STEditor by the given offset
		/// </summary>
		/// <param name="nOffset">The offset</param>
		/// <returns>The corresponding line</returns>
		internal int GetLineByOffset(int nOffset)
		{
			if (_editor != null)
				return _editor.Implementation.TextDocument.FindLineByOffset(nOffset);
			// -1 means no snippet editor is present.
			return -1;
		}

		/// <summary>
		/// Gets the offset of a line by the given line and an offset
		/// </summary>
		/// <param name="nLine">The line</param>
		/// <param name="nOffset">The offset</param>
		/// <returns>The corresponding offset of the given parameters</returns>
		internal short GetLineOffsetByLine(int nLine, short nOffset)
		{
			if (_editor != null)
			{
				int nStartLine = _editor.Implementation.TextDocument.GetLineStartOffset(nLine);
				short nRetOffset = -1;
				// On overflow TryParse sets the result to 0, so 0 is returned rather than -1.
				// Example: offset 45 with the line starting at 40 gives 5.
				Int16.TryParse((nOffset - nStartLine).ToString(), out nRetOffset);
				return nRetOffset;
			}
			return -1;
		}

		/// <summary>
		/// Updates the implementation of the used STSnippetEditor
		/// </summary>
		/// <param name="implObj"></param>
		internal void UpdateImplementation(ISTImplementationObject implObj)
		{
			if (_editor != null)
			{
				_editor.UpdateImplementation(implObj);
				// The text editor is reloaded so that it shows the document of the new
				// implementation.
				_iecEd.Reload();
			}
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Dispose managed resources.
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			// Only dispose if new events are supported!
			if (_iecEd is IIECTextEditor7)
			{
				((IIECTextEditor7)_iecEd).TextChanged -= OnTextChanged;
				((IIECTextEditor7)_iecEd).KeyUp -= OnSTSnippetControlKeyUp;
                ((IIECTextEditor7)_iecEd).KeyDown -= OnSTSnippetControlKeyDown;
			}

			// The handlers are detached above under the same IIECTextEditor7 check used to attach
			// them, so the editor holds no references to this control.
			base.Dispose (disposing);
		}

		#endregion

		#region Windows Form Designer generated code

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
