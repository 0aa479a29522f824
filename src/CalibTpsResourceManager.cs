using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
    /// <summary>
    /// The view's resources: the texts of Strings.restext and the embedded images.
    /// </summary>
    public class CalibTpsResourceManager : TpsResourceManager
    {
        public CalibTpsResourceManager() : base("TpsViewCalibration.Strings", typeof(CalibTpsResourceManager).Assembly)
        {
        }

        /// <summary>
        /// The text of the unit's calibration status as the controller reports it now.
        /// </summary>
        public string GetStatusMechUnit(MechUnitInfo mechUnitInfo)
        {
            return GetStatus(mechUnitInfo.CalibrationStatus);
        }

        internal string GetStatus(CalibrationStatus status)
        {
            return GetString("VIEWCAL_TXT_" + status.ToString().ToUpperInvariant());
        }
    }
}
