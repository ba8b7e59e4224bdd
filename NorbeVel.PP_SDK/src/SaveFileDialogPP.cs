/*
 * Extends the browsing dialog into a save chooser whose top directory and caption come from static
 * settings read at construction. When the base OK handling accepts a file name, an existing file
 * triggers an overwrite question defaulting to the second button; Yes or a new name sets
 * DialogResult to OK, which closes the modal form.
 */
using System;
using System.Windows.Forms;
using System.IO;
using WinCE.Forms;

namespace NorbeVel.PP_SDK
{
    public class SaveFileDialogPP : FileDialogPP
    {
        private System.ComponentModel.IContainer components = null;

        public SaveFileDialogPP(Form parent)
        {
            m_parent = parent;

            InitializeComponent();

            // Static values are read here, so TopDir and CaptionTextDefault must be set before a
            // dialog is created.
            TopDirectory = s_topDir;
            Text = s_caption;
            m_caption = s_caption;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Dpi;
        }

        public static string TopDir
        {
            get { return s_topDir; }
            // Ignored if the directory does not exist; a leading backslash is added otherwise.
            set
            {
                string tmp = value;
                DirectoryInfo di = new DirectoryInfo(tmp);
                if (di.Exists)
                {
                    if (!tmp.StartsWith("\\")) tmp = "\\" + tmp;
                    s_topDir = tmp;
                }
            }
        }

        public static string CaptionTextDefault
        {
             set { s_caption = value; }
             get { return s_caption; }
        }

        public string ButtonTextOK
        {
            set { btnOK.Text = value; }
            get { return btnOK.Text; }
        }

        protected override void btnOK_Click(object sender, EventArgs e)
        {
            base.btnOK_Click(sender, e);
            // Only an accepted entry is checked; navigation leaves the dialog open.
            if (BaseDialogResult == DialogResult.OK) {
                FileInfo currFile = new FileInfo(FileName);
                if (currFile.Exists) {
                    // E.g. "\Storage Card\LOG.TXT already exists. Overwrite?"; No or Cancel keeps
                    // the dialog open.
                    DialogResult res = MessageBoxPP.Show(FileName + OverwriteQuestion, s_caption, MessageBoxButtons.YesNoCancel,
                                          MessageBoxIcon.None, MessageBoxDefaultButton.Button2);
                    if (res == DialogResult.Yes) {
                        DialogResult = DialogResult.OK;
                    }
                }
                else DialogResult = DialogResult.OK;
            }
            return;
        }

        #region Private Member Variables

        private static string s_topDir = TOP_DIR_DEFAULT;
        private static string s_caption = "Save File in ";        
        public  static string OverwriteQuestion = " already exists. Overwrite?";
        #endregion

    }
}
