// The start: a short program that does the host's part, and no more. It loads the view named by
// the start panel attribute of TpsViewCalibration.dll, places it in a window of pendant size,
// installs and activates it, and on closing deactivates, uninstalls and disposes it.
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Calibration.Host
{
    public static class Program
    {
        private class Site : ITafSite
        {
        }

        [STAThread]
        public static void Main()
        {
            Application.Run(Open());
        }

        public static Form Open()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            TacStartPanelInfoAttribute info = Assembly.LoadFrom(Path.Combine(folder, "TpsViewCalibration.dll")).GetTypes()
                .SelectMany(t => t.GetCustomAttributes(typeof(TacStartPanelInfoAttribute), false))
                .Cast<TacStartPanelInfoAttribute>().First();
            Control view = (Control)Activator.CreateInstanceFrom(Path.Combine(folder, info.Dll), info.TypeName).Unwrap();

            Form window = new Form();
            window.ClientSize = new Size(640, 390);
            window.Text = view.Text;
            view.Dock = DockStyle.Fill;
            window.Controls.Add(view);
            window.Show();
            ((ITacSetup)view).Install(new Site(), null);
            ((ITacActivation)view).Activate();
            window.FormClosed += delegate
            {
                ((ITacActivation)view).Deactivate();
                ((ITacSetup)view).Uninstall();
                view.Dispose();
            };
            return window;
        }
    }
}
