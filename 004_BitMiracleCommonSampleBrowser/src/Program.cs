/*
 * Starts the WinForms application with the executable's folder as the working directory, so
 * relative paths resolve there, and then runs MainForm. Any exception that reaches Main is shown
 * in an error box, and the program then exits.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;


namespace BitMiracle.Common.SampleBrowser
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                Directory.SetCurrentDirectory(Path.GetDirectoryName(asm.Location));

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

        }
    }
}
