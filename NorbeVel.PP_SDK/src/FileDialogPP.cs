/*
 * Provides an abstract modal file chooser that browses one directory at a time below a top
 * directory, listing subdirectories as "\NAME" entries and filter-matched files in upper case.
 * Choosing "..." or a "\NAME" entry navigates and rereads the list; any other entry only records
 * an OK outcome in baseDialogResult, which a subclass can check before closing. The nested Filters
 * class parses "description|pattern" pairs and raises CurrentChanged, which rereads the directory.
 * Space in the name combo raises the static KeypadInputRequest event; the reply reaches every open
 * dialog through the static KeypadRet_Handler and ReceivedKeypadRet, and only the dialog holding
 * keyPadReceiver applies it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using WinCE.Forms;

namespace NorbeVel.PP_SDK
{    
    public abstract class FileDialogPP : Form
    {
        public static string LabelTextFileName = "File Name:";
        public static string LabelTextFilter = "Filter:";
        public static string ButtonTextCancel = "Cancel";
        protected static string s_ButtonTextOK = "OK";

        protected const string PARENT_DIR_STRING = "...";
        protected const string TOP_DIR_DEFAULT = @"\Storage Card";
        protected const string OK_TEXT_DEFAULT = "OK";

        #region Keypad related objects
        private const uint KEYPAD_RET_CODE = (uint)MsgCodes.ERR_MSG_SAO_CMD;
        /// <summary>
        /// Passed as the keypad type when the file name combo asks for input.
        /// </summary>
        private const ushort KEYPAD_TYPE_TEXT = 2;

        /// <summary>
        /// Raised by OnKeypadInputRequest with the keypad type, maximum length and preset text; the
        /// reply is recognised when it arrives at KeypadRet_Handler.
        /// </summary>
        public static event KeypadActivationDelegate KeypadInputRequest;
        /// <summary>
        /// Static, so one subscription serves all dialogs: events whose code matches
        /// KEYPAD_RET_CODE are forwarded to ReceivedKeypadRet, which reaches every live instance,
        /// and each instance ignores it unless its keyPadReceiver is set.
        /// </summary>
        public static void KeypadRet_Handler(Object sender, GeneralEventData data)
        {
            if (data.code == KEYPAD_RET_CODE) {
                if (ReceivedKeypadRet != null) ReceivedKeypadRet(sender, data);
            }
        }

        /// <summary>
        /// Set by subclasses; ShowDialog uses it to bring the dialog back when the parent is
        /// activated and to refocus the parent afterwards.
        /// </summary>
        protected Form m_parent = null;
        /// <summary>
        /// The control awaiting keypad text; non-null only between a request and its reply.
        /// </summary>
        protected Control keyPadReceiver = null;

        #endregion Keypad related objects

        #region Base constructor and destructor

        /// <summary>
        /// Captions are copied from the static text fields here, so changing them affects only
        /// dialogs created later. m_filter is a field initializer and is ready before this body
        /// runs.
        /// </summary>
        public FileDialogPP()
        {
            InitializeComponent();

            btnCancel.Text = ButtonTextCancel;
            btnOK.Text = s_ButtonTextOK;
            lblFileName.Text = LabelTextFileName;
            lblFilter.Text = LabelTextFilter;

            // Subscribing an instance to a static event keeps it reachable until Dispose removes
            // the handler again.
            ReceivedKeypadRet += new ReceivedKeypadRetDelegate(this.ReceivedKeypadRet_Handler);

            comboFilter.Items.Clear();
            for (int i = 0; i < m_filter.AllDescriptions.Length; ++i)
                comboFilter.Items.Add(m_filter.AllDescriptions[i]);
            // Setting SelectedIndex fires comboFilter_SelectedIndexChanged, which writes the same
            // index back; the Index setter ignores an unchanged value, so no directory read
            // happens here.
            comboFilter.SelectedIndex = m_filter.Index;
            m_filter.CurrentChanged += new EventHandler(this.m_filter_CurrentChanged);

            DialogResult = DialogResult.Cancel;
            Text = m_caption + m_curDir;
            listDirContent.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method.
            ReceivedKeypadRet -= new ReceivedKeypadRetDelegate(this.ReceivedKeypadRet_Handler);
            base.Dispose(disposing);
        }

        #endregion Base constructor and destructor

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        protected Button btnOK;
        private Button btnCancel;
        private ListView listDirContent;
        private ComboBox comboFileName;
        private ComboBox comboFilter;
        private Label lblFileName;
        private Label lblFilter;

        private void InitializeComponent()
        {
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.listDirContent = new ListView();
            this.comboFileName = new ComboBox();
            this.comboFilter = new ComboBox();
            this.lblFileName = new Label();
            this.lblFilter = new Label();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(375, 266);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(102, 44);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = OK_TEXT_DEFAULT;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnOK.KeyPress += new KeyPressEventHandler(this.btnOK_KeyPress);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(375, 316);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(102, 44);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.btnCancel.KeyPress += new KeyPressEventHandler(this.FileDialogPP_KeyPress);
            // 
            // listDirContent
            // 
            this.listDirContent.Font = new Font("Arial", 12F, FontStyle.Regular);
            this.listDirContent.Location = new Point(21, 18);
            this.listDirContent.Name = "listDirContent";
            this.listDirContent.Size = new Size(456, 233);
            this.listDirContent.TabIndex = 2;
            this.listDirContent.View = View.List;
            this.listDirContent.SelectedIndexChanged += new EventHandler(this.listDirContent_SelectedIndexChanged);
            this.listDirContent.KeyPress += new KeyPressEventHandler(this.listDirContent_KeyPress);
            // 
            // comboFileName
            // 
            this.comboFileName.DropDownStyle = ComboBoxStyle.DropDown;
            this.comboFileName.Font = new Font("Arial", 16F, FontStyle.Regular);
            this.comboFileName.Location = new Point(119, 273);
            this.comboFileName.Name = "comboFileName";
            this.comboFileName.Size = new Size(230, 31);
            this.comboFileName.TabIndex = 3;
            this.comboFileName.KeyPress += new KeyPressEventHandler(this.comboFileName_KeyPress);
            // 
            // comboFilter
            // 
            this.comboFilter.Font = new Font("Arial", 16F, FontStyle.Regular);
            this.comboFilter.Location = new Point(119, 323);
            this.comboFilter.Name = "comboFilter";
            this.comboFilter.Size = new Size(230, 31);
            this.comboFilter.TabIndex = 4;
            this.comboFilter.SelectedIndexChanged += new EventHandler(this.comboFilter_SelectedIndexChanged);
            this.comboFilter.KeyPress += new KeyPressEventHandler(this.comboFilter_KeyPress);
            // 
            // lblFileName
            // 
            this.lblFileName.Font = new Font("Arial", 12F, FontStyle.Regular);
            this.lblFileName.Location = new Point(21, 278);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Size = new Size(91, 20);
            this.lblFileName.Text = "File Name:";
            // 
            // lblFilter
            // 
            this.lblFilter.Font = new Font("Arial", 12F, FontStyle.Regular);
            this.lblFilter.Location = new Point(21, 328);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new Size(88, 20);
            this.lblFilter.Text = "Filter:";
            // 
            // FileDialogPP
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(498, 375);
            this.Controls.Add(this.lblFilter);
            this.Controls.Add(this.lblFileName);
            this.Controls.Add(this.comboFilter);
            this.Controls.Add(this.comboFileName);
            this.Controls.Add(this.listDirContent);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Location = new Point(70, 40);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileDialogPP";
            this.Text = "OpenFileDialogPP";
            this.KeyPress += new KeyPressEventHandler(this.FileDialogPP_KeyPress);
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code

        #region Standard Windows.Forms.FileDialog implementation

        /// <summary>
        /// Hides Form.ShowDialog so the directory is read with the settings made after
        /// construction, just before display.
        /// </summary>
        public DialogResult ShowDialog()
        {
            // The caption at this moment becomes the prefix ReadDirectory puts before the current
            // path.
            m_caption = this.Text;

            // Reset so an OK from an earlier showing does not carry over.
            baseDialogResult = DialogResult.Cancel;

            if (m_parent != null)
                m_parent.Activated += new EventHandler(parentForm_Activated);

            // Read current drectory and display list in list box
            ReadDirectory(m_curDir);

            // Blocks until the form closes, through Cancel or a subclass setting DialogResult.
            DialogResult ret = base.ShowDialog();

            if (m_parent != null)
            {
                m_parent.Activated -= new EventHandler(parentForm_Activated);
                m_parent.Focus();
            }
            
            return ret;
        }

        public string FileName 
        {
            // Joins directory and entry with a backslash, e.g. "\Storage Card" and "LOG.TXT" give
            // "\Storage Card\LOG.TXT".
            get { return m_curDir + "\\" + m_curFile; }
            // Keeps only the part after the last backslash; the directory part does not change
            // m_curDir. List entries are upper case, so a lower-case name selects nothing but is
            // still stored. ReadDirectory, which ShowDialog calls, replaces m_curFile with the
            // focused entry.
            set 
            {
                string tmp;
                int pos = value.LastIndexOf("\\");
                if (pos == -1)
                    tmp = value;
                else
                    tmp = value.Substring(pos + 1);

                foreach (ListViewItem item in listDirContent.Items) {
                    if (item.Text == tmp) item.Selected = true;
                }

                m_curFile = tmp;
            } 
        }

        public string Filter
        {
            get { return m_filter.GetFilter(); }
            // Setting throws ArgumentException on an odd number of "|" parts and otherwise rereads
            // the directory through CurrentChanged.
            set { m_filter.SetFilter(value); }
        }

        public int FilterIndex
        {
            get { return m_filter.Index; }
            // Zero-based; out-of-range values throw, and a change rereads the directory.
            set { m_filter.Index = value; }
        }

        public string InitialDirectory
        {
            get { return m_curDir; }
            // Ignored unless the directory exists and, after a leading backslash is added, the
            // path starts with TopDirectory; e.g. "Storage Card\Logs" becomes "\Storage
            // Card\Logs".
            set 
            {
                string tmp = value;
                DirectoryInfo di = new DirectoryInfo(tmp);
                if (di.Exists) {
                    if (!tmp.StartsWith("\\")) tmp = "\\" + tmp;
                    // Allow setting from outside only if the tree remains accessible.
                    if (tmp.StartsWith(TopDirectory)) m_curDir = tmp;
                }
            }
        }

        public string[] RecentFiles
        {
            get
            {
                // Returns a new copy of the combo items as strings; the setter replaces them all.
                String[] tmp = new String[comboFileName.Items.Count];
                for (int i = 0; i < comboFileName.Items.Count; ++i)
                    tmp[i] = comboFileName.Items[i].ToString();
                return tmp;
            }
            set
            {
                comboFileName.Items.Clear();
                foreach (String filename in value) comboFileName.Items.Add(filename);
            }
        }

        #endregion Standard Windows.Forms.FileDialog implementation

        #region Protected Virtual Functions

        protected static event ReceivedKeypadRetDelegate ReceivedKeypadRet;

        protected virtual void OnKeypadInputRequest(UInt16 type, UInt16 maxLen, string preset)
        {
            KeypadInputRequest(type, maxLen, preset);
        }

        /// <summary>
        /// Text is applied only when the first data value is zero; the receiver is cleared either
        /// way, so one request gets one reply.
        /// </summary>
        protected virtual void ReceivedKeypadRet_Handler(Object sender, GeneralEventData data)
        {
            if (keyPadReceiver != null) {
                if (data.data[0] == 0) {
                    keyPadReceiver.Text = data.text;
                    keyPadReceiver.Focus();
                    m_curFile = data.text;
                }
                keyPadReceiver = null;
            }
        }
        protected virtual void comboFileName_KeyPress(object sender, KeyPressEventArgs e)
        {
            Keys key = (Keys)e.KeyChar;
            switch (key)
            {
                case Keys.Space:
                    keyPadReceiver = this.comboFileName;
                    // Requests at most 64 characters, preset with the current text; Handled keeps
                    // the space out of the combo.
                    OnKeypadInputRequest(KEYPAD_TYPE_TEXT, 64, this.comboFileName.Text);
                    e.Handled = true;
                    return;

                default:
                    // Other keys get the dialog-wide Return/Escape handling.
                    FileDialogPP_KeyPress(sender, e);
                    return;
            }
        }

        /// <summary>
        /// Three outcomes: "..." goes up, an entry starting with "\" goes down, anything else marks
        /// OK without closing; the subclass decides whether to close.
        /// </summary>
        protected virtual void btnOK_Click(object sender, EventArgs e)
        {
            // if entry in filename combo box (a tap on OK takes the focus from it first)
            if (comboFileName.Focused || btnOK.Focused) {
                if (comboFileName.Text != "") {
                    m_curFile = comboFileName.Text;
                }
            }

            // if selection in list box
            if (m_curFile == PARENT_DIR_STRING) 
            {
                // At the top directory "..." does nothing, which keeps browsing inside
                // TopDirectory.
                if (m_curDir != TopDirectory) 
                {
                    string tmp = m_curDir;
                    // Keeps the last segment with its backslash, e.g. "\Logs" from "\Storage
                    // Card\Logs", in the same form as list entries so ReadDirectory can reselect
                    // the directory just left.
                    tmp = tmp.Substring(tmp.LastIndexOf("\\"));
                    m_curDir = ParentDir(m_curDir);
                    m_curFile = "";
                    ReadDirectory(m_curDir, tmp);
                }
            }
            else if (m_curFile.StartsWith("\\"))
            {
                // A root such as "\" already ends in a backslash, so the entry's own is dropped to
                // avoid doubling it.
                if (m_curDir.EndsWith("\\")) 
                {
                    m_curDir += m_curFile.Substring(1);
                }
                else 
                {
                    m_curDir += m_curFile;
                }

                m_curFile = "";
                ReadDirectory(m_curDir);
            }
            // if a file is selected save it, else it's the entry in combobox
            else
            {
                // A typed or selected file name; a subclass reads this through BaseDialogResult.
                baseDialogResult = DialogResult.OK;
            }       
        }

        protected virtual void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        #endregion Protected Virtual Functions

        #region Protected non Virtual Functions and Objects

        /// <summary>
        /// Lets subclasses tell an accepted entry from mere navigation after calling
        /// base.btnOK_Click.
        /// </summary>
        protected DialogResult BaseDialogResult
        {
            get { return baseDialogResult; }
        }

        /// <summary>
        /// Needs m_directoryInfo from a prior ReadDirectory. "\Storage Card\Logs" gives "\Storage
        /// Card"; "\Storage Card" has its last backslash at 0, so the root is returned.
        /// </summary>
        protected string ParentDir(string currDir)
        {
            if (m_directoryInfo.Root.ToString() == m_curDir) return currDir; // top dir has no parent dir

            if (currDir.EndsWith("\\"))
            {
                currDir = currDir.Substring(0, currDir.Length -1);
            }

            int pos = currDir.LastIndexOf("\\");
            if (pos < 1) return m_directoryInfo.Root.ToString();

            return currDir.Substring(0, pos);
        }
        #endregion Protected non Virtual Objects

        #region Private Methods

        /// <summary>
        /// Uses the focused item; only plain file names are copied to the name combo, and
        /// directories or "..." clear it so the text is never taken as a directory.
        /// </summary>
        private void listDirContent_SelectedIndexChanged(object sender, EventArgs e)
        {           
            if (listDirContent.FocusedItem != null) {
                m_curFile = listDirContent.FocusedItem.Text;
                if (!m_curFile.StartsWith("\\") && m_curFile != FileDialogPP.PARENT_DIR_STRING)
                    comboFileName.Text = m_curFile;
                else
                    comboFileName.Text = "";
                comboFileName.Invalidate();
            }
        }

        private void comboFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The Filters setter rereads the directory only if the index actually changed.
            m_filter.Index = comboFilter.SelectedIndex;
        }

        private void listDirContent_KeyPress(object sender, KeyPressEventArgs e)
        {
            Keys key = (Keys)e.KeyChar;
            switch (key)
            {
                case Keys.Space:
                    // Space on a directory or "..." navigates at once; on a file it moves focus to
                    // OK for confirmation.
                    if (m_curFile.StartsWith("\\") || m_curFile == FileDialogPP.PARENT_DIR_STRING) {
                        btnOK_Click(sender, e);
                    }
                    else btnOK.Focus();
                    return;

                default:
                    FileDialogPP_KeyPress(sender, e);
                    return;
            }
        }

        /// <summary>
        /// Key chars are cast to Keys: 13 is Return (acts as OK) and 27 is Escape (acts as Cancel);
        /// others pass through untouched.
        /// </summary>
        private void FileDialogPP_KeyPress(object sender, KeyPressEventArgs e)
        {
            Keys key = (Keys)e.KeyChar;
            switch (key)
            {               
                case Keys.Return:
                    btnOK_Click(sender, e);
                    return;

                case Keys.Escape:
                    btnCancel_Click(sender, e);
                    return;
            }
        }

        private void comboFilter_KeyPress(Object sender, KeyPressEventArgs e)
        {
            FileDialogPP_KeyPress(sender, e);
            return;
        }

        private void btnOK_KeyPress(Object sender, KeyPressEventArgs e)
        {
            FileDialogPP_KeyPress(sender, e);
            return;
        }

        /// <summary>
        /// Culture-sensitive, case-sensitive comparison of the original names, applied before names
        /// are upper-cased.
        /// </summary>
        int SortInfoAlphabet(FileSystemInfo x, FileSystemInfo y)
        {
            return String.Compare(x.Name, y.Name);
        }

        private void ReadDirectory(string dir)
        {
            // An empty name makes the first entry focused.
            ReadDirectory(dir, "");
        }

        /// <summary>
        /// Rebuilds the list and resets m_curDir, m_directoryInfo, the caption and m_curFile;
        /// selectedItemName is matched case-insensitively because both sides are upper-cased.
        /// </summary>
        private void ReadDirectory(string dir, string selectedItemName)
        {            
            ListViewItem item;
            string dirItemText;
            int index;

            m_curDir = dir;
            m_directoryInfo = new DirectoryInfo(m_curDir);
            listDirContent.Clear();

            // "..." is offered neither at the file-system root nor at TopDirectory.
            if (m_directoryInfo.Root.ToString() != m_curDir && m_curDir != TopDirectory) // add parent dir only if current dir != top dir
                listDirContent.Items.Add(new ListViewItem(FileDialogPP.PARENT_DIR_STRING));

            // read directories in current directory
            DirectoryInfo[] pdi = m_directoryInfo.GetDirectories();
            Array.Sort<DirectoryInfo>(pdi, SortInfoAlphabet);
            foreach (DirectoryInfo di in pdi)
            {
                // The leading backslash marks directories; btnOK_Click and the key handlers rely
                // on it.
                dirItemText = @"\" + di.Name.ToUpper();
                item = new ListViewItem(dirItemText);
                listDirContent.Items.Add(item);
                if (item.Text == selectedItemName.ToUpper()) {
                    index = listDirContent.Items.IndexOf(item);
                    listDirContent.Items[index].Selected = true;
                    listDirContent.Items[index].Focused = true;
                }
            }

            // read files in current directory
            string[] s = m_filter.CurrExpression.Split(';');
            int count = 0;
            FileInfo[][] fi = new FileInfo[s.Length][];

            for (int i = 0; i < s.Length; ++i)
            {
                // An empty expression (no filter set) admits no file; Mono's GetFiles refuses it.
                fi[i] = s[i].Length == 0 ? new FileInfo[0] : m_directoryInfo.GetFiles(s[i]);
                count += fi[i].Length;
            }

            FileInfo[] cfi = new FileInfo[count];

            //concatenate the arrays and add them to the listbox
            int copyPos = 0;
            for (int i = 0; i < s.Length; ++i) 
            {
                // Each pattern's results are placed one after another in cfi.
                fi[i].CopyTo(cfi, copyPos);
                copyPos += fi[i].Length;
            }
            // Sorting after joining interleaves the results of all patterns alphabetically.
            Array.Sort<FileInfo>(cfi, SortInfoAlphabet);

            foreach (FileInfo f in cfi)
            {
                item = new ListViewItem(f.Name.ToUpper());
                if (item != null) {
                    listDirContent.Items.Add(item);
                    if (item.Text == selectedItemName.ToUpper()) {
                        index = listDirContent.Items.IndexOf(item);
                        listDirContent.Items[index].Selected = true;
                        listDirContent.Items[index].Focused = true;
                    }
                }
            }

            // With nothing to reselect the first entry is focused; an empty list makes Items[0]
            // throw, which is swallowed, so m_curFile ends up "".
            if (selectedItemName == "") {
                try {
                    listDirContent.Items[0].Focused = true;
                    listDirContent.Items[0].Selected = true;
                }
                catch (ArgumentOutOfRangeException) { };
            }
            Text = m_caption + m_curDir;
            m_curFile = (listDirContent.FocusedItem != null) ? listDirContent.FocusedItem.Text : "";
        }

        /// <summary>
        /// Also runs twice per SetFilter, once from Clear and once after parsing; an empty filter
        /// leaves the combo empty.
        /// </summary>
        private void m_filter_CurrentChanged(object sender, EventArgs e)
        {
            ReadDirectory(m_curDir);

            comboFilter.Items.Clear();
            if (m_filter.AllDescriptions.Length != 0) 
            {
                for (int i = 0; i < m_filter.AllDescriptions.Length; ++i)
                    comboFilter.Items.Add(m_filter.AllDescriptions[i]);
                comboFilter.SelectedIndex = m_filter.Index;
            }
        }

        /// <summary>
        /// Brings the open dialog back to the front whenever its parent is activated.
        /// </summary>
        private void parentForm_Activated(object sender, EventArgs e)
        {
            Activate();
        }
         
        #endregion Private Methods

        #region Filters class
        // Class for dissecting and managing a User selected filter for this dialog.
        // The filter consists of (optionally) multiple filter expressions (i.e. "txt|*.txt")
        // seperated by "|". (note: ""Text Files (*.txt)|*.txt"" only contains one filter expression)
        // The String for a filter expression consists of a description part (the string
        // preceding "|") and a filter part which must consist of at least one filter term
        // with multiple terms being possibly seperated by ";". (wildcard characters are 
        // needed around the extension name!!!)
        protected class Filters
        {
            /// <summary>
            /// Clear runs before validation, so a rejected string leaves the filter empty.
            /// "Text|*.txt|All|*.*" gives descriptions "Text" and "All" with expressions "*.txt"
            /// and "*.*"; "" splits into one part and throws.
            /// </summary>
            public void SetFilter(String filterString)
            {
                this.Clear();
                String[] filterString_array = filterString.Split('|');
                int no_of_words = filterString_array.Length;
               // The format string of the filter seems to be broken...
                if (no_of_words % 2 != 0) throw new ArgumentException("Illegal filter string");
                for (int i = 0; i < no_of_words; ++i) {
                    if (i % 2 == 0) m_description.Add(filterString_array[i]);
                    else m_expression.Add(filterString_array[i]);
                }
                if (CurrentChanged != null) CurrentChanged(this, new EventArgs());
            }

            /// <summary>
            /// Rebuilds the pipe-separated form; an empty filter returns "".
            /// </summary>
            public String GetFilter() //get the full filter string
            {
                String ret = "";
                for (int i = 0; i < m_description.Count; ++i) 
                        ret += "|" + m_description[i] + "|" + m_expression[i];          
                if (ret.Length > 0) ret = ret.Remove(0, 1); // Remove the first seperator because it's no needed
                return ret;
            }

            /// <summary>
            /// The lists must exist before SetFilter, which clears them.
            /// </summary>
            public Filters(String filterString)
            {
                m_description = new List<string>(3);
                m_expression = new List<string>(3);
                m_selected = 0;
                this.SetFilter(filterString);
            }

            public int Index
            {
                get { return m_selected; }
                set
                {
                    // With no expressions every value is out of range.
                    if (value < 0 || value > m_expression.Count - 1) throw new ArgumentOutOfRangeException();
                    if (value != m_selected) {
                        m_selected = value;
                        if (CurrentChanged != null) CurrentChanged(this, new EventArgs());
                    }
                }
            }

            public String CurrExpression //gives current filter expression, "" if none exists
            {
                get
                {
                    if (m_expression.Count == 0) return "";
                    return m_expression[m_selected];
                }
            }

            /// <summary>
            /// Raises CurrentChanged only if something was actually cleared.
            /// </summary>
            private void Clear() //clear all filter expressions from filter
            {
                if (m_selected != 0 || m_expression.Count != 0 || m_description.Count != 0) {
                    m_selected = 0;
                    m_expression.Clear();
                    m_description.Clear();
                    if (CurrentChanged != null) CurrentChanged(this, new EventArgs());
                }
            }

            public String CurrDescription
            {
                // Throws when no filter is set.
                get { return m_description[m_selected]; }
            }

            public String[] AllDescriptions
            {
                // Returns a new array on each call.
                get { return m_description.ToArray(); }
            }

            public event EventHandler CurrentChanged;

            private List<String> m_description;
            private List<String> m_expression;
            private int m_selected;    
        }
        #endregion Filters class
        #region Base variables

        /// <summary>
        /// Subclasses may change TopDirectory; m_curDir starts at the same default.
        /// </summary>
        protected string m_curDir = TOP_DIR_DEFAULT;      
        protected string TopDirectory = TOP_DIR_DEFAULT;

        protected string m_caption = "File in ";

        /// <summary>
        /// One description/pattern pair, so the filter combo starts with a single entry.
        /// </summary>
        private Filters m_filter = new Filters("All Files (*.*)|*.*");
        
        private DialogResult baseDialogResult = DialogResult.Cancel;

        /// <summary>
        /// Set by ReadDirectory; ParentDir depends on it.
        /// </summary>
        protected DirectoryInfo m_directoryInfo;

        /// <summary>
        /// Holds a file name, a "\NAME" directory entry, "..." or typed text.
        /// </summary>
        private string m_curFile = "";

        protected delegate void ReceivedKeypadRetDelegate(object sender, GeneralEventData data);

        #endregion Base variables
    }
}
