using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace SMSGadget
{
    public partial class SMSGadget
    {
        // Outbox, inbox, sent and import tables behind the grids.
        private DataTable dtbOUTBOX = new DataTable();
        private DataTable dtbINBOX = new DataTable();
        private DataTable dtbSENT = new DataTable();
        private DataTable dtbIMPORT = new DataTable();

        // Running send threads, stop asked, window closing.
        private int runningThreadCount;
        private bool stopRequested;
        private bool isClosing;

        private DataGridView dgvADDRESSBOOK;
        private DataGridView dgvOUTBOX;
        private DataGridView dgvINBOX;
        private DataGridView dgvSENT;

        // Contact form: name, phone, group text, custom fields 1 to 3, save button, title.
        private TextBox dz;
        private TextBox dx;
        private TextBox txtContactGroup;
        private TextBox du;
        private TextBox ds;
        private TextBox dv;
        private Button dr;
        private Label lblContactTitle;
        private CheckBox ef;
        private CheckBox chkClear;

        // Outbox tool strip and its send buttons.
        private ToolStrip outboxToolStrip;
        private ToolStripButton sendButton;
        private ToolStripButton sendReceiveButton;
        private ToolStripButton receiveButton;
        private ToolStripButton deleteOutboxButton;

        // Tool strips of the device, contact, group, composer, inbox and sent panels.
        private ToolStrip deviceToolStrip;
        private ToolStrip contactToolStrip;
        private ToolStrip groupToolStrip;
        private ToolStrip composerToolStrip;
        private ToolStrip inboxToolStrip;
        private ToolStrip sentToolStrip;

        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem saveMenuItem;
        private ToolStripMenuItem settingsMenuItem;
        private NotifyIcon notifyIcon1;

        private void InitializeComponent()
        {
            this.components = new Container();
            this.menuStrip = new MenuStrip();
            this.closeMenuItem = new ToolStripMenuItem();
            this.openMenuItem = new ToolStripMenuItem();
            this.saveMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem6 = new ToolStripMenuItem();
            this.settingsMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem7 = new ToolStripMenuItem();
            this.toolStripMenuItem8 = new ToolStripMenuItem();
            this.toolStripMenuItem9 = new ToolStripMenuItem();
            this.toolStripMenuItem10 = new ToolStripMenuItem();
            this.toolStripMenuItem11 = new ToolStripMenuItem();
            this.toolStripMenuItem12 = new ToolStripMenuItem();
            this.toolStripMenuItem13 = new ToolStripMenuItem();
            this.toolStripMenuItem14 = new ToolStripMenuItem();
            this.toolStripMenuItem15 = new ToolStripMenuItem();
            this.toolStripMenuItem16 = new ToolStripMenuItem();
            this.toolStripMenuItem17 = new ToolStripMenuItem();
            this.toolStripMenuItem18 = new ToolStripMenuItem();
            this.toolStripMenuItem19 = new ToolStripMenuItem();
            this.toolStripMenuItem20 = new ToolStripMenuItem();
            this.toolStripMenuItem21 = new ToolStripMenuItem();
            this.toolStripMenuItem22 = new ToolStripMenuItem();
            this.navigationTree = new TreeView();
            this.statusStrip = new StatusStrip();
            this.progressBar = new ToolStripProgressBar();
            this.statusLabel = new ToolStripStatusLabel();
            this.panel1 = new Panel();
            this.headerPictureBox = new PictureBox();
            this.pictureBox1 = new PictureBox();
            this.imageList = new ImageList(this.components);
            this.inviteButton = new ToolStripButton();
            this.notifyIcon1 = new NotifyIcon(this.components);
            this.projectLoadWorker = new BackgroundWorker();
            this.procValueWorker = new BackgroundWorker();

            this.devicePanel = new Panel();
            this.deviceToolStrip = new ToolStrip();
            this.toolStripButton1 = new ToolStripButton();
            this.toolStripButton2 = new ToolStripButton();
            this.toolStripButton3 = new ToolStripButton();
            this.toolStripButton4 = new ToolStripButton();
            this.splitContainer4 = new SplitContainer();
            this.deviceListView = new ListView();
            this.errorLogListView = new ListView();

            this.composerPanel = new Panel();
            this.composerToolStrip = new ToolStrip();
            this.toolStripButton5 = new ToolStripButton();
            this.btnStoreMessage = new ToolStripButton();
            this.toolStripButton6 = new ToolStripButton();
            this.toolStripButton7 = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.cboEncoding = new ToolStripComboBox();
            this.btnNormalSMS = new ToolStripButton();
            this.btnLongSMS = new ToolStripButton();
            this.toolStripDropDownButton1 = new ToolStripDropDownButton();
            this.toolStripMenuItem1 = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripMenuItem();
            this.toolStripMenuItem3 = new ToolStripMenuItem();
            this.toolStripMenuItem4 = new ToolStripMenuItem();
            this.toolStripMenuItem5 = new ToolStripMenuItem();
            this.lblEncodingStatus = new ToolStripLabel();
            this.panel9 = new Panel();
            this.label2 = new Label();
            this.txtSubject = new TextBox();
            this.label3 = new Label();
            this.txtNumbers = new TextBox();
            this.button1 = new Button();
            this.label4 = new Label();
            this.txtGroups = new TextBox();
            this.button2 = new Button();
            this.label5 = new Label();
            this.txtMessage = new RichTextBox();
            this.chkClear = new CheckBox();
            this.ListViewOutboxMessage = new ListView();

            this.contactListPanel = new Panel();
            this.contactToolStrip = new ToolStrip();
            this.toolStripButton8 = new ToolStripButton();
            this.toolStripButton9 = new ToolStripButton();
            this.toolStripButton10 = new ToolStripButton();
            this.toolStripButton11 = new ToolStripButton();
            this.toolStripButton12 = new ToolStripButton();
            this.toolStripButton13 = new ToolStripButton();
            this.panel7 = new Panel();
            this.lblContactTitle = new Label();
            this.label6 = new Label();
            this.dz = new TextBox();
            this.label7 = new Label();
            this.dx = new TextBox();
            this.label8 = new Label();
            this.cboGroup = new ComboBox();
            this.txtContactGroup = new TextBox();
            this.label9 = new Label();
            this.du = new TextBox();
            this.label10 = new Label();
            this.ds = new TextBox();
            this.label11 = new Label();
            this.dv = new TextBox();
            this.dr = new Button();
            this.button3 = new Button();
            this.ef = new CheckBox();
            this.panel8 = new Panel();
            this.dgvADDRESSBOOK = new DataGridView();

            this.groupsPanel = new Panel();
            this.groupToolStrip = new ToolStrip();
            this.toolStripButton14 = new ToolStripButton();
            this.toolStripButton15 = new ToolStripButton();
            this.toolStripButton16 = new ToolStripButton();
            this.toolStripButton17 = new ToolStripButton();
            this.toolStripButton18 = new ToolStripButton();
            this.splitContainer1 = new SplitContainer();
            this.groupListView = new ListView();
            this.label1 = new Label();
            this.dgMembers = new DataGridView();
            this.GridViewNonGroupMembers = new DataGridView();

            this.inboxPanel = new Panel();
            this.inboxToolStrip = new ToolStrip();
            this.toolStripButton19 = new ToolStripButton();
            this.toolStripButton20 = new ToolStripButton();
            this.toolStripButton21 = new ToolStripButton();
            this.dgvINBOX = new DataGridView();

            this.outboxPanel = new Panel();
            this.outboxToolStrip = new ToolStrip();
            this.sendButton = new ToolStripButton();
            this.sendReceiveButton = new ToolStripButton();
            this.receiveButton = new ToolStripButton();
            this.stopTransmissionButton = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toolStripButton22 = new ToolStripButton();
            this.deleteOutboxButton = new ToolStripButton();
            this.toolStripButton23 = new ToolStripButton();
            this.driverSeparator = new ToolStripSeparator();
            this.driverButton = new ToolStripButton();
            this.splitContainer3 = new SplitContainer();
            this.dgvOUTBOX = new DataGridView();
            this.statusListView = new ListView();

            this.sentPanel = new Panel();
            this.sentToolStrip = new ToolStrip();
            this.toolStripButton24 = new ToolStripButton();
            this.toolStripButton25 = new ToolStripButton();
            this.toolStripButton26 = new ToolStripButton();
            this.dgvSENT = new DataGridView();

            this.SuspendLayout();

            // Menu: project items on the dark bar, then the views and help.
            this.menuStrip.BackColor = Color.FromArgb(45, 45, 48);
            this.menuStrip.Items.AddRange(new ToolStripItem[] { this.closeMenuItem, this.openMenuItem, this.saveMenuItem, this.toolStripMenuItem6, this.settingsMenuItem, this.toolStripMenuItem7, this.toolStripMenuItem8, this.toolStripMenuItem9 });
            this.closeMenuItem.Text = "New / Close Project";
            this.closeMenuItem.ForeColor = Color.White;
            this.closeMenuItem.Click += this.tsmiCloseCur_Click;
            this.closeMenuItem.MouseEnter += this.tsmiCloseCur_MouseEnter;
            this.closeMenuItem.MouseLeave += this.tsmiCloseCur_MouseLeave;
            this.openMenuItem.Text = "Open Project";
            this.openMenuItem.ForeColor = Color.White;
            this.openMenuItem.Click += this.tsmiOpen_Click;
            this.openMenuItem.MouseEnter += this.tsmiOpen_MouseEnter;
            this.openMenuItem.MouseLeave += this.tsmiOpen_MouseLeave;
            this.saveMenuItem.Text = "Save Project";
            this.saveMenuItem.ForeColor = Color.White;
            this.saveMenuItem.Click += this.tsmiSave_Click;
            this.saveMenuItem.MouseEnter += this.tsmiSave_MouseEnter;
            this.saveMenuItem.MouseLeave += this.tsmiSave_MouseLeave;
            this.toolStripMenuItem6.Text = "Save As";
            this.toolStripMenuItem6.ForeColor = Color.White;
            this.toolStripMenuItem6.Click += this.tsmiSaveAs_Click;
            this.settingsMenuItem.Text = "Settings";
            this.settingsMenuItem.ForeColor = Color.White;
            this.settingsMenuItem.Click += this.tsmiSettings_Click;
            this.settingsMenuItem.MouseEnter += this.tsmiSettings_MouseEnter;
            this.settingsMenuItem.MouseLeave += this.tsmiSettings_MouseLeave;
            this.toolStripMenuItem7.Text = "View";
            this.toolStripMenuItem7.ForeColor = Color.White;
            this.toolStripMenuItem7.DropDownItems.AddRange(new ToolStripItem[] { this.toolStripMenuItem10, this.toolStripMenuItem11, this.toolStripMenuItem12, this.toolStripMenuItem13, this.toolStripMenuItem14, this.toolStripMenuItem15, this.toolStripMenuItem16, this.toolStripMenuItem17 });
            this.toolStripMenuItem10.Text = "GSM Phone/Modem";
            this.toolStripMenuItem10.Click += this.devicesToolStripMenuItem_Click;
            this.toolStripMenuItem11.Text = "SMS Composer";
            this.toolStripMenuItem11.Click += this.composerToolStripMenuItem_Click;
            this.toolStripMenuItem12.Text = "Contact List";
            this.toolStripMenuItem12.Click += this.contactListToolStripMenuItem_Click;
            this.toolStripMenuItem13.Text = "Groups";
            this.toolStripMenuItem13.Click += this.groupsToolStripMenuItem_Click;
            this.toolStripMenuItem14.Text = "Inbox";
            this.toolStripMenuItem14.Click += this.inboxToolStripMenuItem_Click;
            this.toolStripMenuItem15.Text = "Outbox";
            this.toolStripMenuItem15.Click += this.outboxToolStripMenuItem_Click;
            this.toolStripMenuItem16.Text = "Sent";
            this.toolStripMenuItem16.Click += this.sentToolStripMenuItem_Click;
            this.toolStripMenuItem17.Text = "New Message (clear log)";
            this.toolStripMenuItem17.Click += this.clearLogToolStripMenuItem_Click;
            this.toolStripMenuItem8.Text = "Help";
            this.toolStripMenuItem8.ForeColor = Color.White;
            this.toolStripMenuItem8.DropDownItems.AddRange(new ToolStripItem[] { this.toolStripMenuItem18, this.toolStripMenuItem19, this.toolStripMenuItem20 });
            this.toolStripMenuItem18.Text = "Help";
            this.toolStripMenuItem18.Click += this.mnuHelp_Click;
            this.toolStripMenuItem19.Text = "Website";
            this.toolStripMenuItem19.Click += this.websiteURLToolStripMenuItem_Click;
            this.toolStripMenuItem20.Text = "About";
            this.toolStripMenuItem20.Click += this.aboutSoftwareToolStripMenuItem_Click;
            this.toolStripMenuItem9.Text = "Quit";
            this.toolStripMenuItem9.ForeColor = Color.White;
            this.toolStripMenuItem9.Click += this.quitSMSGadgetToolStripMenuItem_Click;

            // Navigation tree: seven owner-drawn nodes, their counts drawn in blue.
            this.navigationTree.Dock = DockStyle.Left;
            this.navigationTree.Width = 230;
            this.navigationTree.Font = new Font("Segoe UI", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.navigationTree.DrawMode = TreeViewDrawMode.OwnerDrawText;
            this.navigationTree.FullRowSelect = true;
            this.navigationTree.HideSelection = false;
            this.navigationTree.ShowLines = false;
            this.navigationTree.ShowRootLines = false;
            this.navigationTree.Nodes.AddRange(new TreeNode[] { new TreeNode("GSM Phone/Modem"), new TreeNode("SMS Composer"), new TreeNode("Contact List"), new TreeNode("Groups"), new TreeNode("Inbox"), new TreeNode("Outbox"), new TreeNode("Sent") });
            this.navigationTree.DrawNode += this.navigationTree_DrawNode;
            this.navigationTree.MouseDown += this.navigationTree_MouseDown;
            this.navigationTree.AfterSelect += this.navigationTree_AfterSelect;

            // Status strip.
            this.statusStrip.Items.AddRange(new ToolStripItem[] { this.progressBar, this.statusLabel });
            this.progressBar.Visible = false;
            this.progressBar.Size = new Size(200, 16);
            this.statusLabel.Text = "Ready";

            // Header and loader pictures (no image files ship), tray icon, workers.
            this.headerPictureBox.Dock = DockStyle.Top;
            this.headerPictureBox.Height = 8;
            this.pictureBox1.Size = new Size(64, 64);
            this.pictureBox1.Visible = false;
            this.imageList.ImageSize = new Size(32, 32);
            this.inviteButton.Text = "Invite";
            this.notifyIcon1.Icon = SystemIcons.Application;
            this.notifyIcon1.Text = "SMSGadget";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseDoubleClick += this.notifyIcon1_DoubleClick;
            this.projectLoadWorker.DoWork += this.projectLoadWorker_DoWork;
            this.projectLoadWorker.RunWorkerCompleted += this.projectLoadWorker_RunWorkerCompleted;
            this.procValueWorker.DoWork += this.bw_DoWork;
            this.procValueWorker.RunWorkerCompleted += this.bw_RunWorkerCompleted;

            // Device panel: scan, add, edit, test; devices above, events below.
            this.deviceToolStrip.Items.AddRange(new ToolStripItem[] { this.toolStripButton1, this.toolStripButton2, this.toolStripButton3, this.toolStripButton4 });
            this.toolStripButton1.Text = "Scan Ports";
            this.toolStripButton1.Click += this.On_Click_ScanPorts;
            this.toolStripButton2.Text = "Add Device";
            this.toolStripButton2.Click += this.AddDevice_Click;
            this.toolStripButton3.Text = "Edit Device";
            this.toolStripButton3.Click += this.EditDevice_Click;
            this.toolStripButton4.Text = "Test Selected";
            this.toolStripButton4.Click += this.OnClick_RefreshDevices;
            this.splitContainer4.Dock = DockStyle.Fill;
            this.splitContainer4.Orientation = Orientation.Horizontal;
            this.splitContainer4.SplitterDistance = 250;
            this.deviceListView.Dock = DockStyle.Fill;
            this.deviceListView.CheckBoxes = true;
            this.deviceListView.HideSelection = false;
            this.deviceListView.MultiSelect = false;
            this.errorLogListView.Dock = DockStyle.Fill;
            this.splitContainer4.Panel1.Controls.Add(this.deviceListView);
            this.splitContainer4.Panel2.Controls.Add(this.errorLogListView);
            this.devicePanel.Controls.Add(this.splitContainer4);
            this.devicePanel.Controls.Add(this.deviceToolStrip);

            // Composer panel: outbox and draft buttons, encoding, flash, long SMS, fields.
            this.composerToolStrip.Items.AddRange(new ToolStripItem[] { this.toolStripButton5, this.btnStoreMessage, this.toolStripButton6, this.toolStripButton7, this.toolStripSeparator1, this.cboEncoding, this.btnNormalSMS, this.btnLongSMS, this.toolStripDropDownButton1, this.lblEncodingStatus });
            this.toolStripButton5.Text = "Add to Outbox";
            this.toolStripButton5.Click += this.btn_OutBox_Add_Click;
            this.btnStoreMessage.Text = "Store Draft";
            this.btnStoreMessage.Click += this.BtnStoreMessage_Click;
            this.toolStripButton6.Text = "Edit Draft";
            this.toolStripButton6.Click += this.mnuEdit_Draft_Click;
            this.toolStripButton7.Text = "Delete Draft";
            this.toolStripButton7.Click += this.mnuDelete_Draft_Click;
            this.cboEncoding.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboEncoding.Size = new Size(200, 23);
            this.cboEncoding.SelectedIndexChanged += this.CboEncoding_SelectedIndexChanged;
            this.btnNormalSMS.Text = "Flash";
            this.btnNormalSMS.CheckOnClick = true;
            this.btnLongSMS.Text = "Long SMS";
            this.btnLongSMS.CheckOnClick = true;
            this.btnLongSMS.CheckedChanged += this.btnLongSMS_CheckedChanged;
            this.toolStripDropDownButton1.Text = "Insert Field";
            this.toolStripDropDownButton1.DropDownItems.AddRange(new ToolStripItem[] { this.toolStripMenuItem1, this.toolStripMenuItem2, this.toolStripMenuItem3, this.toolStripMenuItem4, this.toolStripMenuItem5 });
            this.toolStripMenuItem1.Text = "<Name>";
            this.toolStripMenuItem1.Click += this.mnuFIELD1_Click;
            this.toolStripMenuItem2.Text = "<Phone>";
            this.toolStripMenuItem2.Click += this.mnuFIELD2_Click;
            this.toolStripMenuItem3.Text = "<Custom Field 1>";
            this.toolStripMenuItem3.Click += this.mnuFIELD3_Click;
            this.toolStripMenuItem4.Text = "<Custom Field 2>";
            this.toolStripMenuItem4.Click += this.mnuFIELD4_Click;
            this.toolStripMenuItem5.Text = "<Custom Field 3>";
            this.toolStripMenuItem5.Click += this.mnuFIELD5_Click;
            this.panel9.Dock = DockStyle.Fill;
            this.label2.Text = "Subject";
            this.label2.SetBounds(10, 12, 90, 20);
            this.txtSubject.SetBounds(100, 10, 500, 22);
            this.label3.Text = "Numbers";
            this.label3.SetBounds(10, 42, 90, 20);
            this.txtNumbers.SetBounds(100, 40, 500, 22);
            this.button1.Text = "Contacts...";
            this.button1.SetBounds(610, 39, 100, 24);
            this.button1.Click += this.ShowContacts_Click;
            this.label4.Text = "Groups";
            this.label4.SetBounds(10, 72, 90, 20);
            this.txtGroups.SetBounds(100, 70, 500, 22);
            this.button2.Text = "Groups...";
            this.button2.SetBounds(610, 69, 100, 24);
            this.button2.Click += this.ShowGroups_Click;
            this.label5.Text = "Message";
            this.label5.SetBounds(10, 102, 90, 20);
            this.txtMessage.SetBounds(100, 100, 610, 150);
            this.txtMessage.KeyUp += this.TxtMessage_KeyUp;
            this.chkClear.Text = "Clear after adding to the outbox";
            this.chkClear.SetBounds(100, 258, 300, 22);
            this.chkClear.CheckedChanged += this.chkClear_CheckedChanged;
            this.ListViewOutboxMessage.Dock = DockStyle.Bottom;
            this.ListViewOutboxMessage.Height = 220;
            this.ListViewOutboxMessage.HideSelection = false;
            this.ListViewOutboxMessage.MultiSelect = false;
            this.panel9.Controls.AddRange(new Control[] { this.label2, this.txtSubject, this.label3, this.txtNumbers, this.button1, this.label4, this.txtGroups, this.button2, this.label5, this.txtMessage, this.chkClear });
            this.composerPanel.Controls.Add(this.panel9);
            this.composerPanel.Controls.Add(this.ListViewOutboxMessage);
            this.composerPanel.Controls.Add(this.composerToolStrip);

            // Contact list panel: buttons, the contact form, the grid.
            this.contactToolStrip.Items.AddRange(new ToolStripItem[] { this.toolStripButton8, this.toolStripButton9, this.toolStripButton10, this.toolStripButton11, this.toolStripButton12, this.toolStripButton13 });
            this.toolStripButton8.Text = "Edit";
            this.toolStripButton8.Click += this.EditContact_Click;
            this.toolStripButton9.Text = "Delete Checked";
            this.toolStripButton9.Click += this.DeleteContacts_Click;
            this.toolStripButton10.Text = "Import";
            this.toolStripButton10.Click += this.ImportContacts_Click;
            this.toolStripButton11.Text = "Export";
            this.toolStripButton11.Click += this.btnExport_Click;
            this.toolStripButton12.Text = "Add to Recipients";
            this.toolStripButton12.Click += this.AddToRecipients_Click;
            this.toolStripButton13.Text = "Refresh";
            this.toolStripButton13.Click += this.btnRefreshContact_Click;
            this.panel7.Dock = DockStyle.Top;
            this.panel7.Height = 120;
            this.lblContactTitle.Text = "Add New Contact";
            this.lblContactTitle.Font = new Font(this.Font, FontStyle.Bold);
            this.lblContactTitle.SetBounds(10, 6, 200, 20);
            this.label6.Text = "Name";
            this.label6.SetBounds(10, 34, 60, 20);
            this.dz.SetBounds(70, 32, 180, 22);
            this.label7.Text = "Phone";
            this.label7.SetBounds(260, 34, 60, 20);
            this.dx.SetBounds(320, 32, 160, 22);
            this.dx.KeyPress += this.NumericOnly_KeyPress;
            this.label8.Text = "Group";
            this.label8.SetBounds(490, 34, 50, 20);
            this.cboGroup.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboGroup.SetBounds(540, 32, 150, 22);
            this.txtContactGroup.ReadOnly = true;
            this.txtContactGroup.SetBounds(700, 32, 150, 22);
            this.label9.Text = "Custom 1";
            this.label9.SetBounds(10, 64, 60, 20);
            this.du.SetBounds(70, 62, 180, 22);
            this.label10.Text = "Custom 2";
            this.label10.SetBounds(260, 64, 60, 20);
            this.ds.SetBounds(320, 62, 160, 22);
            this.label11.Text = "Custom 3";
            this.label11.SetBounds(490, 64, 50, 20);
            this.dv.SetBounds(540, 62, 150, 22);
            this.dr.Text = "Add User";
            this.dr.SetBounds(70, 90, 100, 25);
            this.dr.Click += this.SaveContact_Click;
            this.button3.Text = "Clear";
            this.button3.SetBounds(180, 90, 100, 25);
            this.button3.Click += this.ClearContact_Click;
            this.ef.Text = "Check All";
            this.ef.SetBounds(320, 92, 120, 22);
            this.ef.Click += this.CheckAll_Click;
            this.panel7.Controls.AddRange(new Control[] { this.lblContactTitle, this.label6, this.dz, this.label7, this.dx, this.label8, this.cboGroup, this.txtContactGroup, this.label9, this.du, this.label10, this.ds, this.label11, this.dv, this.dr, this.button3, this.ef });
            this.panel8.Dock = DockStyle.Fill;
            this.dgvADDRESSBOOK.Dock = DockStyle.Fill;
            this.dgvADDRESSBOOK.AllowUserToAddRows = false;
            this.panel8.Controls.Add(this.dgvADDRESSBOOK);
            this.contactListPanel.Controls.Add(this.panel8);
            this.contactListPanel.Controls.Add(this.panel7);
            this.contactListPanel.Controls.Add(this.contactToolStrip);

            // Groups panel: groups on the left, the selected group's members on the right.
            this.groupToolStrip.Items.AddRange(new ToolStripItem[] { this.toolStripButton14, this.toolStripButton15, this.toolStripButton16, this.toolStripButton17, this.toolStripButton18 });
            this.toolStripButton14.Text = "New Group";
            this.toolStripButton14.Click += this.NewGroup_Click;
            this.toolStripButton15.Text = "Edit Group";
            this.toolStripButton15.Click += this.EditGroup_Click;
            this.toolStripButton16.Text = "Delete Group";
            this.toolStripButton16.Click += this.DeleteGroup_Click;
            this.toolStripButton17.Text = "Add to Recipients";
            this.toolStripButton17.Click += this.AddGroupsToRecipients_Click;
            this.toolStripButton18.Text = "Refresh";
            this.toolStripButton18.Click += this.btnRefreshGroups_Click;
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.SplitterDistance = 320;
            this.groupListView.Dock = DockStyle.Fill;
            this.groupListView.CheckBoxes = true;
            this.groupListView.HideSelection = false;
            this.groupListView.MultiSelect = false;
            this.groupListView.SelectedIndexChanged += this.groupListView_SelectedIndexChanged;
            this.label1.Text = "Group Contact List";
            this.label1.Dock = DockStyle.Top;
            this.dgMembers.Dock = DockStyle.Fill;
            this.dgMembers.AllowUserToAddRows = false;
            this.dgMembers.ReadOnly = true;
            this.GridViewNonGroupMembers.AllowUserToAddRows = false;
            this.splitContainer1.Panel1.Controls.Add(this.groupListView);
            this.splitContainer1.Panel2.Controls.Add(this.dgMembers);
            this.splitContainer1.Panel2.Controls.Add(this.label1);
            this.groupsPanel.Controls.Add(this.splitContainer1);
            this.groupsPanel.Controls.Add(this.groupToolStrip);

            // Inbox panel.
            this.inboxToolStrip.Items.AddRange(new ToolStripItem[] { this.toolStripButton19, this.toolStripButton20, this.toolStripButton21 });
            this.toolStripButton19.Text = "Reply";
            this.toolStripButton19.Click += this.mnuReply_Click;
            this.toolStripButton20.Text = "Delete";
            this.toolStripButton20.Click += this.mnuDelete_Inbox_Click;
            this.toolStripButton21.Text = "Refresh";
            this.toolStripButton21.Click += this.btnRefreshInbox_Click;
            this.InitializeMessageGrid(this.dgvINBOX);
            this.inboxPanel.Controls.Add(this.dgvINBOX);
            this.inboxPanel.Controls.Add(this.inboxToolStrip);

            // Outbox panel: send, receive, stop, register; messages above, send log below.
            this.outboxToolStrip.Items.AddRange(new ToolStripItem[] { this.sendButton, this.sendReceiveButton, this.receiveButton, this.stopTransmissionButton, this.toolStripSeparator2, this.toolStripButton22, this.deleteOutboxButton, this.toolStripButton23, this.driverSeparator, this.driverButton });
            this.sendButton.Text = "Send";
            this.sendButton.Click += this.Send_Click;
            this.sendReceiveButton.Text = "Send && Receive";
            this.sendReceiveButton.Click += this.SendReceive_Click;
            this.receiveButton.Text = "Receive";
            this.receiveButton.Click += this.Receive_Click;
            this.stopTransmissionButton.Text = "Stop";
            this.stopTransmissionButton.Enabled = false;
            this.stopTransmissionButton.Click += this.Stop_Click;
            this.toolStripButton22.Text = "Resend";
            this.toolStripButton22.Click += this.mnuResend_Click;
            this.deleteOutboxButton.Text = "Delete";
            this.deleteOutboxButton.Click += this.mnuDelete_Outbox_Click;
            this.toolStripButton23.Text = "Refresh";
            this.toolStripButton23.Click += this.btnRefreshOutbox_Click;
            this.driverButton.Text = "Register";
            this.driverButton.Click += this.Register_Click;
            this.splitContainer3.Dock = DockStyle.Fill;
            this.splitContainer3.Orientation = Orientation.Horizontal;
            this.splitContainer3.SplitterDistance = 300;
            this.InitializeMessageGrid(this.dgvOUTBOX);
            this.statusListView.Dock = DockStyle.Fill;
            this.splitContainer3.Panel1.Controls.Add(this.dgvOUTBOX);
            this.splitContainer3.Panel2.Controls.Add(this.statusListView);
            this.outboxPanel.Controls.Add(this.splitContainer3);
            this.outboxPanel.Controls.Add(this.outboxToolStrip);

            // Sent panel.
            this.sentToolStrip.Items.AddRange(new ToolStripItem[] { this.toolStripButton24, this.toolStripButton25, this.toolStripButton26 });
            this.toolStripButton24.Text = "Resend";
            this.toolStripButton24.Click += this.mnuResend_Sent_Click;
            this.toolStripButton25.Text = "Delete";
            this.toolStripButton25.Click += this.mnuDelete_Sent_Click;
            this.toolStripButton26.Text = "Refresh";
            this.toolStripButton26.Click += this.btnRefreshSent_Click;
            this.InitializeMessageGrid(this.dgvSENT);
            this.sentPanel.Controls.Add(this.dgvSENT);
            this.sentPanel.Controls.Add(this.sentToolStrip);

            // Content area: the header, the loader and the seven panels (docked by InitializeInterface).
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Controls.AddRange(new Control[] { this.pictureBox1, this.devicePanel, this.composerPanel, this.contactListPanel, this.groupsPanel, this.inboxPanel, this.outboxPanel, this.sentPanel, this.headerPictureBox });

            // Form.
            this.Text = "SMSGadget - Bulk SMS Sender";
            this.ClientSize = new Size(1100, 720);
            this.MainMenuStrip = this.menuStrip;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.navigationTree);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.Load += this.SMSGadget_Load;
            this.FormClosing += this.SMSGadget_FormClosing;
            this.ResumeLayout(false);
            this.PerformLayout();
            // Wired last: the handler sizes grid columns that InitializeInterface creates.
            this.Resize += this.SMSGadget_Resize;
        }

        // The outbox, inbox and sent grids are read-only lists of whole rows.
        private void InitializeMessageGrid(DataGridView grid)
        {
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.ReadOnly = true;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }
    }
}
