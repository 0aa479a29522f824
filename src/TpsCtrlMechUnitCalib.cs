/*
 * Shows a single unit's name and current calibration status in a two-column list, with a close
 * button docked along the bottom. Construction builds the layout, and Init then adds row 0 for the
 * unit. Derived dialogs rely on row 0 being the unit and add their own rows after it.
 */
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
    /// <summary>
    /// The general calibration dialog: the unit's name and calibration status, and a button that
    /// closes it.
    /// </summary>
    public class TpsCtrlMechUnitCalib : TpsForm
    {
        public TpsCtrlMechUnitCalib()
        {
            Button close = new Button();
            close.Text = _calibTpsRM.GetString("VIEWCAL_TXT_CLOSE");
            close.Dock = DockStyle.Bottom;
            close.Click += delegate { CloseMe(); };
            _lvStatus.View = View.Details;
            _lvStatus.Dock = DockStyle.Fill;
            _lvStatus.Columns.Add(_calibTpsRM.GetString("VIEWCAL_TXT_MECHUNIT"), 320);
            _lvStatus.Columns.Add(_calibTpsRM.GetString("VIEWCAL_TXT_STATUS"), 300);
            // The list is added before the button, so it is docked last. It fills the area above
            // the bottom-docked button instead of under it.
            Controls.Add(_lvStatus);
            Controls.Add(close);
        }

        public void Init(MechUnit mechUnit)
        {
            _mechUnit = mechUnit;
            // The status is read from the unit at this moment, so it is not refreshed later. Each
            // call adds another row, so calling Init twice would give two unit rows.
            _lvStatus.Items.Add(mechUnit.MechUnitInfo.Name).SubItems.Add(_calibTpsRM.GetStatusMechUnit(mechUnit.MechUnitInfo));
        }

        protected CalibTpsResourceManager _calibTpsRM = new CalibTpsResourceManager();
        protected System.Windows.Forms.ListView _lvStatus = new System.Windows.Forms.ListView();
        protected MechUnit _mechUnit;
    }
}
