/*
 * Builds, in code, a fixed dialog that lists the given field names and writes the picked one into
 * the host command's SelClassNameField. The constructor clears that property first, so afterwards
 * the host reads null after Cancel, after closing the window, or when the list is empty. The
 * form's own DialogResult does not tell the buttons apart.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ArcLCM.Extension
{
    /// <summary>
    /// Lets the user pick the attribute field that holds the class names; OK sets the host form's
    /// SelClassNameField to it, Cancel leaves it null.
    /// </summary>
    public class Frm_ClassNamePicker : System.Windows.Forms.Form
    {
        private ListBox lstFields = new ListBox();
        private ArcLCMFireCommand fHostForm;

        public Frm_ClassNamePicker(List<String> FieldsList, ArcLCMFireCommand hostForm)
        {
            fHostForm = hostForm;
            fHostForm.SelClassNameField = null;
            Text = "Select the class name field";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(260, 200);

            lstFields.SetBounds(12, 12, 236, 140);
            lstFields.Items.AddRange(FieldsList.ToArray());
            // Preselecting the first name means OK gives a field even when the user clicks none.
            if (lstFields.Items.Count > 0) lstFields.SelectedIndex = 0;
            Controls.Add(lstFields);

            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.SetBounds(92, 164, 75, 24);
            btnOK.Click += delegate { fHostForm.SelClassNameField = lstFields.SelectedItem as String; Close(); };
            Controls.Add(btnOK);

            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(173, 164, 75, 24);
            btnCancel.Click += delegate { Close(); };
            Controls.Add(btnCancel);
        }
    }
}
