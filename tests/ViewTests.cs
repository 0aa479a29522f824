using DRAVEVIO.Robotics.Tps.Calibration.Host;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Tps.Calibration.Tests
{
    // Each test writes its own virtual controller file, opens the view as the host does and uses
    // it as a user does.
    public class ViewTests : IDisposable
    {
        private const string Normal = "OperatingMode = ManualReducedSpeed\nState = MotorsOn\nGrants = MechanicalUnitCalibration, AxisCalibration\n";
        private const string Units = "MechUnit.ROB_1 = TCP_ROBOT, RobCalib, Calibrated, Calibrated NotCalibrated\n"
                                   + "MechUnit.STN_1 = SINGLE, Standard, NotCalibrated\n";
        private readonly string _file = Path.Combine(Path.GetTempPath(), "viewcal-tests.txt");
        private readonly StringWriter _console = new StringWriter();
        private readonly TextWriter _out = Console.Out;
        private Form _window;
        private TpsViewCalibration _view;
        private ListView _list;

        public ViewTests()
        {
            Environment.SetEnvironmentVariable("VIRTUAL_CONTROLLER", _file);
            Console.SetOut(_console);
        }

        public void Dispose()
        {
            foreach(Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                form.Close();
            }
            Console.SetOut(_out);
        }

        private void Write(string controller)
        {
            // The file is replaced whole, as the watching controller must never read half of it.
            File.WriteAllText(_file + ".new", controller);
            if(!File.Exists(_file))
            {
                File.Move(_file + ".new", _file);
            }
            else
            {
                File.Replace(_file + ".new", _file, null);
            }
        }

        private void Open(string controller)
        {
            Write(controller);
            _window = Program.Open();
            _view = (TpsViewCalibration)_window.Controls[0];
            _list = (ListView)_view.Controls["CalLV"];
        }

        private static bool WaitFor(Func<bool> done, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while(!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        // Selects the unit and raises the list's item activation, as a double-click does.
        private TpsCtrlMechUnitCalib OpenUnit(int index)
        {
            _list.Items[index].Selected = true;
            typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_list, new object[] { EventArgs.Empty });
            return _view.Controls.OfType<TpsCtrlMechUnitCalib>().FirstOrDefault();
        }

        private static string[] Rows(Control control)
        {
            ListView list = control as ListView ?? control.Controls.OfType<ListView>().Single();
            return list.Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.SubItems[1].Text).ToArray();
        }

        private static void CloseWithButton(Control dialog)
        {
            dialog.Controls.OfType<Button>().Single().PerformClick();
        }

        private static bool MessageShown(string caption)
        {
            return Application.OpenForms.Cast<Form>().Any(f => f.Text == caption);
        }

        [Fact]
        public void StartListsUnitsInControllerOrderWithStatusAndImage()
        {
            Open(Normal + Units);

            Assert.Equal("Calibration", _window.Text);
            Assert.Equal(new[] { "Mechanical unit", "Status" }, _list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
            Assert.Equal(new[] { "ROB_1: Calibrated", "STN_1: Not calibrated" }, Rows(_list));
            // Neither unit type has an image: each row keeps a placeholder image of its own.
            Assert.Equal(new[] { 0, 1 }, _list.Items.Cast<ListViewItem>().Select(i => i.ImageIndex));
            Assert.Equal(2, _list.SmallImageList.Images.Count);
        }
    }
}
