// Stand-in for the bundled technician tool, which is not part of this source: a plain window that
// runs until it is closed.
using System;
using System.Windows.Forms;

namespace TechnicianTool
{
    /// <summary>
    /// Shows one empty window in place of the technician tool.
    /// </summary>
    internal static class Tool
    {
        [STAThread]
        private static void Main()
        {
            var form = new Form();
            form.Text = "Technician tool (stand-in)";
            Application.Run(form);
        }
    }
}
