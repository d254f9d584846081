using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace garnoTra.Dialogs
{
	/// <summary>
	/// Shows a device's name, serial number, description and picture. The picture comes either
	/// from a file (PictureName) or from a resource embedded in this assembly (PictureNameByRes).
	/// </summary>
	public class DlgDeviceInfo : Form
	{
		private Label lblName;

		private Label lblSerial;

		private Label lblDescription;

		private TextBox tbName;

		private TextBox tbSerial;

		private TextBox tbDescription;

		private PictureBox picDevice;

		private Button btnClose;

		public DlgDeviceInfo()
		{
			InitializeComponent();
		}

		public string DeviceName
		{
			get { return tbName.Text; }
			set { tbName.Text = value; }
		}

		public string SerialNumber
		{
			get { return tbSerial.Text; }
			set { tbSerial.Text = value; }
		}

		public string Description
		{
			get { return tbDescription.Text; }
			set { tbDescription.Text = value; }
		}

		/// <summary>
		/// Path of an image file. A file that cannot be read shows the picture box's error image.
		/// </summary>
		public string PictureName
		{
			get { return picDevice.ImageLocation; }
			set { picDevice.ImageLocation = value; }
		}

		/// <summary>
		/// Manifest resource name, such as "garnoTra.Device.Charger.png". An unknown name leaves
		/// the picture empty.
		/// </summary>
		public string PictureNameByRes
		{
			set
			{
				// The stream stays open, as GDI+ reads from it for the image's lifetime.
				Stream oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(value);
				if (oStream != null)
				{
					picDevice.Image = Image.FromStream(oStream);
				}
			}
		}

		private void InitializeComponent()
		{
			lblName = new Label();
			lblSerial = new Label();
			lblDescription = new Label();
			tbName = new TextBox();
			tbSerial = new TextBox();
			tbDescription = new TextBox();
			picDevice = new PictureBox();
			btnClose = new Button();
			SuspendLayout();
			picDevice.Location = new Point(12, 12);
			picDevice.Size = new Size(160, 160);
			picDevice.SizeMode = PictureBoxSizeMode.Zoom;
			picDevice.BorderStyle = BorderStyle.FixedSingle;
			lblName.Location = new Point(184, 15);
			lblName.Size = new Size(90, 20);
			lblName.Text = "Device:";
			tbName.Location = new Point(280, 12);
			tbName.Size = new Size(200, 20);
			tbName.ReadOnly = true;
			tbName.TabIndex = 1;
			lblSerial.Location = new Point(184, 41);
			lblSerial.Size = new Size(90, 20);
			lblSerial.Text = "Serial number:";
			tbSerial.Location = new Point(280, 38);
			tbSerial.Size = new Size(200, 20);
			tbSerial.ReadOnly = true;
			tbSerial.TabIndex = 2;
			lblDescription.Location = new Point(184, 67);
			lblDescription.Size = new Size(90, 20);
			lblDescription.Text = "Description:";
			tbDescription.Location = new Point(184, 87);
			tbDescription.Size = new Size(296, 85);
			tbDescription.Multiline = true;
			tbDescription.ReadOnly = true;
			tbDescription.ScrollBars = ScrollBars.Vertical;
			tbDescription.TabIndex = 3;
			btnClose.DialogResult = DialogResult.Cancel;
			btnClose.Location = new Point(405, 184);
			btnClose.Size = new Size(75, 23);
			btnClose.Text = "Close";
			btnClose.TabIndex = 0;
			AcceptButton = btnClose;
			CancelButton = btnClose;
			ClientSize = new Size(492, 219);
			Controls.AddRange(new Control[] { picDevice, lblName, tbName, lblSerial, tbSerial, lblDescription, tbDescription, btnClose });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "DlgDeviceInfo";
			Text = "Device details";
			ResumeLayout(false);
		}
	}
}
