/*
 * Windows Forms start-up settings that Program.Main applies before the first form is made.
 */
using System.Windows.Forms;

namespace AzureBlobTransfer
{
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
