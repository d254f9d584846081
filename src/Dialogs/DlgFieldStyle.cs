/*
 * Lets the user edit a field's visibility, colour and line width: the constructor loads the
 * controls from the given style, the colour button opens a colour picker seeded with the current
 * colour, and the read-only properties hand the edited values back once the dialog closes.
 */
using garnoTra.BLL;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace garnoTra.Dialogs
{
	/// <summary>
	/// Edits one field's curve style. The given style is not changed here: on OK the caller copies
	/// FieldVisible, FieldColor and Thickness into it.
	/// </summary>
	public class DlgFieldStyle : Form
	{
		private Color m_Color;

		private CheckBox chkVisible;

		private Label lblColor;

		private Button btnColor;

		private Label lblThickness;

		private NumericUpDown nudThickness;

		private Button btnOK;

		private Button btnCancel;

		public DlgFieldStyle(FieldStyle oStyle)
		{
			InitializeComponent();
			chkVisible.Checked = oStyle.IsShow;
			m_Color = oStyle.Color;
			btnColor.BackColor = m_Color;
			// InitializeComponent must run first, since it sets the 1 to 20 range, and a Thick
			// outside it makes NumericUpDown throw.
			nudThickness.Value = oStyle.Thick;
		}

		public bool FieldVisible
		{
			get { return chkVisible.Checked; }
		}

		public Color FieldColor
		{
			get { return m_Color; }
		}

		/// <summary>
		/// The line width in pixels.
		/// </summary>
		public int Thickness
		{
			get { return (int)nudThickness.Value; }
		}

		private void btnColor_Click(object sender, EventArgs e)
		{
			using (ColorDialog dlgColor = new ColorDialog())
			{
				dlgColor.Color = m_Color;
				if (dlgColor.ShowDialog(this) == DialogResult.OK)
				{
					// Only OK replaces the colour; Cancel keeps the previous one.
					m_Color = dlgColor.Color;
					btnColor.BackColor = m_Color;
				}
			}
		}

		private void InitializeComponent()
		{
			chkVisible = new CheckBox();
			lblColor = new Label();
			btnColor = new Button();
			lblThickness = new Label();
			nudThickness = new NumericUpDown();
			btnOK = new Button();
			btnCancel = new Button();
			((ISupportInitialize)nudThickness).BeginInit();
			SuspendLayout();
			chkVisible.Location = new Point(12, 12);
			chkVisible.Size = new Size(200, 20);
			chkVisible.Text = "Visible";
			chkVisible.TabIndex = 0;
			lblColor.Location = new Point(12, 44);
			lblColor.Size = new Size(80, 20);
			lblColor.Text = "Colour:";
			btnColor.Location = new Point(100, 40);
			btnColor.Size = new Size(60, 23);
			btnColor.TabIndex = 1;
			btnColor.UseVisualStyleBackColor = false;
			btnColor.Click += new EventHandler(btnColor_Click);
			lblThickness.Location = new Point(12, 76);
			lblThickness.Size = new Size(80, 20);
			lblThickness.Text = "Line width:";
			nudThickness.Location = new Point(100, 74);
			nudThickness.Size = new Size(60, 20);
			nudThickness.Minimum = 1;
			nudThickness.Maximum = 20;
			nudThickness.TabIndex = 2;
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(56, 110);
			btnOK.Size = new Size(75, 23);
			btnOK.Text = "OK";
			btnOK.TabIndex = 3;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(137, 110);
			btnCancel.Size = new Size(75, 23);
			btnCancel.Text = "Cancel";
			btnCancel.TabIndex = 4;
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(224, 145);
			Controls.AddRange(new Control[] { chkVisible, lblColor, btnColor, lblThickness, nudThickness, btnOK, btnCancel });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "DlgFieldStyle";
			Text = "Field style";
			((ISupportInitialize)nudThickness).EndInit();
			ResumeLayout(false);
		}
	}
}
