/*
 * A modal dialog for adding or editing one device's serial settings: port, baud rate, timeout,
 * service centre number and SIM PIN. For an edit, the caller calls EditData to prefill the
 * controls and retitle the form, then shows it. When OK is clicked, btnOK_Click checks the port,
 * baud and timeout, and only if all three pass does it copy the trimmed texts into the public
 * string fields. Until then those fields keep their defaults or earlier values.
 */
using System;
using System.Windows.Forms;

namespace SMSGadget
{
    /// <summary>
    /// The add/edit device dialog. After OK, Port, Baud, Time, SMSC and pinCode hold the trimmed
    /// control values; Baud and Time are then whole numbers and Port is not empty.
    /// </summary>
    public class Devices : Form
    {
        public string Port = "";
        public string Baud = "115200";
        public string Time = "3000";
        public string SMSC = "";
        public string pinCode = "";

        private Label lblPort;
        private TextBox txtPort;
        private Label lblBaud;
        private ComboBox cboBaud;
        private Label lblTime;
        private TextBox txtTime;
        private Label lblSMSC;
        private TextBox txtSMSC;
        private Label lblPinCode;
        private TextBox txtPinCode;
        private Button btnOK;
        private Button btnCancel;

        public Devices()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only fills the controls; the public fields change only when OK is accepted, so an edit
        /// cancelled after this call leaves them untouched.
        /// </summary>
        public void EditData(string port, string baud, string time, string smsc, string pin)
        {
            Text = "Edit Device";
            txtPort.Text = port;
            cboBaud.Text = baud;
            txtTime.Text = time;
            txtSMSC.Text = smsc;
            txtPinCode.Text = pin;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Serves only as the TryParse target; the stored values stay strings.
            int number;
            string message = null;
            if (txtPort.Text.Trim() == "")
            {
                message = "Please enter the port.";
            }
            else if (!int.TryParse(cboBaud.Text.Trim(), out number))
            {
                message = "The baud rate must be a whole number.";
            }
            else if (!int.TryParse(txtTime.Text.Trim(), out number))
            {
                message = "The timeout must be a whole number of milliseconds.";
            }
            if (message != null)
            {
                MessageBox.Show(message, "Device", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // btnOK carries DialogResult.OK, so resetting it to None keeps the dialog open for
                // the user to correct the field.
                DialogResult = DialogResult.None;
                return;
            }
            // Reached only after all three checks pass; SMSC and PIN are not checked and may be
            // empty.
            Port = txtPort.Text.Trim();
            Baud = cboBaud.Text.Trim();
            Time = txtTime.Text.Trim();
            SMSC = txtSMSC.Text.Trim();
            pinCode = txtPinCode.Text.Trim();
        }

        private void InitializeComponent()
        {
            lblPort = new Label();
            txtPort = new TextBox();
            lblBaud = new Label();
            cboBaud = new ComboBox();
            lblTime = new Label();
            txtTime = new TextBox();
            lblSMSC = new Label();
            txtSMSC = new TextBox();
            lblPinCode = new Label();
            txtPinCode = new TextBox();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();

            lblPort.Name = "lblPort";
            lblPort.Text = "Port (e.g. COM3, /dev/ttyUSB0):";
            lblPort.AutoSize = true;
            lblPort.Location = new System.Drawing.Point(12, 15);

            txtPort.Name = "txtPort";
            txtPort.Location = new System.Drawing.Point(200, 12);
            txtPort.Size = new System.Drawing.Size(150, 20);

            lblBaud.Name = "lblBaud";
            lblBaud.Text = "Baud rate:";
            lblBaud.AutoSize = true;
            lblBaud.Location = new System.Drawing.Point(12, 43);

            cboBaud.Name = "cboBaud";
            cboBaud.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            cboBaud.Text = "115200";
            cboBaud.Location = new System.Drawing.Point(200, 40);
            cboBaud.Size = new System.Drawing.Size(150, 21);

            lblTime.Name = "lblTime";
            lblTime.Text = "Timeout (ms):";
            lblTime.AutoSize = true;
            lblTime.Location = new System.Drawing.Point(12, 71);

            txtTime.Name = "txtTime";
            txtTime.Text = "3000";
            txtTime.Location = new System.Drawing.Point(200, 68);
            txtTime.Size = new System.Drawing.Size(150, 20);

            lblSMSC.Name = "lblSMSC";
            lblSMSC.Text = "Service centre number (SMSC):";
            lblSMSC.AutoSize = true;
            lblSMSC.Location = new System.Drawing.Point(12, 99);

            txtSMSC.Name = "txtSMSC";
            txtSMSC.Location = new System.Drawing.Point(200, 96);
            txtSMSC.Size = new System.Drawing.Size(150, 20);

            lblPinCode.Name = "lblPinCode";
            lblPinCode.Text = "SIM PIN:";
            lblPinCode.AutoSize = true;
            lblPinCode.Location = new System.Drawing.Point(12, 127);

            txtPinCode.Name = "txtPinCode";
            txtPinCode.PasswordChar = '*';
            txtPinCode.Location = new System.Drawing.Point(200, 124);
            txtPinCode.Size = new System.Drawing.Size(150, 20);

            btnOK.Name = "btnOK";
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(194, 162);
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.Click += new EventHandler(btnOK_Click);

            btnCancel.Name = "btnCancel";
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(275, 162);
            btnCancel.Size = new System.Drawing.Size(75, 23);

            Name = "Devices";
            Text = "Add Device";
            ClientSize = new System.Drawing.Size(362, 197);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[]
            {
                lblPort, txtPort, lblBaud, cboBaud, lblTime, txtTime, lblSMSC, txtSMSC, lblPinCode,
                txtPinCode, btnOK, btnCancel
            });
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
