/*
 * Lets the user choose among HID ports handed in by the caller. On load, only ports with a device
 * XML config are listed, and all of them are ticked. OK rewrites the caller's own list in place
 * with the ticked ports, so the caller reads that list back after the dialog closes. Details opens
 * a device-info dialog for the selected port, and the OK button follows whether anything is
 * ticked.
 */
using garnoTra.BLL;
using garnoTra.Controls;
using garnoTra.Protocol;
using garnoTra.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace garnoTra.Dialogs
{
	public class DlgNewlyDevice : Form
	{
		/// <summary>
		/// Held by reference, not copied: Bind reads it, and btnOK_Click clears and refills it.
		/// </summary>
		private List<JSHIDPort> m_lstPorts;

		private IContainer components;

		private Button btnOK;

		private Button btnCancel;

		private Button btnDetails;

		private MyCheckListBox checkedListBox1;

		public DlgNewlyDevice()
		{
			InitializeComponent();
			Text = Resources.DlgNewlyDeviceText;
		}

		public DlgNewlyDevice(List<JSHIDPort> lstPorts)
		{
			m_lstPorts = lstPorts;
			InitializeComponent();
			Text = Resources.DlgNewlyDeviceText;
		}

		private void Bind()
		{
			checkedListBox1.Items.Clear();
			foreach (JSHIDPort oPort in m_lstPorts)
			{
				// Looked up first by the garnoTra.Device name, then in the device folder under the
				// startup path. Ports with neither are not listed.
				DeviceConfig oConfig = DeviceConfig.FromFile("garnoTra.Device." + oPort.DeviceName + ".xml");
				if (oConfig == null)
				{
					oConfig = DeviceConfig.FromFile(Application.StartupPath + "\\device\\" + oPort.DeviceName + ".xml");
				}
				if (oConfig != null)
				{
					checkedListBox1.Items.Add(oPort);
					checkedListBox1.SetItemChecked(checkedListBox1.Items.Count - 1, true);
				}
			}
			// Moving the selection to index 0 raises SelectedIndexChanged, which enables Details.
			if (m_lstPorts.Count > 0)
			{
				if (checkedListBox1.Items.Count > 0)
				{
					checkedListBox1.SelectedIndex = 0;
				}
				else
				{
					checkedListBox1.SelectedIndex = -1;
				}
			}
			else
			{
				checkedListBox1.SelectedIndex = -1;
			}
		}

		private void DlgNewlyDevice_Load(object sender, EventArgs e)
		{
			Bind();
		}

		private void btnDetails_Click(object sender, EventArgs e)
		{
			JSHIDPort oPort = checkedListBox1.SelectedItem as JSHIDPort;
			if (oPort == null)
			{
				return;
			}
			DlgDeviceInfo oDlg = new DlgDeviceInfo();
			oDlg.SerialNumber = oPort.SerialNumber;
			oDlg.Description = oPort.DeviceDesc;
			DeviceConfig oConfig = DeviceConfig.FromFile("garnoTra.Device." + oPort.DeviceName + ".xml");
			if (oConfig == null)
			{
				oConfig = DeviceConfig.FromFile(Application.StartupPath + "\\device\\" + oPort.DeviceName + ".xml");
				if (oConfig == null)
				{
					oDlg.Dispose();
					return;
				}
				// The config came from the device folder, so the picture is loaded as a file from
				// that folder. A config found by resource name uses a resource name for the
				// picture instead.
				oDlg.PictureName = Application.StartupPath + "\\device\\" + oConfig.PicPath;
			}
			else
			{
				oDlg.PictureNameByRes = "garnoTra.Device." + oConfig.PicPath;
			}
			oDlg.DeviceName = oConfig.Name;
			// Replaces the port's DeviceDesc set above, so the config's description is the one
			// shown.
			oDlg.Description = oConfig.Description;
			oDlg.ShowDialog(this);
			oDlg.Dispose();
		}

		private void checkedListBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			btnDetails.Enabled = checkedListBox1.SelectedIndex != -1;
		}

		private void checkedListBox1_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// The ticks as they will be once this change is made.
			int nChecked = checkedListBox1.CheckedItems.Count + (e.NewValue == CheckState.Checked ? 1 : 0) - (e.CurrentValue == CheckState.Checked ? 1 : 0);
			// Example: with one item ticked, unticking it gives 1 + 0 - 1 = 0, which disables OK.
			btnOK.Enabled = (nChecked != 0);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// With nothing ticked, the caller's list is left empty.
			m_lstPorts.Clear();
			if (checkedListBox1.CheckedItems.Count != 0)
			{
				foreach (JSHIDPort oPort in checkedListBox1.CheckedItems)
				{
					// Ports are added in list order, not in the order they were ticked.
					m_lstPorts.Add(oPort);
				}
				DialogResult = DialogResult.OK;
			}
		}

		private void checkedListBox1_MouseClick(object sender, MouseEventArgs e)
		{
			// Re-reads the count after the click, once CheckedItems has taken the change.
			btnOK.Enabled = (checkedListBox1.CheckedItems.Count != 0);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DlgNewlyDevice));
			btnOK = new Button();
			btnCancel = new Button();
			btnDetails = new Button();
			checkedListBox1 = new MyCheckListBox();
			SuspendLayout();
			btnOK.DialogResult = DialogResult.OK;
			resources.ApplyResources(btnOK, "btnOK");
			btnOK.Name = "btnOK";
			btnOK.UseVisualStyleBackColor = true;
			btnOK.Click += new EventHandler(btnOK_Click);
			btnCancel.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(btnCancel, "btnCancel");
			btnCancel.Name = "btnCancel";
			btnCancel.UseVisualStyleBackColor = true;
			resources.ApplyResources(btnDetails, "btnDetails");
			btnDetails.Name = "btnDetails";
			btnDetails.UseVisualStyleBackColor = true;
			btnDetails.Click += new EventHandler(btnDetails_Click);
			checkedListBox1.FormattingEnabled = true;
			resources.ApplyResources(checkedListBox1, "checkedListBox1");
			checkedListBox1.Name = "checkedListBox1";
			checkedListBox1.SelectedIndexChanged += new EventHandler(checkedListBox1_SelectedIndexChanged);
			checkedListBox1.ItemCheck += new ItemCheckEventHandler(checkedListBox1_ItemCheck);
			checkedListBox1.MouseClick += new MouseEventHandler(checkedListBox1_MouseClick);
			AcceptButton = btnOK;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			Controls.Add(checkedListBox1);
			Controls.Add(btnDetails);
			Controls.Add(btnCancel);
			Controls.Add(btnOK);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DlgNewlyDevice";
			Load += new EventHandler(DlgNewlyDevice_Load);
			ResumeLayout(false);
		}
	}
}
