/*
 * Tests the calibration view as a whole, using process-wide state: the VIRTUAL_CONTROLLER
 * variable, a redirected Console.Out and one temporary file. For that reason, parallel runs are
 * turned off. A test always calls Open first, then changes the controller by calling Write again.
 * Updates raised on background threads become visible only while WaitFor pumps the message loop.
 */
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
        /// <summary>
        /// Manual reduced speed, motors on and both rights granted; the ViewTests cases expect
        /// calibration to be allowed in this state.
        /// </summary>
        private const string Normal = "OperatingMode = ManualReducedSpeed\nState = MotorsOn\nGrants = MechanicalUnitCalibration, AxisCalibration\n";
        /// <summary>
        /// ROB_1 has the RobCalib window type and the axis field "Calibrated NotCalibrated", which
        /// gives two axes. STN_1 is Standard and has no axis field, so it has no axes.
        /// </summary>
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
            // The captured output lets tests assert that nothing was written to the console while
            // the view ran.
            Console.SetOut(_console);
        }

        public void Dispose()
        {
            // The forms are copied to an array first, because closing a form removes it from
            // OpenForms during the loop. This also closes any message windows a test left open.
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
            // File.Replace needs the destination to exist, and File.Move fails if it does. The
            // first write therefore moves the file into place, and later writes replace it.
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
            // The file is written before the view is installed, so the view's first reads already
            // see this content.
            Write(controller);
            _window = Program.Open();
            _view = (TpsViewCalibration)_window.Controls[0];
            // The list is found by its Name, "CalLV". The view is the only control in the window,
            // so it sits at index 0.
            _list = (ListView)_view.Controls["CalLV"];
        }

        private static bool WaitFor(Func<bool> done, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while(!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                // DoEvents runs the Invoke and BeginInvoke calls that the watcher and timer
                // threads post to this thread. Calling WaitFor(() => false, n) is simply a pause
                // of n milliseconds that keeps pumping.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // The condition is checked once more after the deadline, so a change that lands right
            // at the end still counts as done.
            return done();
        }

        // Selects the unit and raises the list's item activation, as a double-click does.
        private TpsCtrlMechUnitCalib OpenUnit(int index)
        {
            _list.Items[index].Selected = true;
            // OnItemActivate is protected, so it is reached through reflection. The call is still
            // virtual and runs the view's handler. The method returns null when the view opened no
            // dialog, for example after a refusal.
            typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_list, new object[] { EventArgs.Empty });
            return _view.Controls.OfType<TpsCtrlMechUnitCalib>().FirstOrDefault();
        }

        private static string[] Rows(Control control)
        {
            // This takes either the list itself or a dialog that holds exactly one list, because
            // Single throws on none or several. For example, the ROB_1 row gives "ROB_1:
            // Calibrated".
            ListView list = control as ListView ?? control.Controls.OfType<ListView>().Single();
            return list.Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.SubItems[1].Text).ToArray();
        }

        private static void CloseWithButton(Control dialog)
        {
            // Single requires the dialog to have exactly one button.
            dialog.Controls.OfType<Button>().Single().PerformClick();
        }

        private static bool MessageShown(string caption)
        {
            // A message is found by its window caption among the open forms.
            return Application.OpenForms.Cast<Form>().Any(f => f.Text == caption);
        }

        [Fact]
        public void StartListsUnitsInControllerOrderWithStatusAndImage()
        {
            Open(Normal + Units);

            Assert.Equal("Calibration", _window.Text);
            Assert.Equal(new[] { "Mechanical unit", "Status" }, _list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
            // The rows keep file order, and the enum values are shown as resource texts. For
            // example, NotCalibrated is shown as "Not calibrated".
            Assert.Equal(new[] { "ROB_1: Calibrated", "STN_1: Not calibrated" }, Rows(_list));
            // Neither unit type has an image: each row keeps a placeholder image of its own.
            Assert.Equal(new[] { 0, 1 }, _list.Items.Cast<ListViewItem>().Select(i => i.ImageIndex));
            Assert.Equal(2, _list.SmallImageList.Images.Count);
        }

        [Fact]
        public void RefreshShowsChangedStatusInListAndRobotDialogUntilDeactivated()
        {
            Open(Normal + Units);
            Control dialog = OpenUnit(0);

            Write(Normal + Units.Replace("RobCalib, Calibrated", "RobCalib, RevCounterNotUpdated"));
            // This waits up to 7 seconds for the view's own refresh, because nothing in the test
            // forces it. The open robot dialog must show the same new status.
            Assert.True(WaitFor(() => Rows(_list)[0] == "ROB_1: Rev. counter not updated", 7000));
            Assert.Equal("ROB_1: Rev. counter not updated", Rows(dialog)[0]);
            // A refresh changes only the text, so each row keeps its own image.
            Assert.Equal(new[] { 0, 1 }, _list.Items.Cast<ListViewItem>().Select(i => i.ImageIndex));

            _view.Deactivate();
            Write(Normal + Units);
            // Deactivate must stop the refresh. After 5.5 seconds with the file set back, the list
            // still shows the old status.
            WaitFor(() => false, 5500);
            Assert.Equal("ROB_1: Rev. counter not updated", Rows(_list)[0]);
        }

        [Fact]
        public void OpenUnitShowsDialogOfItsCalibrationWindowType()
        {
            Open(Normal + Units);

            Control robot = OpenUnit(0);
            Assert.IsType<TpsCtrlMechUnitRobCal>(robot);
            // The robot dialog shows the unit row first, then one row per axis status, numbered
            // from 1.
            Assert.Equal(new[] { "ROB_1: Calibrated", "Axis 1: Calibrated", "Axis 2: Not calibrated" }, Rows(robot));
            CloseWithButton(robot);

            Control general = OpenUnit(1);
            Assert.IsType<TpsCtrlMechUnitCalib>(general);
            Assert.Equal(new[] { "STN_1: Not calibrated" }, Rows(general));
        }

        [Fact]
        public void CloseDialogRereadsStatusesAndClearsSelectionWithoutError()
        {
            Open(Normal + Units);
            Control dialog = OpenUnit(0);
            // STN_1 changes while the dialog is open, and only closing the dialog should bring the
            // change into the list.
            Write(Normal + Units.Replace("Standard, NotCalibrated", "Standard, Calibrated"));

            CloseWithButton(dialog);

            Assert.Equal(new[] { "ROB_1: Calibrated", "STN_1: Calibrated" }, Rows(_list));
            Assert.Empty(_list.SelectedItems);
            Assert.True(dialog.IsDisposed);
            Assert.DoesNotContain(dialog, _view.Controls.Cast<Control>());
            // An empty console shows that closing the dialog raised no exception that was handled
            // and printed.
            Assert.Equal("", _console.ToString());
        }

        /// <summary>
        /// The third case has both automatic mode and a system failure, and it expects the system
        /// failure message. An empty Grants value grants no right and gives "Access denied".
        /// </summary>
        [Theory]
        [InlineData("OperatingMode = Auto\nState = MotorsOn\nGrants = AxisCalibration\n", "Automatic mode")]
        [InlineData("OperatingMode = ManualFullSpeed\nState = MotorsOn\nGrants = MechanicalUnitCalibration\n", "Manual full speed")]
        [InlineData("OperatingMode = Auto\nState = SystemFailure\nGrants = AxisCalibration\n", "System failure")]
        [InlineData("OperatingMode = ManualReducedSpeed\nState = MotorsOn\nGrants =\n", "Access denied")]
        public void RefusalShowsItsOwnMessage(string controller, string caption)
        {
            Open(controller + Units);

            Assert.Null(OpenUnit(0));
            Assert.True(MessageShown(caption));
        }

        [Fact]
        public void ControllerChangeClosesOpenDialogAndManualModeAllowsAgain()
        {
            Open(Normal + Units);
            Control dialog = OpenUnit(0);

            Write(Normal.Replace("ManualReducedSpeed", "Auto") + Units);
            // The controller is polled about every half second, so 3 seconds is enough time for
            // the view to see automatic mode and close the dialog.
            Assert.True(WaitFor(() => dialog.IsDisposed, 3000));
            Write(Normal + Units);
            // The pause lets the watcher see manual mode again before the next unit is opened.
            WaitFor(() => false, 1500);
            dialog = OpenUnit(1);
            Assert.NotNull(dialog);

            Write(Normal.Replace("MotorsOn", "SystemFailure") + Units);
            Assert.True(WaitFor(() => dialog.IsDisposed, 3000));

            // Auto and back to manual do not clear the system failure.
            Write(Normal.Replace("ManualReducedSpeed", "Auto").Replace("MotorsOn", "SystemFailure") + Units);
            WaitFor(() => false, 1500);
            Write(Normal.Replace("MotorsOn", "SystemFailure") + Units);
            WaitFor(() => false, 1500);
            Assert.Null(OpenUnit(0));
            Assert.True(MessageShown("System failure"));
            Assert.Equal("", _console.ToString());
        }

        [Fact]
        public void SystemFailureAtInstallStaysAfterReturnToManual()
        {
            // The view starts while already in automatic mode with a system failure, so no state
            // change is seen before install.
            Open(Normal.Replace("ManualReducedSpeed", "Auto").Replace("MotorsOn", "SystemFailure") + Units);

            Write(Normal.Replace("MotorsOn", "SystemFailure") + Units);
            WaitFor(() => false, 1500);

            Assert.Null(OpenUnit(0));
            Assert.True(MessageShown("System failure"));
        }

        [Theory]
        [InlineData("MechanicalUnitCalibration", true)]
        [InlineData("MechanicalUnitCalibration, AxisCalibration", false)]
        public void AccessSettingsChangeEnablesListOnlyWithoutAxisGrant(string grants, bool enabled)
        {
            Open(Normal.Replace("MechanicalUnitCalibration, AxisCalibration", grants) + Units);
            // The list is disabled and hidden first, so a true result shows that the message
            // handler itself turned both on again.
            _list.Enabled = false;
            _list.Visible = false;

            // The message is published directly, without a file change, and is delivered on this
            // thread.
            TafReflector.Publish(this, new TafReflectionMessage("XML_FILE_CHANGED"));

            Assert.Equal(enabled, _list.Enabled && _list.Visible);
        }

        [Fact]
        public void EndReleasesTimerControllerAndUnit()
        {
            Open(Normal + Units);
            OpenUnit(0);

            // Closing the window runs the host's handler, which deactivates, uninstalls and
            // disposes the view while a unit dialog is still open.
            _window.Close();

            Assert.True(_view.IsDisposed);
            foreach(string field in new[] { "_timer", "_dclController", "_mechUnit" })
            {
                // Each of these private fields must be cleared by the time the view is disposed.
                Assert.Null(typeof(TpsViewCalibration).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_view));
            }
            Assert.Equal("", _console.ToString());
        }
    }
}
