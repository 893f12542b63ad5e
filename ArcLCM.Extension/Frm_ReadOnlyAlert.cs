/*
 * Asks a three-way question in a modal dialog and hands back the clicked button as one of the int
 * codes No, Yes or YesAll. ShowReadOnlyAlertDialog creates the form, waits in ShowDialog, and then
 * reads the code that the button's click handler stored just before closing, while the form is not
 * yet disposed.
 */
using System;
using System.Windows.Forms;

namespace ArcLCM.Extension
{
    /// <summary>
    /// Asks whether the read-only attribute may be cleared in the folder of the raster chosen.
    /// </summary>
    public class Frm_ReadOnlyAlert : System.Windows.Forms.Form
    {
        public const int No = 0;
        public const int Yes = 1;
        public const int YesAll = 2;

        /// <summary>
        /// Stays No when the window is closed without a button.
        /// </summary>
        private int fUserChoice = No;

        public Frm_ReadOnlyAlert()
        {
            Text = "Read-only raster";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(360, 100);

            Label lblAlert = new Label();
            lblAlert.Text = "The raster file is read-only. Clear the read-only attribute of the files in its folder?";
            lblAlert.SetBounds(12, 12, 336, 40);
            Controls.Add(lblAlert);

            AddChoiceButton("Yes", Yes, 12);
            AddChoiceButton("Yes to all", YesAll, 128);
            AddChoiceButton("No", No, 244);
        }

        private void AddChoiceButton(String Caption, int Choice, int Left)
        {
            Button btnChoice = new Button();
            btnChoice.Text = Caption;
            // The left edges are 12, 128 and 244: 104-wide buttons with 12 pixels between them (12
            // + 104 + 12 = 128).
            btnChoice.SetBounds(Left, 64, 104, 24);
            btnChoice.Click += delegate { fUserChoice = Choice; Close(); };
            Controls.Add(btnChoice);
        }

        /// <summary>
        /// Returns Yes, YesAll or No; closing the dialog counts as No.
        /// </summary>
        public static int ShowReadOnlyAlertDialog()
        {
            using (Frm_ReadOnlyAlert frmAlert = new Frm_ReadOnlyAlert())
            {
                frmAlert.ShowDialog();
                return frmAlert.fUserChoice;
            }
        }
    }
}
