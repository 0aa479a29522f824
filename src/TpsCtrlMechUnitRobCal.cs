using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
    /// <summary>
    /// The robot calibration dialog: the unit's calibration status, then each axis's status.
    /// </summary>
    public class TpsCtrlMechUnitRobCal : TpsCtrlMechUnitCalib
    {
        public void Init(MechUnit mechUnit, ITafSite tafSite, TpsViewCalibration view, RobCalibrationInfo calibrationInfo)
        {
            Init(mechUnit);
            for(int axis = 1; axis <= calibrationInfo.AxisStatus.Length; axis++)
            {
                _lvStatus.Items.Add(string.Format(_calibTpsRM.GetString("VIEWCAL_TXT_AXIS"), axis)).SubItems.Add("");
            }
            UpdateRobCalJointsStatus(calibrationInfo);
        }

        /// <summary>
        /// Shows the unit's status anew; the view's timer calls it from another thread.
        /// </summary>
        public void UpdateMechUnitCalibStatus()
        {
            Invoke(new MethodInvoker(delegate
            {
                _lvStatus.Items[0].SubItems[1].Text = _calibTpsRM.GetStatusMechUnit(_mechUnit.MechUnitInfo);
            }));
        }

        public void UpdateRobCalJointsStatus(RobCalibrationInfo calibrationInfo)
        {
            for(int axis = 0; axis < calibrationInfo.AxisStatus.Length; axis++)
            {
                _lvStatus.Items[axis + 1].SubItems[1].Text = _calibTpsRM.GetStatus(calibrationInfo.AxisStatus[axis]);
            }
        }
    }
}
