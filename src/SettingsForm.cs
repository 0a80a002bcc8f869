/*
 * Builds the Settings dialog entirely in code as a fixed-size form. AddRow stacks the option
 * controls in 30-pixel rows. OK and Cancel close the dialog with DialogResult OK or Cancel and are
 * also its Enter and Escape buttons.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OutlookExpressAddin
{
	public class SettingsForm : Form
	{
		internal TextBox textSpamTag;
		internal ComboBox comboQuarantineFolder;
		internal ComboBox comboSpamAction;
		internal CheckBox checkPurgeSpam;
		internal NumericUpDown numericPurgeSpamPeriod;
		internal CheckBox checkTrainSentEmailsAsClean;
		internal CheckBox checkStoreSentRecipientsToAllow;
		internal CheckBox checkHideToolbar;
		internal Button buttonOK;
		internal Button buttonCancel;

		public SettingsForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.textSpamTag = new TextBox();
			this.comboQuarantineFolder = new ComboBox();
			this.comboSpamAction = new ComboBox();
			this.checkPurgeSpam = new CheckBox();
			this.numericPurgeSpamPeriod = new NumericUpDown();
			this.checkTrainSentEmailsAsClean = new CheckBox();
			this.checkStoreSentRecipientsToAllow = new CheckBox();
			this.checkHideToolbar = new CheckBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.comboQuarantineFolder.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboSpamAction.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboSpamAction.Items.AddRange(new object[] { "Move to the quarantine folder", "Tag the subject and move", "Tag the subject only" });
			this.checkPurgeSpam.Text = "Purge spam";
			this.numericPurgeSpamPeriod.Maximum = 3650;
			this.checkTrainSentEmailsAsClean.Text = "Train sent e-mails as clean";
			this.checkStoreSentRecipientsToAllow.Text = "Store sent recipients to allow";
			this.checkHideToolbar.Text = "Hide toolbar";
			this.buttonOK.Text = "OK";
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(220, 250);
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(310, 250);
			AddRow("Spam tag", this.textSpamTag, 0);
			AddRow("Quarantine folder", this.comboQuarantineFolder, 1);
			AddRow("Action for spam", this.comboSpamAction, 2);
			AddRow(null, this.checkPurgeSpam, 3);
			AddRow("Purge after (days)", this.numericPurgeSpamPeriod, 4);
			AddRow(null, this.checkTrainSentEmailsAsClean, 5);
			AddRow(null, this.checkStoreSentRecipientsToAllow, 6);
			AddRow(null, this.checkHideToolbar, 7);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(400, 285);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Text = "Settings";
		}

		private void AddRow(string strLabel, Control control, int nRow)
		{
			// A labelled row puts the control at x=170, width 220, beside a 155-wide label. An
			// unlabelled row, used for check boxes, spans from x=10 with width 380. For example,
			// row 4 sits at y=130 and its label at y=133.
			control.Location = new Point(strLabel == null ? 10 : 170, 10 + 30 * nRow);
			control.Width = strLabel == null ? 380 : 220;
			this.Controls.Add(control);
			if(strLabel != null)
			{
				Label label = new Label();
				label.Text = strLabel;
				label.Location = new Point(10, 13 + 30 * nRow);
				label.Width = 155;
				this.Controls.Add(label);
			}
		}
	}
}
