/*
 * Shows UacGuidanceForm modally, reads its two message labels once the form is on screen, clicks
 * the named button, and checks the dialog result and both texts against SystemAppResources.
 */
using System.Windows.Forms;
using Agilent.SA.Application.ResourceCatalog;
using Xunit;

namespace Agilent.SA.Utility.Tests
{
    public class UacGuidanceFormTests
    {
        [Theory]
        [InlineData("_okBtn", DialogResult.OK)]
        [InlineData("_cancelBtn", DialogResult.Cancel)]
        public void ShowsTheResourceTextsAndClosesWithTheButtonsResult(string button, DialogResult expected)
        {
            using (var form = new UacGuidanceForm())
            {
                string mainMsg = null, supplementalMsg = null;
                // Shown fires after the form is displayed, so the texts are read and the click is
                // performed inside ShowDialog's loop.
                form.Shown += (sender, e) =>
                {
                    mainMsg = form.Controls["_mainMsg"].Text;
                    supplementalMsg = form.Controls["_supplementalMsg"].Text;
                    ((Button)form.Controls[button]).PerformClick();
                };

                // ShowDialog returns only after the click, with that button's result.
                Assert.Equal(expected, form.ShowDialog());
                Assert.Equal(SystemAppResources.ProcCtrl_UacGuideMainMsg, mainMsg);
                Assert.Equal(SystemAppResources.ProcCtrl_UacGuideSupplementalMsg, supplementalMsg);
            }
        }
    }
}
