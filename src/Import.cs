/*
 * A dialog that collects what a contact import needs: file path, file type, delimiter, worksheet
 * name, and which source column feeds each contact field. The constructor builds the controls,
 * gathers the eight mapping combos into mapCombos in columnList order, and then loads the header.
 * Browsing or typing a path can switch the file type by extension. Any change of path, type or
 * delimiter reloads the combos from a CSV file's header line. On OK, each combo becomes a column
 * name or "-1"; Name and Phone must be mapped, and Excel also needs a worksheet, before filename,
 * ws and columnList are stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SMSGadget
{
    /// <summary>
    /// Asks for the file to import contacts from (Excel worksheet or CSV/tab-delimited text) and
    /// which of its columns hold each contact field. The caller reads the file itself.
    /// </summary>
    public class Import : Form
    {
        /// <summary>
        /// Always item 0 of every mapping combo; a header cell with this exact text is renamed so
        /// it cannot be read back as unmapped.
        /// </summary>
        private const string NotMapped = "(not mapped)";

        // The chosen file type and delimiter; the caller reads Checked.
        public RadioButton excelRadio;
        public RadioButton csvRadio;
        public RadioButton commaRadio;

        // Set when OK is accepted.
        public string filename = "";
        /// <summary>
        /// Matches the initial worksheet text box value; OK replaces it with the trimmed text.
        /// </summary>
        public string ws = "Sheet1";

        // Source column names in this order: name, group, phone, custom field 1 to 3,
        // subscription flag, subscription field. "-1" means the field is not mapped.
        public List<string> columnList = new List<string> { "-1", "-1", "-1", "-1", "-1", "-1", "-1", "-1" };

        // Filled by the caller.
        public List<object[]> excelList = new List<object[]>();
        public List<object[]> subscriptionList = new List<object[]>();

        // Read by the grid and subscription import paths of the main form; set by whoever
        // starts them. The grid is never shown.
        public DataGridView gridViewContacts;
        public bool RemoveNonDigits;
        public int AddLeadingZero;
        public string CountryCode = "";
        public List<string[]> Subscriptions = new List<string[]>();
        public Dictionary<string, int> CustomColumns = new Dictionary<string, int>();

        private GroupBox typeGroup;
        private GroupBox delimiterGroup;
        private RadioButton tabRadio;
        private Label fileLabel;
        private TextBox fileTextBox;
        private Button browseButton;
        private Label wsLabel;
        private TextBox wsTextBox;
        private GroupBox columnsGroup;
        private Label nameLabel;
        private Label groupLabel;
        private Label phoneLabel;
        private Label custom1Label;
        private Label custom2Label;
        private Label custom3Label;
        private Label flagLabel;
        private Label subscriptionFieldLabel;
        private ComboBox nameCombo;
        private ComboBox groupCombo;
        private ComboBox phoneCombo;
        private ComboBox custom1Combo;
        private ComboBox custom2Combo;
        private ComboBox custom3Combo;
        private ComboBox flagCombo;
        private ComboBox subscriptionFieldCombo;
        private Button okButton;
        private Button cancelButton;

        // The mapping combos in columnList order.
        private ComboBox[] mapCombos;

        public Import()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the combos, and precede LoadHeader,
            // which indexes this array; its order must match columnList.
            mapCombos = new ComboBox[] { nameCombo, groupCombo, phoneCombo, custom1Combo, custom2Combo, custom3Combo, flagCombo, subscriptionFieldCombo };
            LoadHeader();
            UpdateEnabled();
        }

        private void InitializeComponent()
        {
            typeGroup = new GroupBox();
            excelRadio = new RadioButton();
            csvRadio = new RadioButton();
            delimiterGroup = new GroupBox();
            commaRadio = new RadioButton();
            tabRadio = new RadioButton();
            fileLabel = new Label();
            fileTextBox = new TextBox();
            browseButton = new Button();
            wsLabel = new Label();
            wsTextBox = new TextBox();
            columnsGroup = new GroupBox();
            nameLabel = new Label();
            groupLabel = new Label();
            phoneLabel = new Label();
            custom1Label = new Label();
            custom2Label = new Label();
            custom3Label = new Label();
            flagLabel = new Label();
            subscriptionFieldLabel = new Label();
            nameCombo = new ComboBox();
            groupCombo = new ComboBox();
            phoneCombo = new ComboBox();
            custom1Combo = new ComboBox();
            custom2Combo = new ComboBox();
            custom3Combo = new ComboBox();
            flagCombo = new ComboBox();
            subscriptionFieldCombo = new ComboBox();
            okButton = new Button();
            cancelButton = new Button();
            gridViewContacts = new DataGridView();
            typeGroup.SuspendLayout();
            delimiterGroup.SuspendLayout();
            columnsGroup.SuspendLayout();
            SuspendLayout();

            typeGroup.Name = "typeGroup";
            typeGroup.Text = "File type";
            typeGroup.Location = new Point(12, 8);
            typeGroup.Size = new Size(220, 48);
            typeGroup.Controls.Add(excelRadio);
            typeGroup.Controls.Add(csvRadio);

            excelRadio.Name = "excelRadio";
            excelRadio.Text = "Excel (.xls)";
            excelRadio.Location = new Point(10, 18);
            excelRadio.Size = new Size(95, 22);

            csvRadio.Name = "csvRadio";
            csvRadio.Text = "CSV / text";
            csvRadio.Location = new Point(115, 18);
            csvRadio.Size = new Size(95, 22);
            csvRadio.Checked = true;
            csvRadio.CheckedChanged += FileType_CheckedChanged;

            delimiterGroup.Name = "delimiterGroup";
            delimiterGroup.Text = "Delimiter";
            delimiterGroup.Location = new Point(244, 8);
            delimiterGroup.Size = new Size(184, 48);
            delimiterGroup.Controls.Add(commaRadio);
            delimiterGroup.Controls.Add(tabRadio);

            commaRadio.Name = "commaRadio";
            commaRadio.Text = "Comma";
            commaRadio.Location = new Point(10, 18);
            commaRadio.Size = new Size(80, 22);
            commaRadio.Checked = true;
            commaRadio.CheckedChanged += Delimiter_CheckedChanged;

            tabRadio.Name = "tabRadio";
            tabRadio.Text = "Tab";
            tabRadio.Location = new Point(100, 18);
            tabRadio.Size = new Size(70, 22);

            fileLabel.Name = "fileLabel";
            fileLabel.Text = "File:";
            fileLabel.Location = new Point(12, 71);
            fileLabel.Size = new Size(70, 18);

            fileTextBox.Name = "fileTextBox";
            fileTextBox.Location = new Point(88, 68);
            fileTextBox.Size = new Size(256, 22);
            fileTextBox.TextChanged += FileTextBox_TextChanged;

            browseButton.Name = "browseButton";
            browseButton.Text = "Browse...";
            browseButton.Location = new Point(352, 66);
            browseButton.Size = new Size(76, 26);
            browseButton.Click += BrowseButton_Click;

            wsLabel.Name = "wsLabel";
            wsLabel.Text = "Worksheet:";
            wsLabel.Location = new Point(12, 103);
            wsLabel.Size = new Size(70, 18);

            wsTextBox.Name = "wsTextBox";
            wsTextBox.Location = new Point(88, 100);
            wsTextBox.Size = new Size(140, 22);
            wsTextBox.Text = "Sheet1";

            columnsGroup.Name = "columnsGroup";
            columnsGroup.Text = "Columns";
            columnsGroup.Location = new Point(12, 132);
            columnsGroup.Size = new Size(416, 250);
            SetUpMapping(nameLabel, "nameLabel", "Name:", nameCombo, "nameCombo", 0);
            SetUpMapping(groupLabel, "groupLabel", "Group:", groupCombo, "groupCombo", 1);
            SetUpMapping(phoneLabel, "phoneLabel", "Phone:", phoneCombo, "phoneCombo", 2);
            SetUpMapping(custom1Label, "custom1Label", "Custom field 1:", custom1Combo, "custom1Combo", 3);
            SetUpMapping(custom2Label, "custom2Label", "Custom field 2:", custom2Combo, "custom2Combo", 4);
            SetUpMapping(custom3Label, "custom3Label", "Custom field 3:", custom3Combo, "custom3Combo", 5);
            SetUpMapping(flagLabel, "flagLabel", "Subscription flag:", flagCombo, "flagCombo", 6);
            SetUpMapping(subscriptionFieldLabel, "subscriptionFieldLabel", "Subscription field:", subscriptionFieldCombo, "subscriptionFieldCombo", 7);

            okButton.Name = "okButton";
            okButton.Text = "OK";
            okButton.Location = new Point(272, 392);
            okButton.Size = new Size(75, 26);
            okButton.Click += OkButton_Click;

            cancelButton.Name = "cancelButton";
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(353, 392);
            cancelButton.Size = new Size(75, 26);
            cancelButton.DialogResult = DialogResult.Cancel;

            gridViewContacts.Name = "gridViewContacts";
            gridViewContacts.Visible = false;

            Name = "Import";
            Text = "Import Contacts";
            ClientSize = new Size(440, 430);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.Add(typeGroup);
            Controls.Add(delimiterGroup);
            Controls.Add(fileLabel);
            Controls.Add(fileTextBox);
            Controls.Add(browseButton);
            Controls.Add(wsLabel);
            Controls.Add(wsTextBox);
            Controls.Add(columnsGroup);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            Controls.Add(gridViewContacts);
            typeGroup.ResumeLayout(false);
            delimiterGroup.ResumeLayout(false);
            columnsGroup.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        private void SetUpMapping(Label label, string labelName, string text, ComboBox combo, string comboName, int row)
        {
            label.Name = labelName;
            label.Text = text;
            // Rows are 27 pixels apart; row 7 puts the label at y 216, inside the 250-pixel group
            // box.
            label.Location = new Point(10, 27 + 27 * row);
            label.Size = new Size(120, 18);
            combo.Name = comboName;
            combo.DropDownStyle = ComboBoxStyle.DropDown;
            combo.Location = new Point(136, 24 + 27 * row);
            combo.Size = new Size(266, 22);
            columnsGroup.Controls.Add(label);
            columnsGroup.Controls.Add(combo);
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Import Contacts";
                dialog.Filter = "CSV or text files (*.csv;*.txt)|*.csv;*.txt|Excel 97-2003 workbooks (*.xls)|*.xls|All files (*.*)|*.*";
                // FilterIndex is 1-based, so 2 selects the Excel filter.
                dialog.FilterIndex = excelRadio.Checked ? 2 : 1;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    fileTextBox.Text = dialog.FileName;
                }
            }
        }

        private void FileTextBox_TextChanged(object sender, EventArgs e)
        {
            // The extension picks the file type; the type change reloads the header itself.
            string extension = Path.GetExtension(fileTextBox.Text.Trim()).ToLowerInvariant();
            // Only csvRadio has a handler, but both radios share typeGroup, so checking excelRadio
            // unchecks csvRadio and the handler fires anyway.
            if (extension == ".xls" && !excelRadio.Checked)
            {
                excelRadio.Checked = true;
            }
            else if ((extension == ".csv" || extension == ".txt") && !csvRadio.Checked)
            {
                csvRadio.Checked = true;
            }
            else
            {
                // Covers an unchanged type and any other extension, such as ".xlsx", which leaves
                // the current type as it is.
                LoadHeader();
            }
        }

        private void FileType_CheckedChanged(object sender, EventArgs e)
        {
            UpdateEnabled();
            LoadHeader();
        }

        private void Delimiter_CheckedChanged(object sender, EventArgs e)
        {
            // Only commaRadio is wired, but picking Tab unchecks it, so either choice reloads the
            // header.
            LoadHeader();
        }

        private void UpdateEnabled()
        {
            // The delimiter applies only to text files, and the worksheet only to Excel.
            delimiterGroup.Enabled = csvRadio.Checked;
            wsLabel.Enabled = excelRadio.Checked;
            wsTextBox.Enabled = excelRadio.Checked;
        }

        /// <summary>
        /// For a CSV/text file, fills the combos with the header line's column names and selects
        /// the columns by position as the main form reads them: name 0, phone 1, group 2, custom
        /// fields 3 to 5, subscription flag 6 and field 7, each only when the file has it. For
        /// Excel the combos are left for the user to type or pick the column names.
        /// </summary>
        private void LoadHeader()
        {
            if (!csvRadio.Checked)
            {
                // The combos keep whatever items an earlier CSV load left in them.
                return;
            }
            string[] names = new string[0];
            string path = fileTextBox.Text.Trim();
            // A missing or unreadable file leaves names empty, so each combo holds only NotMapped
            // and selects it.
            if (File.Exists(path))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(path))
                    {
                        string line = reader.ReadLine();
                        if (line != null)
                        {
                            names = line.Split(commaRadio.Checked ? ',' : '\t');
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            for (int i = 0; i < names.Length; i++)
            {
                // Renaming blank cells, "-1" and NotMapped keeps OkButton_Click from reading a
                // real column as unmapped; a header of Name,,Phone gives Name, Column 2 and Phone.
                names[i] = names[i].Trim().Trim('"');
                if (names[i] == "" || names[i] == "-1" || names[i] == NotMapped)
                {
                    names[i] = "Column " + (i + 1);
                }
            }
            // Source position of each columnList entry.
            int[] positions = { 0, 2, 1, 3, 4, 5, 6, 7 };
            for (int k = 0; k < mapCombos.Length; k++)
            {
                mapCombos[k].Items.Clear();
                mapCombos[k].Items.Add(NotMapped);
                mapCombos[k].Items.AddRange(names);
                // The +1 skips NotMapped at index 0. For the header Name,Phone,Group, groupCombo
                // takes position 2, so index 3 selects Group; custom field 1 wants position 3,
                // which is past the end, so it falls back to index 0.
                mapCombos[k].SelectedIndex = positions[k] < names.Length ? positions[k] + 1 : 0;
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            string path = fileTextBox.Text.Trim();
            List<string> columns = new List<string>();
            foreach (ComboBox combo in mapCombos)
            {
                // Text is read rather than SelectedIndex, so a typed column name, such as an Excel
                // header, counts too.
                string name = combo.Text.Trim();
                columns.Add(name == "" || name == NotMapped ? "-1" : name);
            }
            // Entries 0 and 2 are the name and phone columns.
            if (columns[0] == "-1" || columns[2] == "-1")
            {
                Refuse("Choose the Name and Phone columns.");
                return;
            }
            if (excelRadio.Checked && wsTextBox.Text.Trim() == "")
            {
                Refuse("Enter the worksheet name.");
                return;
            }
            // Written only after validation passes, so a refused OK leaves the earlier values in
            // place.
            filename = path;
            ws = wsTextBox.Text.Trim();
            columnList = columns;
            // okButton has no DialogResult of its own, so setting it here is what closes the
            // dialog with OK.
            DialogResult = DialogResult.OK;
        }

        private void Refuse(string message)
        {
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            DialogResult = DialogResult.None;
        }
    }
}
