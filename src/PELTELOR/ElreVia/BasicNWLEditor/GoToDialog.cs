/*
 * Designer half of the go-to dialog: it creates the label, OK and Cancel buttons, error provider
 * and network combo box that the other partial half fills and validates. Typing in the combo box
 * raises OnTextChanged, which enables OK only for a known label or a number from 1 to the maximum.
 */
namespace PELTELOR.ElreVia.BasicNWLEditor
{
	partial class GoToDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label _labelNetwork;
		private System.Windows.Forms.Button _btnOK;
		private System.Windows.Forms.Button _btnCancel;
		private System.Windows.Forms.ErrorProvider _errorProvider;
		private System.Windows.Forms.ComboBox _comboBoxNetworks;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The container is created in InitializeComponent and owns the error provider, so
			// disposing it also releases that provider.
			if (disposing && (components != null))
			{
				components.Dispose();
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GoToDialog));
			this._labelNetwork = new System.Windows.Forms.Label();
			this._btnOK = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this._comboBoxNetworks = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// _labelNetwork
			// 
			resources.ApplyResources(this._labelNetwork, "_labelNetwork");
			this._labelNetwork.Name = "_labelNetwork";
			// 
			// _btnOK
			// 
			this._btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._btnOK, "_btnOK");
			this._btnOK.Name = "_btnOK";
			this._btnOK.UseVisualStyleBackColor = true;
			// 
			// _btnCancel
			// 
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._btnCancel, "_btnCancel");
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.UseVisualStyleBackColor = true;
			// 
			// _errorProvider
			// 
			this._errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this._errorProvider.ContainerControl = this;
			// 
			// _comboBoxNetworks
			// 
			this._comboBoxNetworks.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this._comboBoxNetworks.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this._comboBoxNetworks.Cursor = System.Windows.Forms.Cursors.Arrow;
			this._comboBoxNetworks.FormattingEnabled = true;
			resources.ApplyResources(this._comboBoxNetworks, "_comboBoxNetworks");
			this._comboBoxNetworks.Name = "_comboBoxNetworks";
			this._comboBoxNetworks.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// GoToDialog
			// 
			this.AcceptButton = this._btnOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._btnCancel;
			this.Controls.Add(this._comboBoxNetworks);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnOK);
			this.Controls.Add(this._labelNetwork);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GoToDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
