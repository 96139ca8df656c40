/*
 * A dialog that shows the declaration and implementation language-model text of a network
 * implementation object in two read-only boxes. It can be fed in two ways.
 * Initialize(INWLImplementationObject) only stores the object, and UpdateContents builds the text
 * at load and again on each toggle of the check box. Initialize(string, string) writes the text
 * straight into the boxes, and it survives because UpdateContents returns early when no object is
 * stored. The close button is both the CancelButton and has DialogResult Cancel, so Escape also
 * closes the dialog. The save button writes the text of both boxes to a file.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.NWLEditor
{
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_fbd_ld_il_element_network.htm")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/f_fbd_ld_il_editor.htm")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.Editor.chm::/Network.htm")]
	public class LanguageModelDialog : Form {
		#region Fields

		private System.Windows.Forms.Label _declarationsLabel;
		private System.Windows.Forms.TextBox _declarationsTextBox;
		private System.Windows.Forms.Label _implementationLabel;
		private System.Windows.Forms.TextBox _implementationTextBox;
		private System.Windows.Forms.Button _closeButton;
		/// <summary>
		/// Starts checked in the designer, so the first fill at load uses the structured mode;
		/// every toggle rebuilds both boxes.
		/// </summary>
		private System.Windows.Forms.CheckBox _structuredLanguageModelCheckBox;
		/// <summary>
		/// Set only by Initialize(INWLImplementationObject); read by every refresh and by the save
		/// button.
		/// </summary>
		private INWLImplementationObject _implObj;
		private System.Windows.Forms.Button _saveToFileButton;
		private System.ComponentModel.Container components = null;

		#endregion // Fields

		#region Construction

		public LanguageModelDialog() {
			InitializeComponent();
		}

		#endregion // Construction

		#region Initialization

		/// <summary>
		/// Initializes the dialog with the properties from the given <paramref name="implObj"/>.
		/// </summary>
		/// <param name="implObj">The implementation object to get the language model for.</param>
		public void Initialize(INWLImplementationObject implObj) {
			if (implObj == null) {
				throw new ArgumentNullException("implObj");
			}

			// Only stored here; no text is produced until OnLoad, so call this before the dialog
			// is shown.
			_implObj = implObj;
		}

		/// <summary>
		/// Initializes the dialog with the language model lines for declarations and implementation.
		/// </summary>
		/// <param name="stDeclarations">Language model lines for the network's declarations.</param>
		/// <param name="stImplementation">Language model lines for the network's implementation.</param>
		public void Initialize(string stDeclarations, string stImplementation) {
			if (stDeclarations == null) {
				throw new ArgumentNullException("stDeclarations");
			}
			if (stImplementation == null) {
				throw new ArgumentNullException("stImplementation");
			}

			// Shown at once; if an implementation object was also given, the load-time refresh
			// replaces this text.
			_declarationsTextBox.Text = stDeclarations;
			_implementationTextBox.Text = stImplementation;
		}

		#endregion // Initialization

		#region Overrides

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);

			// base.OnLoad runs first so Load handlers finish before the boxes are filled.
			UpdateContents();
		}

		#endregion // Overrides

		#region IDisposable Member

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion // IDisposable Member

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LanguageModelDialog));
			_declarationsLabel = new System.Windows.Forms.Label();
			_declarationsTextBox = new System.Windows.Forms.TextBox();
			_implementationLabel = new System.Windows.Forms.Label();
			_implementationTextBox = new System.Windows.Forms.TextBox();
			_closeButton = new System.Windows.Forms.Button();
			_structuredLanguageModelCheckBox = new System.Windows.Forms.CheckBox();
			_saveToFileButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _declarationsLabel
			// 
			resources.ApplyResources(this._declarationsLabel, "_declarationsLabel");
			this._declarationsLabel.Name = "_declarationsLabel";
			// 
			// _declarationsTextBox
			// 
			resources.ApplyResources(this._declarationsTextBox, "_declarationsTextBox");
			this._declarationsTextBox.Name = "_declarationsTextBox";
			this._declarationsTextBox.ReadOnly = true;
			// 
			// _implementationLabel
			// 
			resources.ApplyResources(this._implementationLabel, "_implementationLabel");
			this._implementationLabel.Name = "_implementationLabel";
			// 
			// _implementationTextBox
			// 
			resources.ApplyResources(this._implementationTextBox, "_implementationTextBox");
			this._implementationTextBox.Name = "_implementationTextBox";
			this._implementationTextBox.ReadOnly = true;
			// 
			// _closeButton
			// 
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._closeButton.Name = "_closeButton";
			// 
			// _structuredLanguageModelCheckBox
			// 
			resources.ApplyResources(this._structuredLanguageModelCheckBox, "_structuredLanguageModelCheckBox");
			this._structuredLanguageModelCheckBox.Checked = true;
			this._structuredLanguageModelCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this._structuredLanguageModelCheckBox.Name = "_structuredLanguageModelCheckBox";
			this._structuredLanguageModelCheckBox.UseVisualStyleBackColor = true;
			this._structuredLanguageModelCheckBox.CheckedChanged += new System.EventHandler(this._structuredLanguageModelCheckBox_CheckedChanged);
			// 
			// _saveToFileButton
			// 
			resources.ApplyResources(this._saveToFileButton, "_saveToFileButton");
			this._saveToFileButton.Name = "_saveToFileButton";
			this._saveToFileButton.UseVisualStyleBackColor = true;
			this._saveToFileButton.Click += new System.EventHandler(this._saveToFileButton_Click);
			// 
			// LanguageModelDialog
			// 
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._closeButton;
			this.Controls.Add(this._saveToFileButton);
			this.Controls.Add(this._structuredLanguageModelCheckBox);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this._implementationTextBox);
			this.Controls.Add(this._implementationLabel);
			this.Controls.Add(this._declarationsTextBox);
			this.Controls.Add(this._declarationsLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LanguageModelDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private void _structuredLanguageModelCheckBox_CheckedChanged(object sender, EventArgs e) {
			UpdateContents();
		}

		/// <summary>
		/// Fills both text boxes from _implObj according to the check box. Runs on load and on
		/// every toggle. Without an _implObj the text set through Initialize(string, string) is kept.
		/// </summary>
		private void UpdateContents() {
			if (_implObj == null) {
				return;
			}
			if (_structuredLanguageModelCheckBox.Checked) {
				if (_implObj is IStructuredLanguageModelSnippetProvider) {
					// One builder is shared by the declaration and implementation snippet calls.
					ILanguageModelBuilder builder = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder();
					Operator declarationsOperator;
					string stPrivalixDateAndTimeFormat;
					// The two out values are not used here; only the returned sequence is
					// displayed.
					ISequenceStatement declarationSnippet = ((IStructuredLanguageModelSnippetProvider)_implObj).GetStructuredDeclarationSnippet(builder, out declarationsOperator, out stPrivalixDateAndTimeFormat);
					if (declarationSnippet != null) {
						_declarationsTextBox.Text = declarationSnippet.ToString();
					} else {
						// A null snippet clears the box, so no text from the other mode stays
						// behind.
						_declarationsTextBox.Text = string.Empty;
					}

					ISequenceStatement implementationSnippet = ((IStructuredLanguageModelSnippetProvider)_implObj).GetStructuredImplementationSnippet(builder);
					if (implementationSnippet != null) {
						_implementationTextBox.Text = implementationSnippet.ToString();
					} else {
						_implementationTextBox.Text = string.Empty;
					}
				} else {
					// The message goes into the declarations box and the implementation box is
					// emptied.
					_declarationsTextBox.Text = "Structured language model provision not supported.";
					_implementationTextBox.Text = string.Empty;
				}
			} else if (_implObj is ILanguageModelSnippetProvider) {
				// The plain mode needs _implObj to implement ILanguageModelSnippetProvider.
				_declarationsTextBox.Text = ((ILanguageModelSnippetProvider)_implObj).GetDeclarationSnippet();
				_implementationTextBox.Text = ((ILanguageModelSnippetProvider)_implObj).GetImplementationSnippet();
			} else {
				_declarationsTextBox.Text = "Language model provision not supported.";
				_implementationTextBox.Text = string.Empty;
			}
		}

		private void _saveToFileButton_Click(object sender, EventArgs e) {
			// The path is the fixed folder C:\Temp\ plus the owner object's name plus ".txt"; the
			// content is the declarations, CRLF, then the implementation text.
			AuthFile.WriteAllText(@"C:\Temp\" + _implObj.OwnerObject.MetaObject.Name + ".txt", _declarationsTextBox.Text + "\r\n" + _implementationTextBox.Text);
		}
	}
}
