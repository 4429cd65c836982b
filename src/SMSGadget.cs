/*
 * Runs the main window of an SMS tool. A navigation tree switches between seven content panels
 * stacked in one area: device, composer, contact list, groups, inbox, outbox and sent. The form
 * drives an SMSWorker library that is registered through regsvr32 and talks to GsmComm modems. The
 * constructor runs InitializeComponent, then gets the worker (registering its DLL if needed), then
 * InitializeInterface, which docks panels, loads settings, builds columns and hands the window
 * handle to the worker. On Load the window maximizes and either loads the last project in the
 * background or tests devices on the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using GsmComm.GsmCommunication;
using GsmComm.PduConverter;
using SMSWorkerProcessorLib;

namespace SMSGadget
{
    public partial class SMSGadget : Form
    {
        #region Global Object and Variables

        private Thread workerThread;

        private Thread secondaryThread;

        private CheckBox checkBox1;

        private readonly List<Panel> contentPanels = new List<Panel>();

        private int currentIndex;

        private int windowHandle;

        private int initializeResult;

        private bool isProcessing;

        private static int totalCount;

        private static int processedCount;

        private SMSWorkerProcessorLib.SMSWorker smsWorker;

        /// <summary>
        /// Starts at -1, which is below every valid row index, so no row counts as chosen until
        /// code assigns one.
        /// </summary>
        private int selectedRowIndex = -1;

        private DataTable dataTable1 = new DataTable();
        private DataTable dataTable2 = new DataTable();
        private DataTable dataTable3 = new DataTable();
        private DataTable dataTable4 = new DataTable();
        private DataTable dataTable5 = new DataTable();
        private object eventLogLock = new object();
        private object treeNodeLock = new object();
        private object stopLock = new object();
        private object statusLogLock = new object();
        private object outboxLock = new object();
        private object inboxLock = new object();
        private object progressLock = new object();
        /// <summary>
        /// Set to true only in InitializeInterface, when the worker's GetProcVal returns 1; nothing
        /// in this class sets it back to false.
        /// </summary>
        private bool isProcValueSet;
        /// <summary>
        /// An empty string means no project is open: RefreshStatusBar shows "Ready" for it and the
        /// project path otherwise. SMSGadget_Load sets it before starting the project loader.
        /// </summary>
        private string projectFilePath = "";
        /// <summary>
        /// Holds the text from smsWorker.GetWorkerProc with its first 19 characters cut off.
        /// InitializeInterface sets it once.
        /// </summary>
        private string workerProc;
        /// <summary>
        /// Readonly, but the constructor still creates a fresh instance, which is allowed inside a
        /// constructor. The field initializer's dictionary is replaced before any other code can
        /// use it.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> recordDictionary = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Filled by LoadSavedSettings in InitializeInterface. SMSGadget_Load reads
        /// setOpenLastSavedProject and setLastSavedProjectFile afterwards, so that call has to come
        /// first.
        /// </summary>
        private Settings settings = new Settings();
        private Devices devices = new Devices();
        private object lockObject8 = new object();
        private Font boldFont = new Font("Helvetica", 8.0f, FontStyle.Bold);
        #endregion
        #region GUI components
        private IContainer components;

        private ToolStripMenuItem closeMenuItem;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButton1;
        private TreeView navigationTree;
        private Panel panel1;
        private Panel panel2;
        private StatusStrip statusStrip;
        private Label label2;
        private ImageList imageList;
        private ListView deviceListView;
        private Panel devicePanel;
        private Panel panel3;
        private Panel panel4;
        private Panel groupsPanel;
        private Panel panel5;
        private Panel panel6;
        private Label label3;
        private Panel contactListPanel;
        private Panel panel7;
        private Panel panel8;
        private Label label4;
        private Panel composerPanel;
        private Panel panel9;
        private Panel panel10;
        private Label label5;
        private Panel panel11;
        private Panel panel12;
        private Panel panel13;
        private Label label6;
        private ListView listView1;
        private Panel sentPanel;
        private Panel panel14;
        private Panel panel15;
        private Label label7;
        private ListView listView2;
        private Panel outboxPanel;
        private Panel panel16;
        private Panel panel17;
        private Label label8;
        private Panel panel18;
        private ToolStrip toolStrip2;
        private ToolStripButton toolStripButton2;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButton3;
        private ToolStrip toolStrip3;
        private Panel panel19;
        private Panel panel20;
        private Label label9;
        private Button button1;
        private Button button2;
        private TextBox textBox1;
        private Label label10;
        private TextBox textBox2;
        private Label label11;
        private Label label12;
        private TextBox textBox3;
        private Label label13;
        private TextBox textBox4;
        private Label label14;
        private TextBox textBox5;
        private Label label15;
        private ToolStripButton toolStripButton4;
        private ToolStripButton toolStripButton5;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton toolStripButton6;
        private ToolStripButton toolStripButton7;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton inviteButton;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton toolStripButton8;
        private ToolStripSeparator toolStripSeparator5;
        private ComboBox comboBox1;
        private SplitContainer splitContainer1;
        private ListView groupListView;
        private Panel panel21;
        private DataGridView dataGridView1;
        private DataGridView dataGridView2;
        private ToolStrip toolStrip4;
        private ToolStripButton toolStripButton9;
        private ToolStripButton toolStripButton10;
        private ToolStripButton toolStripButton11;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton toolStripButton12;
        private Label label16;
        private SplitContainer splitContainer2;
        private ListView listView3;
        private ToolStrip toolStrip5;
        private ToolStripButton toolStripButton13;
        private ToolStripButton toolStripButton14;
        private ToolStripButton toolStripButton15;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripButton toolStripButton16;
        private Panel panel22;
        private ToolStrip toolStrip6;
        private ToolStripDropDownButton toolStripDropDownButton1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem toolStripMenuItem3;
        private TextBox textBox6;
        private Label label17;
        private TextBox textBox7;
        private Label label18;
        private TextBox textBox8;
        private Label label19;
        private ToolStripMenuItem toolStripMenuItem4;
        private ToolStripMenuItem toolStripMenuItem5;
        private ToolStripLabel toolStripLabel1;
        private ToolStripComboBox toolStripComboBox1;
        private ToolStripLabel toolStripLabel2;
        private ToolStripLabel toolStripLabel3;
        private RichTextBox richTextBox1;
        private Label label20;
        private Label label21;
        private Panel panel23;
        private Label label22;
        private Panel panel24;
        private ToolStrip toolStrip7;
        private ToolStripButton toolStripButton17;
        private ToolStripButton toolStripButton18;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripProgressBar progressBar;
        private ToolStripStatusLabel statusLabel;
        private Button button3;
        private Button button4;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripButton toolStripButton19;
        private SplitContainer splitContainer3;
        private ToolStrip toolStrip8;
        private ToolStripButton toolStripButton20;
        private DataGridView dataGridView3;
        private ToolStripButton stopTransmissionButton;
        private ToolStripButton toolStripButton21;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripButton saveAliasButton;
        private ToolStripButton toolStripButton22;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripButton selectAllNumbersButton;
        private ToolStripSeparator driverSeparator;
        private ToolStripButton driverButton;

        //Result of the SMS driver check
        private int driverWorkingResult;
        private SplitContainer splitContainer4;
        private ListView errorLogListView;
        private ListView statusListView;
        private DataGridView dataGridView4;
        private ToolStrip toolStrip9;
        private ToolStripButton toolStripButton23;
        private ToolStripSeparator toolStripSeparator13;
        private ToolStripButton toolStripButton24;
        private ToolStripButton toolStripButton25;
        private Panel inboxPanel;
        private DataGridView dataGridView5;
        private Panel panel25;
        private ToolStrip toolStrip10;
        private ToolStripButton toolStripButton26;
        private ToolStripSeparator toolStripSeparator14;
        private ToolStripButton toolStripButton27;
        private Panel panel26;
        private Label label23;
        private ListView listView4;
        private MenuStrip menuStrip;
        private ToolStripMenuItem toolStripMenuItem6;
        private ToolStripMenuItem toolStripMenuItem7;
        private ToolStripMenuItem toolStripMenuItem8;
        private ToolStripMenuItem toolStripMenuItem9;
        private ToolStripMenuItem toolStripMenuItem10;
        private ToolStripMenuItem toolStripMenuItem11;
        private Label label24;
        private BackgroundWorker projectLoadWorker;
        private PictureBox pictureBox1;
        private ToolStripMenuItem toolStripMenuItem12;
        private ToolStripMenuItem toolStripMenuItem13;
        private ToolStripMenuItem toolStripMenuItem14;
        private ToolStripMenuItem toolStripMenuItem15;
        private ToolStripMenuItem toolStripMenuItem16;
        private ToolStripMenuItem toolStripMenuItem17;
        private ToolStripMenuItem toolStripMenuItem18;
        private ToolStripMenuItem toolStripMenuItem19;
        private ToolStripMenuItem toolStripMenuItem20;
        private ToolStripMenuItem toolStripMenuItem21;
        private ToolStripMenuItem toolStripMenuItem22;
        private ToolStripMenuItem toolStripMenuItem23;
        private ToolStripMenuItem toolStripMenuItem24;
        private ToolStripMenuItem toolStripMenuItem25;
        private ToolStripSeparator toolStripSeparator15;
        private ToolStripMenuItem toolStripMenuItem26;
        private ToolStripMenuItem toolStripMenuItem27;
        private ToolStripMenuItem toolStripMenuItem28;
        private ToolStripMenuItem toolStripMenuItem29;
        private ToolStripSeparator toolStripSeparator16;
        private ToolStripSeparator toolStripSeparator17;
        private ToolStripSeparator toolStripSeparator18;
        private ToolStripMenuItem toolStripMenuItem30;
        private ToolStripSeparator toolStripSeparator19;
        private ToolStripMenuItem toolStripMenuItem31;
        private ToolStripButton toolStripButton28;
        private ToolStripButton toolStripButton29;
        private ToolStripSeparator toolStripSeparator20;
        private Panel panel27;
        private Panel panel28;
        private Panel panel29;
        private PictureBox headerPictureBox;
        private Label label25;
        private BackgroundWorker procValueWorker;
        #endregion
        #region Constructor
        /// <summary>
        /// Order matters here: InitializeComponent must create the controls before anything touches
        /// them. RegisterWorkerLibrary must leave smsWorker set before InitializeInterface calls
        /// IsSMSDriverWorking and Initialize on it. If the library cannot be obtained at all, the
        /// process is killed, so the later steps never see a null worker.
        /// </summary>
        public SMSGadget()
        {
            //Auto generated code from visual studio
            InitializeComponent();
            //Register the DLL for first time
            RegisterWorkerLibrary("SMSWorkerProcessor.dll");
            //Set the attributes of the tree view (the horizontal navigation bar)
            navigationTree.Nodes[0].Text = "GSM Phone/Modem".PadRight(35);
            // PadRight only adds trailing spaces up to 35 characters in total. "Groups" gets 29
            // spaces, and a label that is already 35 characters or longer stays as it is. This
            // keeps every node label at least as wide as the longest one.
            navigationTree.Nodes[1].Text = "SMS Composer".PadRight(35);
            navigationTree.Nodes[2].Text = "Contact List".PadRight(35);
            navigationTree.Nodes[3].Text = "Groups".PadRight(35);
            navigationTree.Nodes[4].Text = "Inbox".PadRight(35);
            navigationTree.Nodes[5].Text = "Outbox".PadRight(35);
            navigationTree.Nodes[6].Text = "Sent".PadRight(35);
            recordDictionary = new ConcurrentDictionary<string, object>();
            //Initialize the GUI and window object
            InitializeInterface();
            // Lays out the contact grid once at startup. The Resize handler lays it out again
            // whenever the window size changes.
            ResizeContactColumns();
            progressBar.TextAlign = ContentAlignment.MiddleCenter;
        }

        //Obtains the worker library and registers it when needed
        private void RegisterWorkerLibrary(string dllName)
        {
            // Any exception from the first construction is treated as an unregistered library. The
            // fallback then registers the DLL and tries exactly once more.
            try
            {
                //Obtain a new instance of the SMSWorker library
                smsWorker = new SMSWorker();
            }
            catch (Exception)
            {
                //Unregistered DLL found register the dll using regsvr32
                StreamWriter streamWriter = new StreamWriter(File.Open(AppDomain.CurrentDomain.BaseDirectory + "reg.bat", FileMode.Create));
                // Writes a one-line batch file, reg.bat, into the application folder.
                // FileMode.Create overwrites any file already there. The line runs regsvr32 with
                // /s, which registers without any dialog, on the DLL by its full path in quotes.
                StringBuilder stringBuilder = new StringBuilder();
                string command = "regsvr32 \"" + AppDomain.CurrentDomain.BaseDirectory + dllName + "\" /s";
                stringBuilder.Append(command);
                stringBuilder.AppendLine("");
                streamWriter.Write(stringBuilder);
                stringBuilder.Clear();
                streamWriter.Close();
                // The batch file is started and waited on, so registration has finished before the
                // retry below. Process.Start can return null, and in that case the code neither
                // waits nor fails.
                Process process = Process.Start(AppDomain.CurrentDomain.BaseDirectory + "reg.bat");
                if (process != null)
                {
                    process.WaitForExit();
                }
                // The batch file is deleted whether or not registration worked, so no reg.bat is
                // left in the application folder.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "reg.bat"))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "reg.bat");
                }
                try
                {
                    smsWorker = new SMSWorker();
                }
                catch (Exception)
                {
                    // The message shows the same regsvr32 command the batch file ran, so the user
                    // can repeat it by hand from an elevated prompt. Killing the current process
                    // then ends the app, since the form cannot work without a worker.
                    MessageBox.Show(dllName + " is not registered. Please register the dll." + Environment.NewLine + "To Register the dll; open command prompt with administrator rights and execute the command:" + Environment.NewLine + command);
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        //Initialize the GUI
        private void InitializeInterface()
        {
            // Taller rows and zero indent make the tree look like a flat menu of seven entries
            // rather than a hierarchy.
            navigationTree.ItemHeight = 36;
            navigationTree.Indent = 0;
            inviteButton.ImageIndex = imageList.Images.IndexOfKey("invite-32.png");
            //All the panels in the GSM tab are set to place in the center of the parant panel
            devicePanel.Dock = DockStyle.Fill;
            //All the panels in the message tab are set to place in the center of the parant panel
            composerPanel.Dock = DockStyle.Fill;
            //All the panels in the contact list tab are set to place in the center of the parant panel
            contactListPanel.Dock = DockStyle.Fill;
            groupsPanel.Dock = DockStyle.Fill;
            // Called here, before the worker's Initialize, so the two results can be compared
            // below and again in SMSGadget_Load.
            driverWorkingResult = smsWorker.IsSMSDriverWorking();
            outboxPanel.Dock = DockStyle.Fill;
            sentPanel.Dock = DockStyle.Fill;
            inboxPanel.Dock = DockStyle.Fill;
            // Every panel is docked Fill in the same parent, so they overlap and visibility alone
            // decides which one is seen. Clearing first keeps the list from holding duplicates if
            // this method runs again. The list follows the order of the navigation nodes, but
            // ShowPanel compares references, not positions.
            contentPanels.Clear();
            contentPanels.Add(devicePanel);
            contentPanels.Add(composerPanel);
            contentPanels.Add(contactListPanel);
            contentPanels.Add(groupsPanel);
            contentPanels.Add(inboxPanel);
            contentPanels.Add(outboxPanel);
            contentPanels.Add(sentPanel);
            settings.LoadSavedSettings();
            InitializeListView_Column();
            InitializeContactGrid();
            InitializeInboxResult();
            InitializeSentResult();
            InitializeOutboxResult();
            // Reading Handle creates the form's window handle if it does not exist yet. So the
            // handle is real when the worker's Initialize receives it.
            windowHandle = Handle.ToInt32();
            initializeResult = smsWorker.Initialize(windowHandle, strGetPCID());
            workerProc = smsWorker.GetWorkerProc();
            // Substring needs GetWorkerProc to return at least 19 characters; a shorter string
            // throws ArgumentOutOfRangeException. For example, a 25-character string leaves its
            // last 6 characters.
            workerProc = workerProc.Substring(19, workerProc.Length - 19);
            // The proc value is read and the background worker started only when the driver check
            // and Initialize returned the same value. Otherwise isProcValueSet stays false and
            // procValueWorker is never started from here.
            if (driverWorkingResult == initializeResult)
            {
                int i = smsWorker.GetProcVal();
                if (i == 1)
                {
                    isProcValueSet = true;
                }
                // RunWorkerAsync throws InvalidOperationException on a BackgroundWorker that is
                // already running, so the IsBusy check guards against a second start.
                if (!procValueWorker.IsBusy)
                {
                    procValueWorker.RunWorkerAsync();
                }
            }
            SetControlsEnabled(true);
        }
        #endregion
        #region Essential Methods
        //Shows the given panel and hides all others
        private void ShowPanel(Panel panel)
        {
            // Exactly one panel ends up visible when the argument is in contentPanels. A panel
            // that is not in the list leaves all seven hidden.
            foreach (Panel contentPanel in contentPanels)
            {
                if (contentPanel == panel)
                {
                    contentPanel.Visible = true;
                }
                else
                {
                    contentPanel.Visible = false;
                }
            }
        }
        //Switches the visible panel when a navigation node is selected
        private void navigationTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // e.Node.Index is the node's position among its siblings, so this switch assumes the
            // seven top-level nodes set up in the constructor. Any index above 6 changes nothing.
            // The header picture is shown only for the device panel (0) and the outbox panel (5).
            switch (e.Node.Index)
            {
                case 0:
                    ShowPanel(devicePanel);
                    headerPictureBox.Visible = true;
                    break;
                case 1:
                    ShowPanel(composerPanel);
                    headerPictureBox.Visible = false;
                    break;
                case 2:
                    ShowPanel(contactListPanel);
                    // Rebinds the contact grid each time the tab is opened, so it shows whichever
                    // contact table is current at that moment.
                    RefreshContactList();
                    headerPictureBox.Visible = false;
                    break;
                case 3:
                    ShowPanel(groupsPanel);
                    headerPictureBox.Visible = false;
                    break;
                case 4:
                    ShowPanel(inboxPanel);
                    ResizeInboxResult();
                    headerPictureBox.Visible = false;
                    break;
                case 5:
                    ShowPanel(outboxPanel);
                    ResizeOutboxResult();
                    headerPictureBox.Visible = true;
                    break;
                case 6:
                    ShowPanel(sentPanel);
                    ResizeSentResult();
                    headerPictureBox.Visible = false;
                    break;
            }
        }

        //Hanldes the resize event of the windows
        private void SMSGadget_Resize(object sender, EventArgs e)
        {
            // Every list and grid gets its widths recalculated from its new size. The two log
            // lists keep one column set 30 pixels narrower than the list: a 500-pixel list gets a
            // 470-pixel column.
            RefreshContactList();
            //Resize the list content
            Setup_Column_Widths();
            ResizeOutboxResult();
            errorLogListView.Columns[0].Width = errorLogListView.Width - 30;
            statusListView.Columns[0].Width = statusListView.Width - 30;
            ResizeSentResult();
            ResizeOutboxResult();
            ResizeInboxResult();
        }

        //This loads windows and initializes the GSM modems
        private void SMSGadget_Load(object sender, EventArgs e)
        {
            // Equal driver-check and Initialize results hide the driver button and its separator.
            // The same comparison gates procValueWorker in InitializeInterface.
            WindowState = FormWindowState.Maximized;
            if (initializeResult == driverWorkingResult)
            {
                driverSeparator.Visible = false;
                driverButton.Visible = false;
            }
            SetEncoding();
            //This is loadinng alias file that was last saved
            if (settings.setOpenLastSavedProject && File.Exists(settings.setLastSavedProjectFile))
            {
                projectFilePath = settings.setLastSavedProjectFile;
                // If the loader is already running, the method returns at once, which also skips
                // RefreshStatusBar. Otherwise the device list is cleared so the loader starts from
                // an empty list.
                if (projectLoadWorker.IsBusy)
                {
                    return;
                }
                deviceListView.Items.Clear();
                projectLoadWorker.RunWorkerAsync();
            }
            else
            {
                // Without a project, devices are tested on the UI thread. The progress display is
                // shown before the test and hidden after it, so it stays up while the window
                // blocks.
                ShowLoadProgress(true);
                DevicesConnectionTest();
                ShowLoadProgress(false);
            }
            // With a project being loaded, projectFilePath is already set, so the status bar shows
            // "Project: " plus the path instead of "Ready".
            RefreshStatusBar();
        }

        //Sets a new SMS centre address on the device
        private bool SetSmscAddress(GsmCommMain gsmCommMain, string NewSMSC)
        {
            // A blank or all-whitespace address returns false without touching the device.
            // Otherwise SetSmscAddress is sent to the modem: success logs and returns true, and
            // any exception is logged, shown in a message box and ends in false.
            if (NewSMSC.Trim().Length > 0)
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    gsmCommMain.SetSmscAddress(NewSMSC);
                    writeLogMessage("New SMSC address " + NewSMSC + " set.", LogType.HAPPYMESSAGE);
                    return true;
                }
                catch (Exception ex)
                {
                    Cursor.Current = Cursors.Default;
                    writeLogMessage("New SMSC address " + NewSMSC + " is not set set.", LogType.ERRORMESSAGE);
                    MessageBox.Show(ex.Message);
                }
                Cursor.Current = Cursors.Default;
            }
            return false;
        }

        //Get the number of working devices
        private int GetWorkingDeviceCount()
        {
            // workingDevices is reset before the count so the result holds only this pass. The
            // counter is given this form as its owner.
            DeviceCounter counter = new DeviceCounter();
            counter.owner = this;
            counter.workingDevices = 0;
            // The counting always goes through Invoke. Invoke blocks until UpdateDeviceNode has
            // finished, so workingDevices is complete when it is read below. Invoke requires the
            // list view's handle to exist.
            deviceListView.Invoke(new MethodInvoker(counter.UpdateDeviceNode));
            return counter.workingDevices;
        }

        //Binds the contact grid to the current contact table, which the group handlers replace
        private void RefreshContactList()
        {
            dgvADDRESSBOOK.DataSource = _tblAllContacts;
            ResizeContactColumns();
        }

        //Shows the status bar at rest
        private void RefreshStatusBar()
        {
            progressBar.Visible = false;
            // With projectFilePath "" the label reads "Ready". With a path such as C:\p.sgp it
            // reads "Project: C:\p.sgp".
            statusLabel.Text = projectFilePath == "" ? "Ready" : "Project: " + projectFilePath;
        }

        //Restores the main window from the tray icon
        private void showMainForm(object sender, EventArgs e)
        {
            // Show brings back a hidden window, the window is then maximized, and Activate gives
            // it focus, in that order.
            Show();
            WindowState = FormWindowState.Maximized;
            Activate();
        }
        #endregion
        #region Settings GUI
        //Setting up column header for the list view
        private void InitializeListView_Column()
        {
            // Adds twelve device columns one at a time, at indexes 0 to 11. Code that fills or
            // reads this list depends on that order: Status at 1, Detail at 7, Port at 10, PIN at
            // 11.
            ColumnHeader column = new ColumnHeader
            {
                Text = "COM Port[Phone/Device]"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "Status"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "Model"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "Manufacturer"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "SMSC"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "Battery"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "Signal"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "Detail"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "Baud Rate"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "Timeout"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "Port"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            column = new ColumnHeader
            {
                Text = "PIN"
            };
            deviceListView.Columns.AddRange(new[]
            {
                column
            });
            // A width of 0 hides the Port column while each row still keeps its value in that
            // subitem. PIN stays visible at 50 pixels.
            deviceListView.Columns[10].Width = 0;
            deviceListView.Columns[11].Width = 50;
            deviceListView.View = View.Details;
            deviceListView.GridLines = true;
            deviceListView.FullRowSelect = true;
            // Must come after the columns exist, because it sets widths up to index 7.
            Setup_Column_Widths();
            column = new ColumnHeader
            {
                Text = "Group Name"
            };
            groupListView.Columns.AddRange(new[]
            {
                column
            });
            // The group list has two columns: names at 200 pixels and contact totals at 100.
            groupListView.Columns[0].Width = 200;
            column = new ColumnHeader
            {
                Text = "Total Contacts"
            };
            groupListView.Columns.AddRange(new[]
            {
                column
            });
            groupListView.Columns[1].Width = 100;
            groupListView.View = View.Details;
            groupListView.GridLines = true;
            groupListView.FullRowSelect = true;
            column = new ColumnHeader
            {
                Text = "Error Logs and Messages"
            };
            errorLogListView.Columns.AddRange(new[]
            {
                column
            });
            errorLogListView.View = View.Details;
            errorLogListView.GridLines = true;
            errorLogListView.FullRowSelect = true;
            //Custom resizing as per grid size
            errorLogListView.Columns[0].Width = errorLogListView.Width - 30;
        }
        //Resizing content of the GSM list view
        private void Setup_Column_Widths()
        {
            // Needs at least eight columns in deviceListView, since index 7 otherwise throws
            // ArgumentOutOfRangeException. Columns 4 to 6 and 8 to 9 keep their default width, and
            // the Port and PIN widths set at startup are not changed here.
            deviceListView.Columns[0].Width = 200;
            deviceListView.Columns[1].Width = 100;
            deviceListView.Columns[2].Width = 100;
            deviceListView.Columns[3].Width = 100;
            deviceListView.Columns[7].Width = 100;
        }
        #endregion
    }
}
