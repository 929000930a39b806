/*
 * Fixed dialog whose two buttons are relabelled, moved and shown or hidden by the NotificationType
 * setter. Each button carries a DialogResult, so pressing one closes ShowDialog with that result.
 */
using System.Windows.Forms;

namespace LiveAV
{
    /// <summary>
    /// Modal message dialog with an OK, OK/Cancel or Yes/No button layout. ShowDialog returns the
    /// DialogResult of the button pressed.
    /// </summary>
    public class NotificationBox : Form
    {
        private Label lblMessage;
        private Button btnFirst;
        private Button btnSecond;
        private MessageNotificationType notificationType;

        /// <summary>
        /// AcceptButton is btnFirst, so Enter presses OK or Yes.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnFirst = new System.Windows.Forms.Button();
            this.btnSecond = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.Location = new System.Drawing.Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(376, 80);
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnFirst
            // 
            this.btnFirst.Location = new System.Drawing.Point(110, 104);
            this.btnFirst.Name = "btnFirst";
            this.btnFirst.Size = new System.Drawing.Size(80, 28);
            this.btnFirst.TabIndex = 0;
            // 
            // btnSecond
            // 
            this.btnSecond.Location = new System.Drawing.Point(210, 104);
            this.btnSecond.Name = "btnSecond";
            this.btnSecond.Size = new System.Drawing.Size(80, 28);
            this.btnSecond.TabIndex = 1;
            // 
            // NotificationBox
            // 
            this.AcceptButton = this.btnFirst;
            this.ClientSize = new System.Drawing.Size(400, 144);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnFirst);
            this.Controls.Add(this.btnSecond);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NotificationBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LiveAV";
            this.ResumeLayout(false);
        }

        public NotificationBox(string message)
        {
            InitializeComponent();
            lblMessage.Text = message;
            // Starts with the OK-only layout until the caller sets another.
            NotificationType = MessageNotificationType.OKONLY;
        }

        /// <summary>
        /// Button layout: OK alone (centred), OK and Cancel, or Yes and No.
        /// </summary>
        public MessageNotificationType NotificationType
        {
            get
            {
                return notificationType;
            }
            set
            {
                notificationType = value;
                // Every layout other than YESNO uses the OK and Cancel labels.
                bool yesNo = value == MessageNotificationType.YESNO;
                btnFirst.Text = yesNo ? "Yes" : "OK";
                btnFirst.DialogResult = yesNo ? DialogResult.Yes : DialogResult.OK;
                // The dialog is 400 wide and each button 80, so a lone button sits at (400 - 80) /
                // 2 = 160. Two buttons sit at 110 and 210, leaving 110 on each side and 20 between
                // them.
                btnFirst.Left = value == MessageNotificationType.OKONLY ? 160 : 110;
                btnSecond.Text = yesNo ? "No" : "Cancel";
                btnSecond.DialogResult = yesNo ? DialogResult.No : DialogResult.Cancel;
                btnSecond.Visible = value != MessageNotificationType.OKONLY;
            }
        }
    }
}
