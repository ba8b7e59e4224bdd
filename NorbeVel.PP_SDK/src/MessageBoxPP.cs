/*
 * Shows a modal dialog that stands in for MessageBox, with button captions the caller can change.
 * Every Show call fills one shared form instance with text, an optional embedded icon and a button
 * layout, records the button set, and then blocks in ShowDialog. The click handlers read that
 * recorded set to turn the pressed slot into a DialogResult. The key handler maps Enter and Escape
 * onto those same click handlers. Because the form is reused, state such as the captions and the
 * icon image stays until the next call overwrites it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace NorbeVel.PP_SDK
{
    /// <summary>
    /// Buttons sit in one row: btn1, btn2 and btn3 at x 33, 192 and 351 serve three-button sets and
    /// the lone OK button, while btn12 and btn23 at x 116 and 299 serve two-button sets.
    /// </summary>
    public class MessageBoxPP : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button btn1;
        private Button btn2;
        private Button btn3;
        private Button btn12;
        private Button btn23;
        private Label lblText;
        private Label lblWithIcon;
        private PictureBox picIcon;
        /// <summary>
        /// The button set of the current Show call; each click handler and the Escape key read it
        /// to decide what a slot means, so Show sets it before ShowDialog.
        /// </summary>
        private MessageBoxButtons buttons;

        /// <summary>
        /// Created when the class is first used and reused by every Show call, since the protected
        /// constructor keeps callers from making their own.
        /// </summary>
        private static MessageBoxPP m_exemplar = new MessageBoxPP();  // the instance of Messagebox
        /// <summary>
        /// Show reads these captions on each call, so a change applies to the next dialog; the OK
        /// caption is written as "OK" in Show and cannot be changed here.
        /// </summary>
        public static string btnCancelText = "Cancel";  // Change this to the language you want
        public static string btnAbortText = "Abort";  // Change this to the language you want
        public static string btnRetryText = "Retry";  // Change this to the language you want
        public static string btnIgnoreText = "Ignore";  // Change this to the language you want
        public static string btnYesText = "Yes";  // Change this to the language you want
        public static string btnNoText = "No";

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates all five buttons and both labels at fixed positions, and Show decides which are
        /// visible. lblText spans the full width for dialogs without an icon, while lblWithIcon
        /// starts at x 96 to leave room for the 50-pixel picture at x 34. The form and every button
        /// send KeyPress to one handler, so Enter and Escape work whichever control has the focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn1 = new System.Windows.Forms.Button();
            this.btn2 = new System.Windows.Forms.Button();
            this.btn3 = new System.Windows.Forms.Button();
            this.btn12 = new System.Windows.Forms.Button();
            this.btn23 = new System.Windows.Forms.Button();
            this.lblText = new System.Windows.Forms.Label();
            this.lblWithIcon = new System.Windows.Forms.Label();
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // btn1
            // 
            this.btn1.Location = new System.Drawing.Point(33, 291);
            this.btn1.Name = "btn1";
            this.btn1.Size = new System.Drawing.Size(112, 53);
            this.btn1.TabIndex = 0;
            this.btn1.Text = "button1";
            this.btn1.Click += new System.EventHandler(this.btn1_Click);
            this.btn1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MessageBoxPP_KeyPress);
            // 
            // btn2
            // 
            this.btn2.Location = new System.Drawing.Point(192, 291);
            this.btn2.Name = "btn2";
            this.btn2.Size = new System.Drawing.Size(112, 53);
            this.btn2.TabIndex = 1;
            this.btn2.Text = "button2";
            this.btn2.Click += new System.EventHandler(this.btn2_Click);
            this.btn2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MessageBoxPP_KeyPress);
            // 
            // btn3
            // 
            this.btn3.Location = new System.Drawing.Point(351, 291);
            this.btn3.Name = "btn3";
            this.btn3.Size = new System.Drawing.Size(112, 53);
            this.btn3.TabIndex = 2;
            this.btn3.Text = "button3";
            this.btn3.Click += new System.EventHandler(this.btn3_Click);
            this.btn3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MessageBoxPP_KeyPress);
            // 
            // btn12
            // 
            this.btn12.Location = new System.Drawing.Point(116, 291);
            this.btn12.Name = "btn12";
            this.btn12.Size = new System.Drawing.Size(112, 53);
            this.btn12.TabIndex = 3;
            this.btn12.Text = "button12";
            this.btn12.Click += new System.EventHandler(this.btn12_Click);
            this.btn12.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MessageBoxPP_KeyPress);
            // 
            // btn23
            // 
            this.btn23.Location = new System.Drawing.Point(299, 291);
            this.btn23.Name = "btn23";
            this.btn23.Size = new System.Drawing.Size(112, 53);
            this.btn23.TabIndex = 4;
            this.btn23.Text = "button23";
            this.btn23.Click += new System.EventHandler(this.btn23_Click);
            this.btn23.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MessageBoxPP_KeyPress);
            // 
            // lblText
            // 
            this.lblText.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular);
            this.lblText.Location = new System.Drawing.Point(34, 33);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(429, 226);
            this.lblText.Text = "Text";
            this.lblText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblWithIcon
            // 
            this.lblWithIcon.Location = new System.Drawing.Point(96, 33);
            this.lblWithIcon.Name = "lblWithIcon";
            this.lblWithIcon.Size = new System.Drawing.Size(367, 226);
            this.lblWithIcon.Text = "label1";
            // 
            // picIcon
            // 
            this.picIcon.Location = new System.Drawing.Point(34, 33);
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new System.Drawing.Size(50, 50);
            // 
            // MessageBoxPP
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(498, 375);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.picIcon);
            this.Controls.Add(this.lblWithIcon);
            this.Controls.Add(this.btn23);
            this.Controls.Add(this.btn12);
            this.Controls.Add(this.btn3);
            this.Controls.Add(this.btn2);
            this.Controls.Add(this.btn1);
            this.Location = new System.Drawing.Point(70, 40);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBoxPP";
            this.Text = "MessageBoxPP";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MessageBoxPP_KeyPress);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Both short overloads show a single OK button with no icon; this one also uses an empty
        /// caption.
        /// </summary>
        public static DialogResult Show(string text)
        {
            return Show(text, "", MessageBoxButtons.OK, MessageBoxIcon.None,
                MessageBoxDefaultButton.Button1);
        }
        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK, 
                MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
        /// <summary>
        /// Fills the shared instance and waits in ShowDialog until a button handler sets
        /// DialogResult and closes the form.
        /// </summary>
        public static DialogResult Show(string text, string caption, 
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defBtn)
        {
            // Recreates the form only if the static reference has been cleared; otherwise the
            // instance created when the class was first used is reused.
            if (m_exemplar == null) m_exemplar = new MessageBoxPP();  // create an instance of MessageBoxPP
            m_exemplar.Text = caption;
            // Question is handled like None: the text goes to the full-width lblText, and the icon
            // label is emptied so that only one label shows text.
            if (icon == MessageBoxIcon.None || icon == MessageBoxIcon.Question)  // no icon?
            {
                m_exemplar.lblText.Text = text;
                m_exemplar.lblWithIcon.Text = "";
                m_exemplar.picIcon.Visible = false;
                m_exemplar.lblText.BringToFront();
            }
            else  // with icon
            {
                // load icon
                m_exemplar.lblText.Text = "";
                m_exemplar.lblWithIcon.Text = text;
                m_exemplar.picIcon.Visible = true;
                Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                string picFileName = "";
                // Warning, Hand, Stop and Asterisk share their enum values with these three
                // members, so every MessageBoxIcon value that reaches this switch gets a bitmap
                // name.
                switch (icon)
                { 
                    case MessageBoxIcon.Exclamation:
                        picFileName = "PP_SDK.IconExclamation.bmp";
                        break;
                    case MessageBoxIcon.Error:
                        picFileName = "PP_SDK.IconHand.bmp";
                        break;
                    case MessageBoxIcon.Information:
                        picFileName = "PP_SDK.IconAsterisk.bmp";
                        break;
                }
                // Icons are loaded from embedded resources in this assembly, so the .bmp files
                // must stay embedded under these names. The previous call's image is released.
                if (m_exemplar.picIcon.Image != null) m_exemplar.picIcon.Image.Dispose();
                m_exemplar.picIcon.Image = new Bitmap(assembly.GetManifestResourceStream(picFileName));
                // lblText covers the same area, so the picture and then the icon label are brought
                // above it; the no-icon branch does the reverse with lblText.
                m_exemplar.picIcon.BringToFront();
                m_exemplar.lblWithIcon.BringToFront();
            }
            m_exemplar.buttons = buttons;
            // The default button is made the ActiveControl, which has the focus once the dialog
            // is open; Focus() on a control of a hidden form does nothing.
            switch (buttons)  // handle the correct count of buttons
            {
                // Three-button sets spread btn1 to btn3 across the row, and defBtn picks which one
                // is active; a defBtn value with no case here keeps whatever control was active
                // before.
                case MessageBoxButtons.AbortRetryIgnore:
                    m_exemplar.btn1.Text = btnAbortText;  // Abort
                    m_exemplar.btn2.Text = btnRetryText;  // Retry
                    m_exemplar.btn3.Text = btnIgnoreText;  // Ignore
                    m_exemplar.btn1.Visible = true;
                    m_exemplar.btn2.Visible = true;
                    m_exemplar.btn3.Visible = true;
                    m_exemplar.btn12.Visible = false;
                    m_exemplar.btn23.Visible = false;
                    switch (defBtn)
                    { 
                        case MessageBoxDefaultButton.Button1:
                            m_exemplar.ActiveControl = m_exemplar.btn1;
                            break;
                        case MessageBoxDefaultButton.Button2:
                            m_exemplar.ActiveControl = m_exemplar.btn2;
                            break;
                        case MessageBoxDefaultButton.Button3:
                            m_exemplar.ActiveControl = m_exemplar.btn3;
                            break;
                    }
                    break;
                // OK alone uses the centre slot btn2, so defBtn is ignored and btn2 always gets
                // the focus.
                case MessageBoxButtons.OK:
                    m_exemplar.btn2.Text = "OK";
                    m_exemplar.btn1.Visible = false;
                    m_exemplar.btn2.Visible = true;
                    m_exemplar.btn3.Visible = false;
                    m_exemplar.btn12.Visible = false;
                    m_exemplar.btn23.Visible = false;
                    m_exemplar.ActiveControl = m_exemplar.btn2;
                    break;
                // Two-button sets use btn12 on the left and btn23 on the right: Button1 selects
                // the left button, Button2 the right one, and Button3 has no case.
                case MessageBoxButtons.OKCancel:
                    m_exemplar.btn12.Text = "OK";
                    m_exemplar.btn23.Text = btnCancelText;
                    m_exemplar.btn12.Visible = true;
                    m_exemplar.btn23.Visible = true;
                    m_exemplar.btn1.Visible = false;
                    m_exemplar.btn2.Visible = false;
                    m_exemplar.btn3.Visible = false;
                    switch (defBtn)
                    {
                        case MessageBoxDefaultButton.Button1:
                            m_exemplar.ActiveControl = m_exemplar.btn12;
                            break;
                        case MessageBoxDefaultButton.Button2:
                            m_exemplar.ActiveControl = m_exemplar.btn23;
                            break;
                    }
                    break;
                case MessageBoxButtons.RetryCancel:
                    m_exemplar.btn12.Text = btnRetryText;  // Retry
                    m_exemplar.btn23.Text = btnCancelText;
                    m_exemplar.btn12.Visible = true;
                    m_exemplar.btn23.Visible = true;
                    m_exemplar.btn1.Visible = false;
                    m_exemplar.btn2.Visible = false;
                    m_exemplar.btn3.Visible = false;
                    switch (defBtn)
                    {
                        case MessageBoxDefaultButton.Button1:
                            m_exemplar.ActiveControl = m_exemplar.btn12;
                            break;
                        case MessageBoxDefaultButton.Button2:
                            m_exemplar.ActiveControl = m_exemplar.btn23;
                            break;
                    }
                    break;
                // This is the same layout as OKCancel and RetryCancel; only the captions differ.
                case MessageBoxButtons.YesNo:
                    m_exemplar.btn12.Text = btnYesText;  // Yes
                    m_exemplar.btn23.Text = btnNoText;  // No
                    m_exemplar.btn12.Visible = true;
                    m_exemplar.btn23.Visible = true;
                    m_exemplar.btn1.Visible = false;
                    m_exemplar.btn2.Visible = false;
                    m_exemplar.btn3.Visible = false;
                    switch (defBtn)
                    {
                        case MessageBoxDefaultButton.Button1:
                            m_exemplar.ActiveControl = m_exemplar.btn12;
                            break;
                        case MessageBoxDefaultButton.Button2:
                            m_exemplar.ActiveControl = m_exemplar.btn23;
                            break;
                    }
                    break;
                // This uses the same three slots as AbortRetryIgnore, with the Yes, No and Cancel
                // captions.
                case MessageBoxButtons.YesNoCancel:
                    m_exemplar.btn1.Text = btnYesText;  // Yes
                    m_exemplar.btn2.Text = btnNoText;  // No
                    m_exemplar.btn3.Text = btnCancelText;  // Cancel
                    m_exemplar.btn1.Visible = true;
                    m_exemplar.btn2.Visible = true;
                    m_exemplar.btn3.Visible = true;
                    m_exemplar.btn12.Visible = false;
                    m_exemplar.btn23.Visible = false;
                    switch (defBtn)
                    {
                        case MessageBoxDefaultButton.Button1:
                            m_exemplar.ActiveControl = m_exemplar.btn1;
                            break;
                        case MessageBoxDefaultButton.Button2:
                            m_exemplar.ActiveControl = m_exemplar.btn2;
                            break;
                        case MessageBoxDefaultButton.Button3:
                            m_exemplar.ActiveControl = m_exemplar.btn3;
                            break;
                    }
                    break;
            }
            // Close on a modal form hides it rather than disposing it, which is why the same
            // instance can be shown again on the next call.
            return m_exemplar.ShowDialog();  // waits until any button is pressed
        }
        protected MessageBoxPP()  // Singleton. Only Show can create an instance.
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each click handler turns its slot into a DialogResult based on buttons, and the mapping
        /// must match the captions Show wrote for that set. For example, btn1 means Abort under
        /// AbortRetryIgnore and Yes under YesNoCancel. A set that does not show the slot throws,
        /// and Close ends the modal wait so that ShowDialog returns the result.
        /// </summary>
        private void btn1_Click(object sender, EventArgs e)
        {
            switch (buttons)
            { 
                case MessageBoxButtons.AbortRetryIgnore:
                    DialogResult = DialogResult.Abort;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    DialogResult = DialogResult.Yes;
                    break;
                default:
                    throw new InvalidOperationException("The button just pressed must not be active.");  // Exception!!
            }
            Close();
        }
        /// <summary>
        /// btn2 is the middle of three and also the lone OK button, so it covers three sets.
        /// </summary>
        private void btn2_Click(object sender, EventArgs e)
        {
            switch (buttons)
            { 
                case MessageBoxButtons.AbortRetryIgnore:
                    DialogResult = DialogResult.Retry;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    DialogResult = DialogResult.No;
                    break;
                case MessageBoxButtons.OK:
                    DialogResult = DialogResult.OK;
                    break;
                default:
                    throw new InvalidOperationException("The button just pressed must not be active.");  // Exception!!
            }
            Close();
        }
        private void btn3_Click(object sender, EventArgs e)
        {
            switch (buttons)
            { 
                case MessageBoxButtons.AbortRetryIgnore:
                    DialogResult = DialogResult.Ignore;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    DialogResult = DialogResult.Cancel;
                    break;
                default:
                    throw new InvalidOperationException("The button just pressed must not be active.");  // Exception!!
            }
            Close();
        }
        /// <summary>
        /// btn12 is the left of the two-button row: OK, Retry or Yes.
        /// </summary>
        private void btn12_Click(object sender, EventArgs e)
        {
            switch (buttons)
            { 
                case MessageBoxButtons.OKCancel:
                    DialogResult = DialogResult.OK;
                    break;
                case MessageBoxButtons.RetryCancel:
                    DialogResult = DialogResult.Retry;
                    break;
                case MessageBoxButtons.YesNo:
                    DialogResult = DialogResult.Yes;
                    break;
                default:
                    throw new InvalidOperationException("The button just pressed must not be active.");  // Exception!!
            }
            Close();
        }
        /// <summary>
        /// btn23 is the right of the two-button row: Cancel for OKCancel and RetryCancel, No for
        /// YesNo.
        /// </summary>
        private void btn23_Click(object sender, EventArgs e)
        {
            switch (buttons)
            { 
                case MessageBoxButtons.OKCancel:
                    DialogResult = DialogResult.Cancel;
                    break;
                case MessageBoxButtons.RetryCancel:
                    DialogResult = DialogResult.Cancel;
                    break;
                case MessageBoxButtons.YesNo:
                    DialogResult = DialogResult.No;
                    break;
                default:
                    throw new InvalidOperationException("The button just pressed must not be active.");  // Exception!!
            }
            Close();
        }

        /// <summary>
        /// Handles KeyPress for the form and every button: Enter presses the focused visible
        /// button, and Escape presses a fixed button chosen by the current set.
        /// </summary>
        private void MessageBoxPP_KeyPress(object sender, KeyPressEventArgs e)
        {
            // KeyChar is cast to Keys, so Enter matches carriage return (13), Escape matches 27
            // and Space matches 32, because those Keys members have the same numeric values.
            Keys kc = (Keys)e.KeyChar;
            switch (kc)
            { 
                case Keys.Enter:  // Enter key hit: press the current button (if active)
                    // Searches the form's controls for the visible button that has the focus and
                    // calls the handler with that name on the shared instance; if no visible
                    // button has the focus, nothing happens.
                    foreach (Control c in this.Controls)
                    { 
                        if (c is Button && c.Visible && c.Focused)
                        switch (c.Name)
                        { 
                            case "btn1":
                                m_exemplar.btn1_Click(sender, e);
                                break;
                            case "btn12":
                                m_exemplar.btn12_Click(sender, e);
                                break;
                            case "btn2":
                                m_exemplar.btn2_Click(sender, e);
                                break;
                            case "btn23":
                                m_exemplar.btn23_Click(sender, e);
                                break;
                            case "btn3":
                                m_exemplar.btn3_Click(sender, e);
                                break;
                        }
                    }
                    break;
                // AbortRetryIgnore maps Escape to Abort, OK maps it to OK, and OKCancel,
                // RetryCancel and YesNoCancel map it to Cancel; YesNo has no case, so Escape does
                // nothing in that dialog.
                case Keys.Escape:  // Escape key hit: press the cancel button
                    switch (buttons)
                    { 
                        case MessageBoxButtons.AbortRetryIgnore:
                            btn1_Click(this, new EventArgs());
                            break;
                        case MessageBoxButtons.OK:
                            btn2_Click(this, new EventArgs());
                            break;
                        case MessageBoxButtons.OKCancel:
                            btn23_Click(this, new EventArgs());
                            break;
                        case MessageBoxButtons.RetryCancel:
                            btn23_Click(this, new EventArgs());
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            btn3_Click(this, new EventArgs());
                            break;
                    }
                    break;
                case Keys.Space:
                    break;
            }
        }
    }
}
