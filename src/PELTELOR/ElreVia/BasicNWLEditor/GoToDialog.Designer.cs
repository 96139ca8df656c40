namespace PELTELOR.ElreVia.BasicNWLEditor
{
	public partial class GoToDialog : System.Windows.Forms.Form
	{
		private int _nMaxNetworkNum = 1;
		private PELTELOR.ElreVia.Utilities.LDictionary<string, int> _networkLabels;

		public GoToDialog(int nMaxNetworkNum, PELTELOR.ElreVia.Utilities.LDictionary<string, int> networkLabels)
		{
			_nMaxNetworkNum = nMaxNetworkNum;
			_networkLabels = networkLabels;
			PELTELOR.ElreVia.Utilities.LList<string> networks = new PELTELOR.ElreVia.Utilities.LList<string>(networkLabels.Keys);
			
			InitializeComponent();
			
			_labelNetwork.Text = string.Format(PELTELOR.ElreVia.NWLEditor.Strings.GoToNetworkNumberOrLabel, _nMaxNetworkNum);
			_comboBoxNetworks.Items.AddRange(networks.ToArray());
		}

		public string TargetNetwork
		{
			get
			{
				return _comboBoxNetworks.Text;
			}
		}
		
		private void OnTextChanged(object sender, System.EventArgs e)
		{
			string sError = null;
			
			// check whether the TargetNetwork is a label or a positive number to a max of _nMaxNetworkNum
			int nNetworkNum = -1;
			if (!_networkLabels.TryGetValue(_comboBoxNetworks.Text, out nNetworkNum))
			{
				if (int.TryParse(_comboBoxNetworks.Text, out nNetworkNum))
				{
					if (nNetworkNum > _nMaxNetworkNum || nNetworkNum < 1)
					{
						sError = string.Format(PELTELOR.ElreVia.NWLEditor.Strings.GoToNetwork_NetworkNumberOutOfRange, _nMaxNetworkNum);
					}
				}
				else
				{
					sError = PELTELOR.ElreVia.NWLEditor.Strings.GoToNetwork_InvalidNetworkNumberOrLabel;
				}
			}
			
			if (sError == null)
			{
				_errorProvider.SetError(_comboBoxNetworks, null);
				_btnOK.Enabled = true;
			}
			else
			{
				_errorProvider.SetError(_comboBoxNetworks, sError);
				_btnOK.Enabled = false;
			}
		}
	}
}
