/*
 * Builds a list-and-labels layout that derived calibration views fill in. The constructor stacks
 * four labels at the top and a list that fills the space below them, and it exposes every part as
 * a protected field. The z-order set by BringToFront decides the layout, because WinForms docks
 * controls from the back of that order to the front.
 */
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Windows.Forms;

using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
    /// <summary>
    /// Base of the calibration view: a list in details view with two columns, and the action,
    /// description, item and item type labels above it.
    /// </summary>
    public class TpsCtrlMasterListViewCalib : TpsForm
    {
        public TpsCtrlMasterListViewCalib()
        {
            _lvItems = new ListView();
            _lvItems.View = View.Details;
            _lvItems.FullRowSelect = true;
            _lvItems.MultiSelect = false;
            _lvItems.HideSelection = false;
            _lvItems.Dock = DockStyle.Fill;
            // Both headers start with empty text and fixed widths of 320 and 300 pixels, so a
            // derived view has to set the header text through _chHeader1 and _chHeader2.
            _chHeader1 = _lvItems.Columns.Add("", 320);
            _chHeader2 = _lvItems.Columns.Add("", 300);

            LabelAction = AddLabel();
            LabelDescription = AddLabel();
            LabelItem = AddLabel();
            LabelItemType = AddLabel();
            Controls.Add(_lvItems);
            // The list is added last, so without this call it would be docked first and fill the
            // whole area, leaving the labels lying on top of it. Moved to the front, it is docked
            // last and fills only the space under the labels.
            _lvItems.BringToFront();
        }

        private Label AddLabel()
        {
            Label label = new Label();
            label.Dock = DockStyle.Top;
            Controls.Add(label);
            // Each new label goes to the front, so it is docked after the labels added before it
            // and sits below them. The result, from top to bottom, is Action, Description, Item
            // and ItemType.
            label.BringToFront();
            return label;
        }

        protected CalibTpsResourceManager _calibTpsRM = new CalibTpsResourceManager();
        protected ListView _lvItems;
        protected ColumnHeader _chHeader1;
        protected ColumnHeader _chHeader2;
        protected Label LabelAction;
        protected Label LabelDescription;
        protected Label LabelItem;
        protected Label LabelItemType;
    }
}
