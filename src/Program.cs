using System;
using System.Windows.Forms;

namespace ExtractGARLALIO
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            using (var mainForm = new MainForm())
            {
                Application.Run(mainForm);
            }
        }
    }
}
