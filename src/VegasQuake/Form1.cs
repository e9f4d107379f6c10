/*
 * Shows the add-in's settings dialog. The constructor points VegasQuake.Options at options.xml in
 * the add-in folder, fills the mode list from VegasQuake.QuakeModes and sets each control from its
 * saved string or from a default. The OK handler writes every value back under the same keys and
 * then runs VegasQuake.Quake with them, so the next dialog opens with what this one last saved.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace VegasQuake
{
	/// <summary>
	/// The add-in's one screen: it opens with the settings kept in VegasQuake.Options, and OK saves
	/// them and runs VegasQuake.Quake with them.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelMode;
		private System.Windows.Forms.ComboBox comboBoxMode;
		private System.Windows.Forms.Label labelAmount;
		private System.Windows.Forms.NumericUpDown numericUpDownAmount;
		private System.Windows.Forms.CheckBox checkBoxLinkTracks;
		private System.Windows.Forms.CheckBox checkBoxSupersampling;
		private System.Windows.Forms.NumericUpDown numericUpDownSupersampling;
		private System.Windows.Forms.CheckBox checkBoxMotionBlur;
		private System.Windows.Forms.NumericUpDown numericUpDownMotionBlur;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public Form1()
		{
			// Runs before SetFlatStyleSystem, so the controls are already on the form when it is
			// passed in.
			InitializeComponent();
			VegasQuake.SetFlatStyleSystem(this);

			// The options file lies in the add-in's folder, not in the current directory.
			VegasQuake.Options.Path = Path.Combine(VegasQuake.startPath, "options.xml");

			// With no saved mode, the default is the first mode's short name, so a fresh options
			// file opens on the first entry.
			string modeName = VegasQuake.Options.Load("Mode", ((QuakeMode)VegasQuake.QuakeModes[0]).ShortName);
			// Items are added in QuakeModes order, so combo index i names QuakeModes[i], which the
			// OK handler relies on.
			foreach (QuakeMode mode in VegasQuake.QuakeModes)
			{
				comboBoxMode.Items.Add(mode.LongName);
				if (mode.ShortName == modeName) comboBoxMode.SelectedIndex = comboBoxMode.Items.Count - 1;
			}

			// A NumericUpDown throws if it is set outside its range. Amount runs from 1 to the
			// default maximum of 100, Supersampling from 1 to 8 and Motion blur from 0 to 1000,
			// and the defaults 10, 4 and 500 fall inside them.
			numericUpDownAmount.Value = Decimal.Parse(VegasQuake.Options.Load("Amount", "10"));
			checkBoxLinkTracks.Checked = Boolean.Parse(VegasQuake.Options.Load("LinkTracks", "False"));
			checkBoxSupersampling.Checked = Boolean.Parse(VegasQuake.Options.Load("Supersampling", "False"));
			numericUpDownSupersampling.Value = Decimal.Parse(VegasQuake.Options.Load("SupersamplingValue", "4"));
			checkBoxMotionBlur.Checked = Boolean.Parse(VegasQuake.Options.Load("MotionBlur", "False"));
			numericUpDownMotionBlur.Value = Decimal.Parse(VegasQuake.Options.Load("MotionBlurValue", "500"));
		}

		private void InitializeComponent()
		{
			this.labelMode = new System.Windows.Forms.Label();
			this.comboBoxMode = new System.Windows.Forms.ComboBox();
			this.labelAmount = new System.Windows.Forms.Label();
			this.numericUpDownAmount = new System.Windows.Forms.NumericUpDown();
			this.checkBoxLinkTracks = new System.Windows.Forms.CheckBox();
			this.checkBoxSupersampling = new System.Windows.Forms.CheckBox();
			this.numericUpDownSupersampling = new System.Windows.Forms.NumericUpDown();
			this.checkBoxMotionBlur = new System.Windows.Forms.CheckBox();
			this.numericUpDownMotionBlur = new System.Windows.Forms.NumericUpDown();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();

			// labelMode
			this.labelMode.Location = new System.Drawing.Point(12, 15);
			this.labelMode.Size = new System.Drawing.Size(100, 20);
			this.labelMode.Text = "Mode:";

			// comboBoxMode
			this.comboBoxMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxMode.Location = new System.Drawing.Point(120, 12);
			this.comboBoxMode.Size = new System.Drawing.Size(150, 21);

			// labelAmount
			this.labelAmount.Location = new System.Drawing.Point(12, 44);
			this.labelAmount.Size = new System.Drawing.Size(100, 20);
			this.labelAmount.Text = "Amount:";

			// numericUpDownAmount
			this.numericUpDownAmount.Location = new System.Drawing.Point(120, 42);
			this.numericUpDownAmount.Minimum = 1;
			this.numericUpDownAmount.Size = new System.Drawing.Size(70, 20);

			// checkBoxLinkTracks
			this.checkBoxLinkTracks.Location = new System.Drawing.Point(12, 70);
			this.checkBoxLinkTracks.Size = new System.Drawing.Size(200, 22);
			this.checkBoxLinkTracks.Text = "Link tracks";

			// checkBoxSupersampling
			this.checkBoxSupersampling.Location = new System.Drawing.Point(12, 98);
			this.checkBoxSupersampling.Size = new System.Drawing.Size(105, 22);
			this.checkBoxSupersampling.Text = "Supersampling";

			// numericUpDownSupersampling
			this.numericUpDownSupersampling.Location = new System.Drawing.Point(120, 98);
			this.numericUpDownSupersampling.Maximum = 8;
			this.numericUpDownSupersampling.Minimum = 1;
			this.numericUpDownSupersampling.Size = new System.Drawing.Size(70, 20);

			// checkBoxMotionBlur
			this.checkBoxMotionBlur.Location = new System.Drawing.Point(12, 126);
			this.checkBoxMotionBlur.Size = new System.Drawing.Size(105, 22);
			this.checkBoxMotionBlur.Text = "Motion blur";

			// numericUpDownMotionBlur
			this.numericUpDownMotionBlur.Location = new System.Drawing.Point(120, 126);
			this.numericUpDownMotionBlur.Maximum = 1000;
			this.numericUpDownMotionBlur.Size = new System.Drawing.Size(70, 20);

			// buttonOK
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(114, 162);
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);

			// buttonCancel
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(195, 162);
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.Text = "Cancel";

			// Form1
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(282, 197);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.labelMode, this.comboBoxMode, this.labelAmount, this.numericUpDownAmount, this.checkBoxLinkTracks,
				this.checkBoxSupersampling, this.numericUpDownSupersampling, this.checkBoxMotionBlur, this.numericUpDownMotionBlur,
				this.buttonOK, this.buttonCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = VegasQuake.appName;
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			QuakeMode mode = (QuakeMode)VegasQuake.QuakeModes[comboBoxMode.SelectedIndex];

			// The short name is saved rather than the long name shown in the list, because the
			// constructor matches the saved text against ShortName.
			VegasQuake.Options.Save("Mode", mode.ShortName);
			// Values are written with ToString and read back with Parse in the constructor, both
			// in the current culture.
			VegasQuake.Options.Save("Amount", numericUpDownAmount.Value.ToString());
			VegasQuake.Options.Save("LinkTracks", checkBoxLinkTracks.Checked.ToString());
			VegasQuake.Options.Save("Supersampling", checkBoxSupersampling.Checked.ToString());
			VegasQuake.Options.Save("SupersamplingValue", numericUpDownSupersampling.Value.ToString());
			VegasQuake.Options.Save("MotionBlur", checkBoxMotionBlur.Checked.ToString());
			VegasQuake.Options.Save("MotionBlurValue", numericUpDownMotionBlur.Value.ToString());

			// Quake reads SetToBypass nowhere, so the dialog has no control for it.
			VegasQuake.Quake((int)numericUpDownAmount.Value, checkBoxLinkTracks.Checked, mode, checkBoxSupersampling.Checked,
				(int)numericUpDownSupersampling.Value, checkBoxMotionBlur.Checked, (double)numericUpDownMotionBlur.Value, false);
		}
	}
}
