/*
 * Entry point: copies the command-line arguments, configures WinForms, passes seven of them to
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
            Int32 totArgsTmp = 0;
            foreach (var a in args)
            {
                totArgsTmp = totArgsTmp + 1;
            }
            // Element-by-element copy of args, of the same length and order.
            string[] args2 = new string[totArgsTmp];
            Int32 totArgsTmp2;
            for (totArgsTmp2 = 0; totArgsTmp2 < totArgsTmp; totArgsTmp2++)
            {
                args2[totArgsTmp2] = args[totArgsTmp2];
            }



            ApplicationConfiguration.Initialize();

            Form1 myForm = new Form1();
            // Needs at least seven arguments, in the order account, container, client ID, tenant
            // ID, client secret, CSV path, language; fewer throw IndexOutOfRangeException before
            // any window appears.
            myForm.SetTextBox1Value(args2[0], args2[1], args2[2], args2[3], args2[4], args2[5],args2[6]);
            Application.Run(myForm);
        }
    }
}
