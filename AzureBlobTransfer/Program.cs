/*
 * Entry point: configures WinForms, passes seven of the command-line arguments to
 * Form1, which starts the transfer, then runs the form's message loop.
 */
using System;
using System.Windows.Forms;

namespace AzureBlobTransfer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ApplicationConfiguration.Initialize();

            Form1 myForm = new Form1();
            // Needs at least seven arguments, in the order account, container, client ID, tenant
            // ID, client secret, CSV path, language; fewer throw IndexOutOfRangeException before
            // any window appears.
            myForm.SetArguments(args[0], args[1], args[2], args[3], args[4], args[5], args[6]);
            Application.Run(myForm);
        }
    }
}
