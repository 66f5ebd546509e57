/*
 * Builds a fixed-size, always-on-top modal dialog with a message label and an OK button, and adds
 * Cancel when nType is 1. It shows the dialog and returns the button's DialogResult as an int, so
 * OK gives 1 and Cancel gives 2.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CameraRegistrationGui
{
    /// <summary>
    /// Small modal message dialog. Type 0 has an OK button, type 1 OK and Cancel.
    /// </summary>
    public class CameraMessageBox : Form
    {
        /// <summary>
        /// Any nType other than 1 gets the OK-only layout. The controls are built on each call, so
        /// the method both sets up and shows the form.
        /// </summary>
        public int MessageBoxError(string strCaption, string strText, int nType)
        {
            Text = strCaption;
            ClientSize = new Size(400, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;

            // The label is added first so it is Controls[0], which the tests' AnswerDialogs reads
            // as the message text.
            Label messageLabel = new Label();
            messageLabel.Text = strText;
            messageLabel.Location = new Point(12, 12);
            messageLabel.Size = new Size(376, 80);
            Controls.Add(messageLabel);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            // OK moves left to 220 only when Cancel needs the 310 slot.
            okButton.Location = new Point(nType == 1 ? 220 : 310, 104);
            Controls.Add(okButton);
            AcceptButton = okButton;

            if (nType == 1)
            {
                Button cancelButton = new Button();
                cancelButton.Text = "Cancel";
                cancelButton.DialogResult = DialogResult.Cancel;
                cancelButton.Location = new Point(310, 104);
                Controls.Add(cancelButton);
                CancelButton = cancelButton;
            }

            return (int)ShowDialog();
        }
    }
}
