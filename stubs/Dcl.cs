// Stand-in for the robot controller and its controller API, which can't be had here: a virtual
// controller read from a plain text file at each query (see VirtualController). A plain stand-in
// with only the members the view calls.
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace DRAVEVIO.Robotics.Dcl
{
    public class GeneralException : Exception
    {
        public GeneralException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public static class DclConsole
    {
        public static void WriteLine(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }

    /// <summary>
    /// The virtual controller file, named by VIRTUAL_CONTROLLER, by default stubs/controller.txt
    /// under the working folder: lines "Name = value", read again at each query.
    /// </summary>
    internal static class VirtualController
    {
        internal static IEnumerable<KeyValuePair<string, string>> Lines()
        {
            string path = Environment.GetEnvironmentVariable("VIRTUAL_CONTROLLER") ?? Path.Combine("stubs", "controller.txt");
            return File.ReadAllLines(path).Where(l => l.Contains("="))
                .Select(l => new KeyValuePair<string, string>(l.Split('=')[0].Trim(), l.Substring(l.IndexOf('=') + 1).Trim()));
        }

        internal static string Read(string name)
        {
            return Lines().Where(l => l.Key == name).Select(l => l.Value).FirstOrDefault();
        }

        internal static T Parse<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl.Controller
{
    public enum OperatingModeType { Auto, ManualReducedSpeed, ManualFullSpeed }

    public enum StateType { MotorsOff, MotorsOn, SystemFailure }

    public enum UASGrant { MechanicalUnitCalibration, AxisCalibration }

    public class Grant
    {
    }

    public class StateTypeArgs : EventArgs
    {
        public StateTypeArgs(StateType state)
        {
            State = state;
        }

        public StateType State { get; private set; }
    }

    public class OperatingModeTypeArgs : EventArgs
    {
        public OperatingModeTypeArgs(OperatingModeType operatingMode)
        {
            OperatingMode = operatingMode;
        }

        public OperatingModeType OperatingMode { get; private set; }
    }

    public delegate void StateChangeHandler(object sender, StateTypeArgs e);

    public delegate void OperatingModeChangeHandler(object sender, OperatingModeTypeArgs e);

    /// <summary>
    /// The controller: lines OperatingMode, State and Grants. Every half second its own thread
    /// reads them and tells of each one that changed.
    /// </summary>
    public class Controller : IDisposable
    {
        public event StateChangeHandler StateChange;
        public event OperatingModeChangeHandler OperatingModeChange;

        private volatile bool _disposed;

        public Controller()
        {
            string mode = VirtualController.Read("OperatingMode");
            string state = VirtualController.Read("State");
            string grants = VirtualController.Read("Grants");
            Thread watcher = new Thread(delegate()
            {
                while(!_disposed)
                {
                    Thread.Sleep(500);
                    string newMode = VirtualController.Read("OperatingMode");
                    string newState = VirtualController.Read("State");
                    string newGrants = VirtualController.Read("Grants");
                    // A file being written may lack a line for a moment: that is no change.
                    if(newMode != null && newMode != mode && !_disposed && OperatingModeChange != null)
                    {
                        OperatingModeChange(this, new OperatingModeTypeArgs(VirtualController.Parse<OperatingModeType>(newMode)));
                    }
                    if(newState != null && newState != state && !_disposed && StateChange != null)
                    {
                        StateChange(this, new StateTypeArgs(VirtualController.Parse<StateType>(newState)));
                    }
                    if(newGrants != null && newGrants != grants && !_disposed)
                    {
                        TafReflector.Publish(this, new TafReflectionMessage("XML_FILE_CHANGED"));
                    }
                    mode = newMode ?? mode;
                    state = newState ?? state;
                    grants = newGrants ?? grants;
                }
            });
            watcher.IsBackground = true;
            watcher.Start();
        }

        public OperatingModeType OperatingMode
        {
            get { return VirtualController.Parse<OperatingModeType>(VirtualController.Read("OperatingMode")); }
        }

        public StateType State
        {
            get { return VirtualController.Parse<StateType>(VirtualController.Read("State")); }
        }

        /// <summary>A grant when the line Grants names the right, else null.</summary>
        public Grant CheckUASRights(UASGrant right)
        {
            string grants = VirtualController.Read("Grants") ?? string.Empty;
            return grants.Split(',').Any(g => g.Trim() == right.ToString()) ? new Grant() : null;
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl.Motion
{
    public enum CalibrationStatus { Calibrated, NotCalibrated, RevCounterNotUpdated }

    public enum RobCalibrationWindowType { RobCalib, Standard }

    /// <summary>The mechanical units: the lines "MechUnit.NAME = ...", in file order.</summary>
    public class Motion : IDisposable
    {
        public MechUnitInfoCollection MechUnits
        {
            get
            {
                return new MechUnitInfoCollection(VirtualController.Lines().Where(l => l.Key.StartsWith("MechUnit."))
                    .Select(l => new MechUnitInfo(l.Key.Substring("MechUnit.".Length))).ToList());
            }
        }

        public void Dispose()
        {
        }
    }

    public class MechUnitInfoCollection : ReadOnlyCollection<MechUnitInfo>
    {
        internal MechUnitInfoCollection(IList<MechUnitInfo> list) : base(list)
        {
        }
    }

    /// <summary>
    /// A unit's line "MechUnit.NAME = type, calibration window type, status[, axis statuses]",
    /// the axis statuses separated by spaces.
    /// </summary>
    public class MechUnitInfo
    {
        internal MechUnitInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Type
        {
            get { return Fields[0]; }
        }

        public CalibrationStatus CalibrationStatus
        {
            get { return VirtualController.Parse<CalibrationStatus>(Fields[2]); }
        }

        internal string[] Fields
        {
            get { return VirtualController.Read("MechUnit." + Name).Split(',').Select(f => f.Trim()).ToArray(); }
        }
    }

    public class MechUnit : IDisposable
    {
        public MechUnit(MechUnitInfo mechUnitInfo)
        {
            MechUnitInfo = mechUnitInfo;
        }

        public MechUnitInfo MechUnitInfo { get; private set; }

        public RobCalibrationInfo RobCalibrationInfo
        {
            get { return new RobCalibrationInfo(MechUnitInfo.Fields); }
        }

        public void Dispose()
        {
        }
    }

    public class RobCalibrationInfo
    {
        internal RobCalibrationInfo(string[] fields)
        {
            RobCalibrationData = new RobCalibrationData();
            RobCalibrationData.UseCalibrationWindowType = VirtualController.Parse<RobCalibrationWindowType>(fields[1]);
            AxisStatus = fields.Length > 3
                ? fields[3].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(VirtualController.Parse<CalibrationStatus>).ToArray()
                : new CalibrationStatus[0];
        }

        public RobCalibrationData RobCalibrationData { get; private set; }

        public CalibrationStatus[] AxisStatus { get; private set; }
    }

    public class RobCalibrationData
    {
        public RobCalibrationWindowType UseCalibrationWindowType { get; internal set; }
    }
}
