namespace Agilent.SA.Application.ResourceCatalog
{
    /// <summary>
    /// The texts that TermXSA shows to the user.
    /// </summary>
    public static class SystemAppResources
    {
        /// <summary>
        /// Main text of the UAC guidance dialog.
        /// </summary>
        public static string ProcCtrl_UacGuideMainMsg
        {
            get { return "A program that must be closed was started by another user. Ending it needs administrator rights."; }
        }

        /// <summary>
        /// Supplemental text of the UAC guidance dialog.
        /// </summary>
        public static string ProcCtrl_UacGuideSupplementalMsg
        {
            get { return "Click OK to get the Windows prompt that grants administrator rights, or Cancel to go on without them."; }
        }

    } // end public class SystemAppResources
} // namespace
