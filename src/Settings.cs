/*
 * Keeps the program's options in a text file of key=value lines beside the executable and edits
 * them through a dialog. LoadSavedSettings reads the file into a dictionary and overwrites a field
 * only when its key is present and its text parses, so the field initializers act as defaults.
 * SaveSettings rewrites every field in one pass, using invariant-culture numbers so the file reads
 * back the same under any locale. Showing the dialog fills the controls from the fields, and OK
 * copies them back and calls SaveSettings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace SMSGadget
{
    /// <summary>
    /// The settings dialog. The main form keeps one instance, reads the public fields and shows the
    /// dialog again and again; the controls are refilled from the fields each time it becomes
    /// visible, OK copies them back and saves, Cancel changes nothing.
    /// </summary>
    public class Settings : Form
    {
        /// <summary>
        /// These initial values are the fallbacks: each Read helper receives the field's current
        /// value and returns it when the key is missing or unparseable.
        /// </summary>
        public bool setAutoDel = false;
        public bool setAutoReply = false;
        public string setAutoReplyMsg = "";
        public bool setAutoReplyUnicode = false;
        public bool setErrorcheck = false;
        public int setErrorCount = 10;
        public string setFontName = "Microsoft Sans Serif";
        /// <summary>
        /// Stored as decimal so that 8.25 is written as "8.25" and the numeric control can hold it
        /// without rounding.
        /// </summary>
        public decimal setFontSize = 8.25m;
        public string setLastSavedProjectFile = "";
        public bool setOpenLastSavedProject = false;
        public bool setLongSMS = false;
        public bool setUCS2 = false;
        public int setNumberOfSMS = 10;
        public int setPauseTime = 1;
        public int setRecvAfterSendingCount = 100;
        public int setSMSRetry = 1;
        public bool setPrifixcheck = false;
        public string setPrifixCode = "";
        /// <summary>
        /// An index into the combo's items, so 0 is Never, 1 is Ask and 2 is Always.
        /// </summary>
        public int setProjectSaveType = 1;
        public int setTryConnectionTimeout = 3000;

        /// <summary>
        /// Resolved once, from the application's base directory, so every user of that installation
        /// shares one file.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.txt");

        private CheckBox chkAutoDel;
        private CheckBox chkAutoReply;
        private CheckBox chkAutoReplyUnicode;
        private Label lblAutoReplyMsg;
        private TextBox txtAutoReplyMsg;
        private CheckBox chkErrorcheck;
        private NumericUpDown numErrorCount;
        private Label lblFont;
        private TextBox txtFontName;
        private NumericUpDown numFontSize;
        private CheckBox chkLongSMS;
        private CheckBox chkUCS2;
        private Label lblNumberOfSMS;
        private NumericUpDown numNumberOfSMS;
        private Label lblPauseTime;
        private NumericUpDown numPauseTime;
        private Label lblRecvAfterSendingCount;
        private NumericUpDown numRecvAfterSendingCount;
        private Label lblSMSRetry;
        private NumericUpDown numSMSRetry;
        private CheckBox chkPrifixcheck;
        private TextBox txtPrifixCode;
        private Label lblProjectSaveType;
        private ComboBox cboProjectSaveType;
        private CheckBox chkOpenLastSavedProject;
        private Label lblTryConnectionTimeout;
        private NumericUpDown numTryConnectionTimeout;
        private Button btnOK;
        private Button btnCancel;

        public Settings()
        {
            InitializeComponent();
        }

        public void LoadSavedSettings()
        {
            // With no file, every field keeps its current value and nothing is reported.
            if (!File.Exists(SettingsFile))
            {
                return;
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(SettingsFile))
            {
                // The split is at the first '=', so a value may itself contain '=':
                // "setAutoReplyMsg=a=b" gives key setAutoReplyMsg and value "a=b".
                int i = line.IndexOf('=');
                // A line with no '=', or one that starts with '=', is skipped.
                if (i > 0)
                {
                    // Only the key is trimmed, so leading and trailing spaces in a value are kept.
                    // With a repeated key, the last line wins.
                    values[line.Substring(0, i).Trim()] = line.Substring(i + 1);
                }
            }
            setAutoDel = ReadBool(values, "setAutoDel", setAutoDel);
            setAutoReply = ReadBool(values, "setAutoReply", setAutoReply);
            setAutoReplyMsg = ReadString(values, "setAutoReplyMsg", setAutoReplyMsg);
            setAutoReplyUnicode = ReadBool(values, "setAutoReplyUnicode", setAutoReplyUnicode);
            setErrorcheck = ReadBool(values, "setErrorcheck", setErrorcheck);
            setErrorCount = ReadInt(values, "setErrorCount", setErrorCount);
            setFontName = ReadString(values, "setFontName", setFontName);
            decimal size;
            string text;
            // There is no decimal helper, so the font size is parsed inline with the invariant
            // culture; "8.25" stays 8.25 even where the comma is the decimal separator.
            if (values.TryGetValue("setFontSize", out text) && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out size))
            {
                setFontSize = size;
            }
            setLastSavedProjectFile = ReadString(values, "setLastSavedProjectFile", setLastSavedProjectFile);
            setOpenLastSavedProject = ReadBool(values, "setOpenLastSavedProject", setOpenLastSavedProject);
            setLongSMS = ReadBool(values, "setLongSMS", setLongSMS);
            setUCS2 = ReadBool(values, "setUCS2", setUCS2);
            setNumberOfSMS = ReadInt(values, "setNumberOfSMS", setNumberOfSMS);
            setPauseTime = ReadInt(values, "setPauseTime", setPauseTime);
            setRecvAfterSendingCount = ReadInt(values, "setRecvAfterSendingCount", setRecvAfterSendingCount);
            setSMSRetry = ReadInt(values, "setSMSRetry", setSMSRetry);
            setPrifixcheck = ReadBool(values, "setPrifixcheck", setPrifixcheck);
            setPrifixCode = ReadString(values, "setPrifixCode", setPrifixCode);
            setProjectSaveType = ReadInt(values, "setProjectSaveType", setProjectSaveType);
            setTryConnectionTimeout = ReadInt(values, "setTryConnectionTimeout", setTryConnectionTimeout);
        }

        /// <summary>
        /// The whole file is replaced, so keys that are not listed here are dropped.
        /// </summary>
        public void SaveSettings()
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            // Booleans are concatenated as "True" or "False", which bool.TryParse in ReadBool
            // reads back.
            File.WriteAllLines(SettingsFile, new string[]
            {
                "setAutoDel=" + setAutoDel,
                "setAutoReply=" + setAutoReply,
                "setAutoReplyMsg=" + setAutoReplyMsg,
                "setAutoReplyUnicode=" + setAutoReplyUnicode,
                "setErrorcheck=" + setErrorcheck,
                "setErrorCount=" + setErrorCount.ToString(inv),
                "setFontName=" + setFontName,
                "setFontSize=" + setFontSize.ToString(inv),
                "setLastSavedProjectFile=" + setLastSavedProjectFile,
                "setOpenLastSavedProject=" + setOpenLastSavedProject,
                "setLongSMS=" + setLongSMS,
                "setUCS2=" + setUCS2,
                "setNumberOfSMS=" + setNumberOfSMS.ToString(inv),
                "setPauseTime=" + setPauseTime.ToString(inv),
                "setRecvAfterSendingCount=" + setRecvAfterSendingCount.ToString(inv),
                "setSMSRetry=" + setSMSRetry.ToString(inv),
                "setPrifixcheck=" + setPrifixcheck,
                "setPrifixCode=" + setPrifixCode,
                "setProjectSaveType=" + setProjectSaveType.ToString(inv),
                "setTryConnectionTimeout=" + setTryConnectionTimeout.ToString(inv)
            });
        }

        /// <summary>
        /// A key that is present with an empty value yields "", not the fallback.
        /// </summary>
        private static string ReadString(Dictionary<string, string> values, string name, string fallback)
        {
            string text;
            return values.TryGetValue(name, out text) ? text : fallback;
        }

        /// <summary>
        /// bool.TryParse ignores case and surrounding spaces; any other text falls back.
        /// </summary>
        private static bool ReadBool(Dictionary<string, string> values, string name, bool fallback)
        {
            string text;
            bool value;
            return values.TryGetValue(name, out text) && bool.TryParse(text, out value) ? value : fallback;
        }

        /// <summary>
        /// Text that does not parse, or that overflows an int (such as "99999999999"), returns the
        /// fallback.
        /// </summary>
        private static int ReadInt(Dictionary<string, string> values, string name, int fallback)
        {
            string text;
            int value;
            return values.TryGetValue(name, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        // Values from the file may lie outside a control's range; they are clamped for display.
        private static void SetNumber(NumericUpDown control, decimal value)
        {
            // Example: a file value of 0 for setErrorCount is shown as 1, the control's Minimum,
            // and pressing OK then stores 1.
            control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, value));
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // The controls are refilled on every show, so edits abandoned with Cancel are replaced
            // by the field values the next time the dialog opens.
            if (Visible)
            {
                chkAutoDel.Checked = setAutoDel;
                chkAutoReply.Checked = setAutoReply;
                txtAutoReplyMsg.Text = setAutoReplyMsg;
                chkAutoReplyUnicode.Checked = setAutoReplyUnicode;
                chkErrorcheck.Checked = setErrorcheck;
                SetNumber(numErrorCount, setErrorCount);
                txtFontName.Text = setFontName;
                SetNumber(numFontSize, setFontSize);
                chkOpenLastSavedProject.Checked = setOpenLastSavedProject;
                chkLongSMS.Checked = setLongSMS;
                chkUCS2.Checked = setUCS2;
                SetNumber(numNumberOfSMS, setNumberOfSMS);
                SetNumber(numPauseTime, setPauseTime);
                SetNumber(numRecvAfterSendingCount, setRecvAfterSendingCount);
                SetNumber(numSMSRetry, setSMSRetry);
                chkPrifixcheck.Checked = setPrifixcheck;
                txtPrifixCode.Text = setPrifixCode;
                // Setting SelectedIndex outside the three items would throw, so the stored value
                // is clamped first; 5 shows as Always and -1 shows as Never.
                cboProjectSaveType.SelectedIndex = Math.Max(0, Math.Min(2, setProjectSaveType));
                SetNumber(numTryConnectionTimeout, setTryConnectionTimeout);
            }
            // The base call raises VisibleChanged after the controls are filled, so handlers of
            // that event see the current values.
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// The button's DialogResult closes the dialog after this handler runs. Cancel has no
        /// handler, so the fields and the file stay unchanged.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            setAutoDel = chkAutoDel.Checked;
            setAutoReply = chkAutoReply.Checked;
            setAutoReplyMsg = txtAutoReplyMsg.Text;
            setAutoReplyUnicode = chkAutoReplyUnicode.Checked;
            setErrorcheck = chkErrorcheck.Checked;
            // Every numeric control except the font size has no decimal places, so the casts lose
            // nothing.
            setErrorCount = (int)numErrorCount.Value;
            // The font name and the prefix are trimmed, but the auto-reply message is kept exactly
            // as typed.
            setFontName = txtFontName.Text.Trim();
            setFontSize = numFontSize.Value;
            setOpenLastSavedProject = chkOpenLastSavedProject.Checked;
            setLongSMS = chkLongSMS.Checked;
            setUCS2 = chkUCS2.Checked;
            setNumberOfSMS = (int)numNumberOfSMS.Value;
            setPauseTime = (int)numPauseTime.Value;
            setRecvAfterSendingCount = (int)numRecvAfterSendingCount.Value;
            setSMSRetry = (int)numSMSRetry.Value;
            setPrifixcheck = chkPrifixcheck.Checked;
            setPrifixCode = txtPrifixCode.Text.Trim();
            // This is always 0 to 2, because OnVisibleChanged set an index before the dialog could
            // be used.
            setProjectSaveType = cboProjectSaveType.SelectedIndex;
            setTryConnectionTimeout = (int)numTryConnectionTimeout.Value;
            // setLastSavedProjectFile has no control, so it is saved again with whatever value it
            // already held.
            SaveSettings();
        }

        /// <summary>
        /// The Minimum and Maximum set here are the bounds that SetNumber clamps to and that OK can
        /// store; for example, retries run from 1 to 100 and the pause from 0 to 3600. AcceptButton
        /// and CancelButton link Enter and Escape to OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            chkAutoDel = new CheckBox();
            chkAutoReply = new CheckBox();
            chkAutoReplyUnicode = new CheckBox();
            lblAutoReplyMsg = new Label();
            txtAutoReplyMsg = new TextBox();
            chkErrorcheck = new CheckBox();
            numErrorCount = new NumericUpDown();
            lblFont = new Label();
            txtFontName = new TextBox();
            numFontSize = new NumericUpDown();
            chkLongSMS = new CheckBox();
            chkUCS2 = new CheckBox();
            lblNumberOfSMS = new Label();
            numNumberOfSMS = new NumericUpDown();
            lblPauseTime = new Label();
            numPauseTime = new NumericUpDown();
            lblRecvAfterSendingCount = new Label();
            numRecvAfterSendingCount = new NumericUpDown();
            lblSMSRetry = new Label();
            numSMSRetry = new NumericUpDown();
            chkPrifixcheck = new CheckBox();
            txtPrifixCode = new TextBox();
            lblProjectSaveType = new Label();
            cboProjectSaveType = new ComboBox();
            chkOpenLastSavedProject = new CheckBox();
            lblTryConnectionTimeout = new Label();
            numTryConnectionTimeout = new NumericUpDown();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();

            chkAutoDel.Name = "chkAutoDel";
            chkAutoDel.Text = "Delete received messages from the phone after reading";
            chkAutoDel.AutoSize = true;
            chkAutoDel.Location = new System.Drawing.Point(12, 12);

            chkAutoReply.Name = "chkAutoReply";
            chkAutoReply.Text = "Auto-reply to received messages";
            chkAutoReply.AutoSize = true;
            chkAutoReply.Location = new System.Drawing.Point(12, 40);

            chkAutoReplyUnicode.Name = "chkAutoReplyUnicode";
            chkAutoReplyUnicode.Text = "Reply in Unicode";
            chkAutoReplyUnicode.AutoSize = true;
            chkAutoReplyUnicode.Location = new System.Drawing.Point(260, 40);

            lblAutoReplyMsg.Name = "lblAutoReplyMsg";
            lblAutoReplyMsg.Text = "Auto-reply message:";
            lblAutoReplyMsg.AutoSize = true;
            lblAutoReplyMsg.Location = new System.Drawing.Point(12, 71);

            txtAutoReplyMsg.Name = "txtAutoReplyMsg";
            txtAutoReplyMsg.Location = new System.Drawing.Point(200, 68);
            txtAutoReplyMsg.Size = new System.Drawing.Size(250, 20);

            chkErrorcheck.Name = "chkErrorcheck";
            chkErrorcheck.Text = "Stop sending after this many errors:";
            chkErrorcheck.AutoSize = true;
            chkErrorcheck.Location = new System.Drawing.Point(12, 98);

            numErrorCount.Name = "numErrorCount";
            numErrorCount.Location = new System.Drawing.Point(260, 96);
            numErrorCount.Size = new System.Drawing.Size(80, 20);
            numErrorCount.Minimum = 1;
            numErrorCount.Maximum = 100000;

            lblFont.Name = "lblFont";
            lblFont.Text = "Message font and size:";
            lblFont.AutoSize = true;
            lblFont.Location = new System.Drawing.Point(12, 127);

            txtFontName.Name = "txtFontName";
            txtFontName.Location = new System.Drawing.Point(200, 124);
            txtFontName.Size = new System.Drawing.Size(170, 20);

            numFontSize.Name = "numFontSize";
            numFontSize.Location = new System.Drawing.Point(380, 124);
            numFontSize.Size = new System.Drawing.Size(70, 20);
            numFontSize.DecimalPlaces = 2;
            numFontSize.Increment = 0.25m;
            numFontSize.Minimum = 6;
            numFontSize.Maximum = 72;

            chkLongSMS.Name = "chkLongSMS";
            chkLongSMS.Text = "Long SMS (multi-part)";
            chkLongSMS.AutoSize = true;
            chkLongSMS.Location = new System.Drawing.Point(12, 154);

            chkUCS2.Name = "chkUCS2";
            chkUCS2.Text = "Unicode (UCS2) encoding";
            chkUCS2.AutoSize = true;
            chkUCS2.Location = new System.Drawing.Point(260, 154);

            lblNumberOfSMS.Name = "lblNumberOfSMS";
            lblNumberOfSMS.Text = "Messages between pauses:";
            lblNumberOfSMS.AutoSize = true;
            lblNumberOfSMS.Location = new System.Drawing.Point(12, 183);

            numNumberOfSMS.Name = "numNumberOfSMS";
            numNumberOfSMS.Location = new System.Drawing.Point(200, 180);
            numNumberOfSMS.Size = new System.Drawing.Size(80, 20);
            numNumberOfSMS.Minimum = 1;
            numNumberOfSMS.Maximum = 100000;

            lblPauseTime.Name = "lblPauseTime";
            lblPauseTime.Text = "Pause (seconds):";
            lblPauseTime.AutoSize = true;
            lblPauseTime.Location = new System.Drawing.Point(12, 211);

            numPauseTime.Name = "numPauseTime";
            numPauseTime.Location = new System.Drawing.Point(200, 208);
            numPauseTime.Size = new System.Drawing.Size(80, 20);
            numPauseTime.Minimum = 0;
            numPauseTime.Maximum = 3600;

            lblRecvAfterSendingCount.Name = "lblRecvAfterSendingCount";
            lblRecvAfterSendingCount.Text = "Read inbox after sending:";
            lblRecvAfterSendingCount.AutoSize = true;
            lblRecvAfterSendingCount.Location = new System.Drawing.Point(12, 239);

            numRecvAfterSendingCount.Name = "numRecvAfterSendingCount";
            numRecvAfterSendingCount.Location = new System.Drawing.Point(200, 236);
            numRecvAfterSendingCount.Size = new System.Drawing.Size(80, 20);
            numRecvAfterSendingCount.Minimum = 1;
            numRecvAfterSendingCount.Maximum = 100000;

            lblSMSRetry.Name = "lblSMSRetry";
            lblSMSRetry.Text = "Attempts per message:";
            lblSMSRetry.AutoSize = true;
            lblSMSRetry.Location = new System.Drawing.Point(12, 267);

            numSMSRetry.Name = "numSMSRetry";
            numSMSRetry.Location = new System.Drawing.Point(200, 264);
            numSMSRetry.Size = new System.Drawing.Size(80, 20);
            numSMSRetry.Minimum = 1;
            numSMSRetry.Maximum = 100;

            chkPrifixcheck.Name = "chkPrifixcheck";
            chkPrifixcheck.Text = "Add prefix to numbers:";
            chkPrifixcheck.AutoSize = true;
            chkPrifixcheck.Location = new System.Drawing.Point(12, 294);

            txtPrifixCode.Name = "txtPrifixCode";
            txtPrifixCode.Location = new System.Drawing.Point(200, 292);
            txtPrifixCode.Size = new System.Drawing.Size(80, 20);

            lblProjectSaveType.Name = "lblProjectSaveType";
            lblProjectSaveType.Text = "Save project on quit:";
            lblProjectSaveType.AutoSize = true;
            lblProjectSaveType.Location = new System.Drawing.Point(12, 323);

            cboProjectSaveType.Name = "cboProjectSaveType";
            cboProjectSaveType.DropDownStyle = ComboBoxStyle.DropDownList;
            cboProjectSaveType.Items.AddRange(new object[] { "Never", "Ask", "Always" });
            cboProjectSaveType.Location = new System.Drawing.Point(200, 320);
            cboProjectSaveType.Size = new System.Drawing.Size(120, 21);

            chkOpenLastSavedProject.Name = "chkOpenLastSavedProject";
            chkOpenLastSavedProject.Text = "Open the last saved project at start";
            chkOpenLastSavedProject.AutoSize = true;
            chkOpenLastSavedProject.Location = new System.Drawing.Point(12, 350);

            lblTryConnectionTimeout.Name = "lblTryConnectionTimeout";
            lblTryConnectionTimeout.Text = "Port test timeout (ms):";
            lblTryConnectionTimeout.AutoSize = true;
            lblTryConnectionTimeout.Location = new System.Drawing.Point(12, 379);

            numTryConnectionTimeout.Name = "numTryConnectionTimeout";
            numTryConnectionTimeout.Location = new System.Drawing.Point(200, 376);
            numTryConnectionTimeout.Size = new System.Drawing.Size(80, 20);
            numTryConnectionTimeout.Minimum = 100;
            numTryConnectionTimeout.Maximum = 600000;
            numTryConnectionTimeout.Increment = 500;

            btnOK.Name = "btnOK";
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(294, 414);
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.Click += new EventHandler(btnOK_Click);

            btnCancel.Name = "btnCancel";
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(375, 414);
            btnCancel.Size = new System.Drawing.Size(75, 23);

            Name = "Settings";
            Text = "Settings";
            ClientSize = new System.Drawing.Size(462, 449);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[]
            {
                chkAutoDel, chkAutoReply, chkAutoReplyUnicode, lblAutoReplyMsg, txtAutoReplyMsg,
                chkErrorcheck, numErrorCount, lblFont, txtFontName, numFontSize, chkLongSMS, chkUCS2,
                lblNumberOfSMS, numNumberOfSMS, lblPauseTime, numPauseTime, lblRecvAfterSendingCount,
                numRecvAfterSendingCount, lblSMSRetry, numSMSRetry, chkPrifixcheck, txtPrifixCode,
                lblProjectSaveType, cboProjectSaveType, chkOpenLastSavedProject, lblTryConnectionTimeout,
                numTryConnectionTimeout, btnOK, btnCancel
            });
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
