/*
 * A property page that shows the license message and lets the user activate or deactivate the
 * typed key, or open offline activation. Every action calls the license manager, then
 * UpdateLicenseStatus, then UpdateData, so the message and the offline button match the new state.
 * The online calls run synchronously on the UI thread behind a wait window. OnConnect only stores
 * the renderer.
 */
using System;
using System.Windows.Forms;

namespace MultichannelAsioRenderer.GUI
{
	using System.Runtime.InteropServices;

	[ComVisible(true), Guid("35062085-C618-451D-AC4D-C74FB47D92C5")]
	public partial class LicenseForm : DirectShow.BaseClasses.BasePropertyPage
	{
		private MultichannelAsioRenderer audioRenderer;

		/// <summary>
		/// Shown only while ActivateLicense or DeactivateLicense runs.
		/// </summary>
		private readonly WaitWindow waitForm = new WaitWindow();

		public LicenseForm()
			: base()
		{
			InitializeComponent();

			// Reads only the license manager and not the renderer, so the page can fill itself
			// before OnConnect.
			UpdateData();
		}

		public void UpdateData()
		{
            licenseTextLabel.Text = AudioAdapter.Instance._LICENSEMANAGER.LicenseMessage;

			//offline activation only without a valid license or with a trial license
			offlineActivationButton.Enabled = (!AudioAdapter.Instance._LICENSEMANAGER.LicenseValid ||
				AudioAdapter.Instance._LICENSEMANAGER.LicenseType == LicenseFunctions.LicenseTypeEnum.Trial);
		}

		#region Overrides

		public override Sonic.HRESULT OnConnect(IntPtr pUnknown)
		{
            audioRenderer = (MultichannelAsioRenderer)Marshal.GetObjectForIUnknown(pUnknown);

			return Sonic.COMHelper.NOERROR;
		}
		#endregion


		private void buttonActivate_Click(object sender, EventArgs e)
		{
			String licenseKey = licenseKeyTextBox.Text;

			// An empty key is ignored silently, with no message.
			if (String.IsNullOrEmpty(licenseKey))
				return;

			waitForm.Show();

			LicenseFunctions.License result = AudioAdapter.Instance._LICENSEMANAGER.ActivateLicense(licenseKey);

			//update LicenseManager license data
			AudioAdapter.Instance._LICENSEMANAGER.UpdateLicenseStatus();
			UpdateData();

			waitForm.Close();
			// Brought to the front after the wait window closes, so the result box appears over
			// this page.
			BringToFront();

			if (result != null && result != null && result.success == true)            
                MessageBox.Show(this, "License activated successfully.");            
            else
                MessageBox.Show(this, "Error activating license.");            
		}

		private void buttonDeactivate_Click(object sender, EventArgs e)
		{
			String licenseKey = licenseKeyTextBox.Text;

			if (String.IsNullOrEmpty(licenseKey))
				return;

			// Deactivation is refused with a message unless the current license is valid.
			if (!AudioAdapter.Instance._LICENSEMANAGER.LicenseValid)
			{
				MessageBox.Show("No valid license to deactivate.");
				return;
			}

			waitForm.Show();

			LicenseFunctions.License result = AudioAdapter.Instance._LICENSEMANAGER.DeactivateLicense(licenseKey);

			//update LicenseManager license data
			AudioAdapter.Instance._LICENSEMANAGER.UpdateLicenseStatus();
			UpdateData();

			waitForm.Close();
			BringToFront();

            if (result != null && result != null && result.success == true)            
                MessageBox.Show(this, "License deactivated successfully.");            
            else
                MessageBox.Show(this, "Error deactivating license.");            
		}

		private void offlineActivationButton_Click(object sender, EventArgs e)
		{
			//open new offline activation form
			OfflineActivation offlineActivation = new OfflineActivation();
			// Blocks until the offline window closes, so the refresh below sees its outcome.
			offlineActivation.ShowDialog();

			//update LicenseManager license data
			AudioAdapter.Instance._LICENSEMANAGER.UpdateLicenseStatus();
			UpdateData();
		}
	}
}
