/*
 * A modal dialog that ProcessControl.ElevateToAdmin shows before the UAC prompt. OK lets the
 * elevated relaunch go ahead, and any other result records a refusal and skips it.
 */
using System;
using System.Windows.Forms;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.WindowsAPI;

namespace Agilent.SA.Utility
{
    public partial class UacGuidanceForm : Form
    {
        public UacGuidanceForm()
        {
            InitializeComponent();
        }

        private void UacGuidanceForm_Load(object sender, EventArgs e)
        {
            // Loaded at form load, replacing the designer's placeholder text.
            _mainMsg.Text = SystemAppResources.ProcCtrl_UacGuideMainMsg;
            _supplementalMsg.Text = SystemAppResources.ProcCtrl_UacGuideSupplementalMsg;
            _warningPicBox.Image = System.Drawing.SystemIcons.Warning.ToBitmap();
            // System flat style is needed for the button to draw the shield icon requested below.
            _okBtn.FlatStyle = FlatStyle.System;
            WinUser32.SendMessageA(_okBtn.Handle, WinUser32.BCM_SETSHIELD, (IntPtr)0, (IntPtr)1); // Set UAC shield icon.
        }

        private void OKBtn_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form, and ShowDialog returns this value.
            DialogResult = DialogResult.OK;
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }

  
}
