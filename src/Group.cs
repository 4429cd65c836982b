/*
 * A modal dialog for naming a group and choosing its members by moving contact rows between two
 * DataTables, each bound to its own grid. The caller assigns _tblNonGroupMembers and/or
 * _tblGroupMembers, then calls LoadMembers or LoadEditMembers. These record the existing group
 * names and run PrepareTables, which creates any missing table, clears every chk and binds the
 * grids. Add and Remove call MoveRows in opposite directions. On OK, Group_FormClosing refuses an
 * empty or duplicate name by cancelling the close; otherwise the caller reads txtGroupName and
 * both tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace SMSGadget
{
    /// <summary>
    /// Dialog to create or edit a group: a name plus the contacts moved from the "Contacts" grid
    /// (_tblNonGroupMembers) to the "Group members" grid (_tblGroupMembers). Both tables have the
    /// columns chk, Name and Phone; after OK neither is null.
    /// </summary>
    public class Group : Form
    {
        /// <summary>
        /// Public so the caller can read the name after OK, when it has been trimmed.
        /// </summary>
        public TextBox txtGroupName;
        /// <summary>
        /// Assigned by the caller before either Load method runs; PrepareTables fills in whichever
        /// one is still null.
        /// </summary>
        public DataTable _tblGroupMembers;
        public DataTable _tblNonGroupMembers;

        private Label lblGroupName;
        private Label lblContacts;
        private Label lblMembers;
        private DataGridView gridContacts;
        private DataGridView gridMembers;
        private Button btnAdd;
        private Button btnRemove;
        private Button btnOK;
        private Button btnCancel;

        // Existing group names (null when there are none) and, when editing, the group's own name.
        private List<string> _groups;
        /// <summary>
        /// Null for a new group, so no existing name is exempt from the duplicate check.
        /// </summary>
        private string _ownName;

        public Group()
        {
            InitializeComponent();
        }

        /// <summary>
        /// New group: _tblNonGroupMembers holds all contacts; the members start empty.
        /// </summary>
        public void LoadMembers(List<string> groups)
        {
            _groups = groups;
            _ownName = null;
            PrepareTables();
        }

        /// <summary>
        /// Edit group: either table may be null when empty; groupName is the current name.
        /// </summary>
        public void LoadEditMembers(List<string> groups, string groupName)
        {
            _groups = groups;
            _ownName = groupName;
            txtGroupName.Text = groupName;
            PrepareTables();
        }

        private void PrepareTables()
        {
            // With no table at all, the schema is built from scratch; a new group with no contacts
            // then shows two empty grids.
            if (_tblNonGroupMembers == null && _tblGroupMembers == null)
            {
                _tblNonGroupMembers = new DataTable();
                _tblNonGroupMembers.Columns.Add("chk", typeof(bool));
                _tblNonGroupMembers.Columns.Add("Name", typeof(string));
                _tblNonGroupMembers.Columns.Add("Phone", typeof(string));
            }
            if (_tblNonGroupMembers == null)
            {
                // Clone copies the columns but no rows, so the missing side gets the same schema
                // as the other.
                _tblNonGroupMembers = _tblGroupMembers.Clone();
            }
            if (_tblGroupMembers == null)
            {
                _tblGroupMembers = _tblNonGroupMembers.Clone();
            }

            // The tables are copies of the contact list, whose chk marks rows for sending.
            foreach (DataRow row in _tblNonGroupMembers.Rows)
            {
                // Cleared so that marks left over from the contact list are not taken as move
                // selections by MoveRows.
                row["chk"] = false;
            }
            foreach (DataRow row in _tblGroupMembers.Rows)
            {
                row["chk"] = false;
            }

            gridContacts.DataSource = _tblNonGroupMembers;
            gridMembers.DataSource = _tblGroupMembers;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            MoveRows(gridContacts, _tblNonGroupMembers, _tblGroupMembers);
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            MoveRows(gridMembers, _tblGroupMembers, _tblNonGroupMembers);
        }

        /// <summary>
        /// Moves the checked rows, or the selected ones if none is checked, keeping their order.
        /// </summary>
        private void MoveRows(DataGridView grid, DataTable source, DataTable target)
        {
            if (source == null || target == null)
            {
                return;
            }
            // Pushes a pending cell edit, such as a check box just clicked, into the DataTable
            // before chk is read.
            grid.EndEdit();
            if (BindingContext != null)
            {
                BindingContext[source].EndCurrentEdit();
            }

            // Rows are collected first because removing them from source.Rows while enumerating it
            // would break the loop.
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in source.Rows)
            {
                // The type test skips DBNull, so a row whose chk is empty counts as unchecked.
                if (row["chk"] is bool && (bool)row["chk"])
                {
                    rows.Add(row);
                }
            }
            if (rows.Count == 0)
            {
                foreach (DataGridViewRow gridRow in grid.SelectedRows)
                {
                    DataRowView view = gridRow.DataBoundItem as DataRowView;
                    if (view != null)
                    {
                        rows.Add(view.Row);
                    }
                }
                // Sorts by position in the source table, so rows move in table order whatever
                // order SelectedRows lists them; selecting rows 3 and then 1 moves 1 before 3.
                rows.Sort((a, b) => source.Rows.IndexOf(a).CompareTo(source.Rows.IndexOf(b)));
            }

            foreach (DataRow row in rows)
            {
                // ImportRow appends a copy as the last row, which is why the check box is then
                // cleared on Rows[Count - 1].
                target.ImportRow(row);
                target.Rows[target.Rows.Count - 1]["chk"] = false;
                // The row leaves the source only after its copy is in the target.
                source.Rows.Remove(row);
            }
        }

        // OK is checked here rather than in btnOK's Click, because Mono closes a modal form as
        // soon as the button sets DialogResult; cancelling the close keeps the dialog open on
        // both .NET and Mono.
        private void Group_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel and the close box skip all checks.
            if (DialogResult != DialogResult.OK)
            {
                return;
            }

            string name = txtGroupName.Text.Trim();
            string error = null;
            if (name.Length == 0)
            {
                error = "Please enter a group name.";
            }
            else if (_groups != null && !string.Equals(name, _ownName, StringComparison.OrdinalIgnoreCase))
            {
                foreach (string group in _groups)
                {
                    if (string.Equals(name, group, StringComparison.OrdinalIgnoreCase))
                    {
                        error = "A group named \"" + name + "\" already exists.";
                        break;
                    }
                }
            }

            if (error != null)
            {
                // Cancelling the close keeps the dialog open; resetting DialogResult stops the
                // open form from still reporting OK.
                e.Cancel = true;
                DialogResult = DialogResult.None;
                MessageBox.Show(error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtGroupName.Focus();
                return;
            }

            // Writes the trimmed name back, since the caller reads it from the text box.
            txtGroupName.Text = name;
            // Guarantees both tables exist after OK, even if neither Load method was called.
            if (_tblNonGroupMembers == null || _tblGroupMembers == null)
            {
                PrepareTables();
            }
        }

        // Commits a check box click at once, so the DataTable sees it before a button is clicked.
        private void grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            if (grid.IsCurrentCellDirty)
            {
                // Without this, a check box click stays an uncommitted edit until the cell loses
                // focus.
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private static void SetUpGrid(DataGridView grid, string name, int x)
        {
            grid.Name = name;
            grid.Location = new Point(x, 68);
            grid.Size = new Size(250, 300);
            // Column generation is off so that only the three columns added below appear; only chk
            // is editable.
            grid.AutoGenerateColumns = false;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.RowHeadersVisible = false;
            grid.BackgroundColor = SystemColors.Window;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "chk", DataPropertyName = "chk", HeaderText = "", Width = 30 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Name", DataPropertyName = "Name", HeaderText = "Name", Width = 110, ReadOnly = true });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Phone", DataPropertyName = "Phone", HeaderText = "Phone", Width = 105, ReadOnly = true });
        }

        private void InitializeComponent()
        {
            lblGroupName = new Label();
            txtGroupName = new TextBox();
            lblContacts = new Label();
            lblMembers = new Label();
            gridContacts = new DataGridView();
            gridMembers = new DataGridView();
            btnAdd = new Button();
            btnRemove = new Button();
            btnOK = new Button();
            btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)gridContacts).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridMembers).BeginInit();
            SuspendLayout();

            lblGroupName.Name = "lblGroupName";
            lblGroupName.Text = "Group name:";
            lblGroupName.Location = new Point(12, 15);
            lblGroupName.AutoSize = true;

            txtGroupName.Name = "txtGroupName";
            txtGroupName.Location = new Point(100, 12);
            txtGroupName.Size = new Size(250, 20);
            txtGroupName.TabIndex = 0;

            lblContacts.Name = "lblContacts";
            lblContacts.Text = "Contacts";
            lblContacts.Location = new Point(12, 48);
            lblContacts.AutoSize = true;

            lblMembers.Name = "lblMembers";
            lblMembers.Text = "Group members";
            lblMembers.Location = new Point(378, 48);
            lblMembers.AutoSize = true;

            SetUpGrid(gridContacts, "gridContacts", 12);
            gridContacts.TabIndex = 1;
            gridContacts.CurrentCellDirtyStateChanged += grid_CurrentCellDirtyStateChanged;

            SetUpGrid(gridMembers, "gridMembers", 378);
            gridMembers.TabIndex = 4;
            gridMembers.CurrentCellDirtyStateChanged += grid_CurrentCellDirtyStateChanged;

            btnAdd.Name = "btnAdd";
            btnAdd.Text = "Add >>";
            btnAdd.Location = new Point(272, 170);
            btnAdd.Size = new Size(96, 28);
            btnAdd.TabIndex = 2;
            btnAdd.Click += btnAdd_Click;

            btnRemove.Name = "btnRemove";
            btnRemove.Text = "<< Remove";
            btnRemove.Location = new Point(272, 208);
            btnRemove.Size = new Size(96, 28);
            btnRemove.TabIndex = 3;
            btnRemove.Click += btnRemove_Click;

            btnOK.Name = "btnOK";
            btnOK.Text = "OK";
            btnOK.Location = new Point(472, 380);
            btnOK.Size = new Size(75, 26);
            btnOK.TabIndex = 5;
            btnOK.DialogResult = DialogResult.OK;

            btnCancel.Name = "btnCancel";
            btnCancel.Text = "Cancel";
            btnCancel.Location = new Point(553, 380);
            btnCancel.Size = new Size(75, 26);
            btnCancel.TabIndex = 6;
            btnCancel.DialogResult = DialogResult.Cancel;

            Name = "Group";
            Text = "Group";
            ClientSize = new Size(640, 418);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormClosing += Group_FormClosing;
            Controls.Add(lblGroupName);
            Controls.Add(txtGroupName);
            Controls.Add(lblContacts);
            Controls.Add(lblMembers);
            Controls.Add(gridContacts);
            Controls.Add(gridMembers);
            Controls.Add(btnAdd);
            Controls.Add(btnRemove);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);

            ((System.ComponentModel.ISupportInitialize)gridContacts).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridMembers).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
