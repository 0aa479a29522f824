/*
 * Shows a list of mechanical units with an icon and a calibration status for each, and opens a
 * calibration dialog when a unit is activated. Install creates the motion and controller objects,
 * fills the list, derives the internal state from the controller's operating mode and state, and
 * reads the calibration rights. Activate starts a timer and Deactivate stops it. On each tick, on
 * a pool thread, the timer compares the status texts and rebuilds the list through Invoke on the
 * UI thread. Controller events update the internal state and close any open dialog in Auto,
 * full-speed manual or system failure. One lock object guards the list items across both threads.
 */
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Taf.Base.CleanWrappers;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using Timer = System.Threading.Timer;


namespace DRAVEVIO.Robotics.Tps.Calibration
{
    /// <summary>
    /// Registers the view as a start panel entry with a caption resource key, the assembly and full
    /// type name to load, and an icon; the next attribute adds a taskbar entry.
    /// </summary>
    [TacStartPanelInfoAttribute("VIEWCAL_TXT_ABBMENU", "TpsViewCalibration.dll",
                              "DRAVEVIO.Robotics.Tps.Calibration.TpsViewCalibration", ImagePath = "calibration32x32.png", ItemTag = TacStartPanelItemTag.Calibration)]


    [TacAttribute(TacContainerType.TASKBAR, "VIEWCAL_TXT_TASKBAR", "calibration16x16.png")]
    public class TpsViewCalibration : TpsCtrlMasterListViewCalib,   ITacSetup, ITacActivation
    {
        /// <summary>
        /// InitializeComponent runs first because it creates the image list and attaches the
        /// ItemActivate handler; InitializeText then replaces the placeholder keys it set with
        /// localized strings.
        /// </summary>
        public TpsViewCalibration()
        {
            // Gives the field a non-null value before Install replaces it with the value read from
            // the system settings.
            _uasViewLevel = string.Empty;
            try
            {
                InitializeComponent();

                // Initialize text in view
                InitializeText();
                ABBinit();
                Menu = new MainMenu();
                Name = "Cal";
                // The item collection's SyncRoot is the single lock object that TimerTick,
                // _getMechUnitsStatus and MechUnitCtrl_Closed share while they read or change the
                // rows.
                _lvItemsSyncRoot = ((System.Collections.ICollection)_lvItems.Items).SyncRoot;

                // The due time and period are both Infinite, so the timer does not tick until
                // Activate calls Change(0, _clocktick).
                _timer = new Timer(new TimerCallback(TimerTick), null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

                // Subscribe to UAS changed notification
                TafReflector.SubscribeCategory(this, new TafReflectorEventHandler(UpdateLViewOnUASChange), new string[] { "XML_FILE_CHANGED" });
            }
            catch (Exception ex)
            {
                    ExceptionHelp.GenerateException(this, "TpsViewCalibration", ex);
            }
        }

        /// <summary>
        /// Initialize text in view
        /// </summary>
        protected void InitializeText()
        {
            // These strings overwrite the raw resource keys that InitializeComponent wrote into
            // the same headers and labels.
            _chHeader1.Text = _calibTpsRM.GetString("VIEWCAL_TXT_MECHUNIT");
            _chHeader2.Text = _calibTpsRM.GetString("VIEWCAL_TXT_STATUS");

            LabelAction.Text = _calibTpsRM.GetString("VIEWCAL_TXT_VIEW_ACTION");
            LabelDescription.Text = _calibTpsRM.GetString("VIEWCAL_TXT_VIEW_DESC");
            Text = _calibTpsRM.GetString("VIEWCAL_TXT_VIEW_CAPTION");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed check makes a repeated call skip all cleanup, including
                // base.Dispose.
                if(!IsDisposed)
                {
                    if(disposing)
                    {
                        _motion.Dispose();

                        if(_mechUnit != null)
                        {
                            _mechUnit.Dispose();
                            _mechUnit = null;
                        }

                        if(_dclController != null)
                        {
                            // The handlers are removed before the controller is disposed, so the
                            // controller no longer holds delegates into this view.
                            _dclController.StateChange -= new StateChangeHandler(_dclController_StateChange);
                            _dclController.OperatingModeChange -= new OperatingModeChangeHandler(_dclController_OperatingModeChange);

                            _dclController.Dispose();
                            _dclController = null;
                        }

                        // Each member is set to null after disposal, so later null checks, such as
                        // the one in Activate, skip it.
                        if(_timer != null)
                        {
                            _timer.Dispose();
                            _timer = null;
                        }
                    }

                    base.Dispose(disposing);
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", ex);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

        /// <summary>
        /// This function initialises the View
        /// </summary>
        /// <param name="motion">Motion object</param>
        /// <returns>void</returns>
        public void Init(Motion motion)
        {
			   try
            {
                    this.Icon = _calibTpsRM.GetImage("calibration32x32.png");
                  // The cached MechUnits collection is what TimerTick and _getMechUnitsStatus
                  // walk, so it must be set before the list is filled or the timer is started.
                  _motion = motion;
                   _mechUnits = _motion.MechUnits;
                   _ilImages.ImageSize = new Size(46, 46);
                   // Fills the list once right away, so the view shows all units before the first
                   // timer tick.
                   GetMechUnitsStatus();
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Init", ex);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }
        #region Threads
        /// <summary>
        /// Method for cyclical clock tick
        /// </summary>
        /// <param name="state">state</param>
        /// <returns>void</returns>
        private void TimerTick(object state)
        {
            try
            {
                // Runs on a thread-pool thread every _clocktick milliseconds while the view is
                // active. The statuses are only compared here, and the rebuild happens afterwards
                // on the UI thread.
                bool refresh = false;
                int index;

                Monitor.Enter(_lvItemsSyncRoot);
                try
                {
                    // Row i is compared with unit i only when the counts match. A list that
                    // _getMechUnitsStatus is still filling has fewer rows, so no comparison runs
                    // and refresh stays false for that tick.
                    if(_mechUnits.Count == _lvItems.Items.Count)
                    {
                        for(index = 0;index < _mechUnits.Count;index++)
                        {
                            // Example: with three units, if the text in row 1 differs from the
                            // current status of unit 1, refresh becomes true and the loop stops
                            // without checking row 2.
                            if(_calibTpsRM.GetStatusMechUnit(_mechUnits[index]) != _lvItems.Items[index].SubItems[1].Text)
                            {
                                refresh = true;
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(_lvItemsSyncRoot);
                }

                // Any status changed?
                if(refresh)
                {
                    // The lock has already been released at this point. GetMechUnitsStatus waits
                    // on Invoke, and the UI thread takes the same lock in _getMechUnitsStatus, so
                    // holding the lock here would block both threads.
                    GetMechUnitsStatus();

                    // Update Mechunit Calibration Status if opened
                    if(_robCalibUI != null)
                    {
                        // An open robot calibration dialog is refreshed as well, so it shows the
                        // same change as the list.
                        _robCalibUI.UpdateMechUnitCalibStatus();
                    }
                }
            }
            catch(Exception ex)
            {
                if(_timer != null)
                {
                    // The timer is stopped so the failing check does not repeat every five
                    // seconds; Activate starts it again.
                    _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                }
                ExceptionHelp.HandleException(this, "TimerTick", ex);
            }
        }

        /// <summary>
        /// Refreshes the list of mechanical units on the UI thread
        /// </summary>
        /// <returns>void</returns>
        private void GetMechUnitsStatus()
        {
            // Invoke is synchronous. The timer thread or the Init caller waits until the UI thread
            // has rebuilt the list.
            Invoke(new EventHandler(_getMechUnitsStatus), new Object[] { this, null });
        }

        /// <summary>
        /// Fills the list with mechanical units and their calibration status
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event argument</param>
        /// <returns>void</returns>
        private void _getMechUnitsStatus(object sender, EventArgs e)
        {
            Image iBitmap;
            ListViewItem lvItem;

            // The images are cleared along with the rows because each row's ImageIndex counts from
            // the start of the image list.
            _ilImages.Images.Clear();
            Monitor.Enter(_lvItemsSyncRoot);
            try
            {
                // Rows are added in collection order, so row index i matches _mechUnits[i], which
                // TimerTick relies on when it compares the lists by index.
                _lvItems.Items.Clear();

            }
            finally
            {
                Monitor.Exit(_lvItemsSyncRoot);
            }

            foreach(MechUnitInfo mechUnitInfo in _mechUnits)
            {
                // Add Image
                iBitmap = _calibTpsRM.GetImage(mechUnitInfo.Type);

                if(iBitmap == null)
                {
                    // A 1x1 placeholder is added when no image exists for the unit type, so every
                    // unit adds exactly one image and the indices stay aligned.
                    iBitmap = new Bitmap(1, 1);
                }
                _ilImages.Images.Add(iBitmap);

                // Add ListViewItem;
                lvItem = new ListViewItem(mechUnitInfo.Name);
                // Count - 1 is the index of the image added just above; for the third unit this
                // gives 2.
                lvItem.ImageIndex = _ilImages.Images.Count - 1;
                lvItem.SubItems.Add(this._calibTpsRM.GetStatusMechUnit(mechUnitInfo));
                // The Tag carries the MechUnitInfo that OnItems_ItemActivate and
                // MechUnitCtrl_Closed read back from the row.
                lvItem.Tag = mechUnitInfo;
                // The lock is taken for each Add rather than across the loop, so a tick in between
                // sees a shorter list and skips its comparison.
                Monitor.Enter(_lvItemsSyncRoot);
                try
                {
                    _lvItems.Items.Add(lvItem);
                }
                finally
                {
                    Monitor.Exit(_lvItemsSyncRoot);
                }
            }
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._ilImages = new System.Windows.Forms.ImageList();

            _lvItems.SmallImageList = _ilImages;
            _lvItems.ItemActivate += new System.EventHandler(OnItems_ItemActivate);
            _chHeader1.Text = "VIEWCAL_TXT_MECHUNIT";
            _chHeader2.Text = "VIEWCAL_TXT_STATUS";
            LabelAction.Text = "VIEWCAL_TXT_VIEW_ACTION";
            LabelDescription.Text = "VIEWCAL_TXT_VIEW_DESC";
            LabelDescription.Height = 2 * LabelDescription.Height;
            LabelItem.Text = "";
            LabelItem.Visible = false;
            LabelItem.SendToBack();
            LabelItemType.Text = "";
            LabelItemType.Visible = false;
            LabelItem.SendToBack();
            _ilImages.ImageSize = new System.Drawing.Size(46, 46);
            Text = "VIEWCAL_TXT_VIEW_CAPTION";
        }

        /// <summary>
        /// Initialize MUI controls
        /// </summary>
        /// <returns>void</returns>
        private void ABBinit()
        {
            _lvItems.Name = "CalLV";
        }

        /// <summary>
        /// Handle item clicked event
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event arguments</param>
        /// <returns>void</returns>
        private void OnItems_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                if(sender == null)
                {
                    return;
                }

                // A null grant counts as lacking that right, and either of the two rights is
                // enough to continue. With neither right, an access-denied message is shown.
                if((_grantMechUnitCalibration != null) || (_grantAxisCalibration != null))
                {
                    // A dialog opens only in Normal state. In Auto, full-speed manual and system
                    // failure the user gets a warning and no MechUnit is created.
                    if(_internalState == InternalState.Normal)
                    {
                        string title;

                        // The activated row is stored so MechUnitCtrl_Closed can deselect it when
                        // the dialog closes.
                        _itemClicked = ((ListView)sender).SelectedItem;
                        _mechUnit = new MechUnit((MechUnitInfo)_itemClicked.Tag);
                        // Example: with a view caption "Calibration" and a unit named "ROB_1", the
                        // title is "Calibration - ROB_1".
                        title = Text + " - " + _mechUnit.MechUnitInfo.Name;
                        try
                        {
                            RobCalibrationInfo calibrationInfo = _mechUnit.RobCalibrationInfo;
                            // The calibration data chooses the dialog. RobCalib opens the robot
                            // calibration dialog, which also gets the site, this view and the
                            // calibration info; any other value opens the plain dialog with just
                            // the MechUnit.
                            if (calibrationInfo.RobCalibrationData.UseCalibrationWindowType == RobCalibrationWindowType.RobCalib)
                            {
                                _robCalibUI = new TpsCtrlMechUnitRobCal();
                                _robCalibUI.Text = title;
                                // The dialog's own icon is disposed before the view's icon is
                                // assigned in its place.
                                if(_robCalibUI.Icon != null)
                                {
                                    _robCalibUI.Icon.Dispose();
                                }
                                _robCalibUI.Icon = null;
                                _robCalibUI.Icon = Icon;
                                // Both dialog types share one Closed handler, which disposes the
                                // MechUnit and the dialog.
                                _robCalibUI.Closed += new EventHandler(MechUnitCtrl_Closed);
                                _robCalibUI.Init(_mechUnit, _itafSite, this, calibrationInfo);
                                _robCalibUI.ShowMe(this);
                            }
                            else
                            {
                                _calibUI = new TpsCtrlMechUnitCalib();
                                _calibUI.Text = title;
                                if(_calibUI.Icon != null)
                                {
                                    _calibUI.Icon.Dispose();
                                }
                                _calibUI.Icon = null;
                                _calibUI.Icon = Icon;
                                _calibUI.Closed += new EventHandler(MechUnitCtrl_Closed);
                                _calibUI.Init(_mechUnit);
                                _calibUI.ShowMe(this);
                            }
                        }
                        catch (Exception e1)
                        {
                            // A failure while opening a dialog is only logged, so the view stays
                            // usable, and the MechUnit created for it is released.
                            DclConsole.WriteLine("[TpsViewCalibration] Exception: {0}", e1.Message);
                            _mechUnit.Dispose();
                        }
                    }
                    else if(_internalState == InternalState.Auto)
                    {
                        GTPUMessageBox.Show(null, null, _calibTpsRM.GetString("COMMON_TXT_INAUTO"),
                                    _calibTpsRM.GetString("COMMON_TXT_INAUTOTITLE"),
                                    MessageBoxIcon.Warning, MessageBoxButtons.OK);
                    }
                    else if(_internalState == InternalState.ManualFullSpeed)
                    {
                        GTPUMessageBox.Show(null, null, _calibTpsRM.GetString("COMMON_TXT_INMANFULLSPEED"),
                                    _calibTpsRM.GetString("COMMON_TXT_INMANFULLSPEEDTITLE"),
                                    MessageBoxIcon.Warning, MessageBoxButtons.OK);
                    }
                    else if(_internalState == InternalState.SystemFailure)
                    {
                        GTPUMessageBox.Show(null, null, _calibTpsRM.GetString("COMMON_TXT_INSYSTEMFAILURE"),
                                    _calibTpsRM.GetString("COMMON_TXT_INSYSTEMFAILURETITLE"),
                                    MessageBoxIcon.Warning, MessageBoxButtons.OK);
                    }
                }
                else
                {
                    GTPUMessageBox.Show(this,null, _calibTpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG2"),
                                _calibTpsRM.GetString("VIEWCPPSC_TXT_UAS_INFO"),
                                MessageBoxIcon.Warning, MessageBoxButtons.OK);
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnItems_ItemActivate", ex);
            }
        }

        /// <summary>
        /// Handle closed event for a MechUnit
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event arguments</param>
        /// <returns>void</returns>
        private void MechUnitCtrl_Closed(object sender, EventArgs e)
        {
            try
            {
                Monitor.Enter(_lvItemsSyncRoot);
                try
                {
                    // Every row's status text is refreshed from its tagged MechUnitInfo, because
                    // the closed dialog may have changed calibration data.
                    foreach(ListViewItem lvItem in _lvItems.Items)
                    {
                        lvItem.SubItems[1].Text = _calibTpsRM.GetStatusMechUnit((MechUnitInfo)lvItem.Tag);
                    }

                    // Deselect selected item
                    _itemClicked.Selected = false;
                }
                finally
                {
                    Monitor.Exit(_lvItemsSyncRoot);
                }

                // The MechUnit created in OnItems_ItemActivate is released here, and both dialog
                // fields are cleared. TimerTick and Activate test _robCalibUI for null, so
                // afterwards they stop calling into the closed dialog.
                _mechUnit.Dispose();
                _calibUI?.Dispose();
                _calibUI = null;

                if(_robCalibUI != null)
                {
                    _robCalibUI.Dispose();
                    _robCalibUI = null;
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this, "MechUnitCtrl_Closed", ex);
            }
        }
        #endregion

        #region ITacSetup Members

        public void Uninstall()
        {
            // Only the references stored by Install are dropped. The controller and timer are
            // released in Dispose.
            _initData = null;
            _itafSite = null;
        }

        public bool Install(object tafSite, object initData)
        {
            try
            {
                _initData = initData;
                // The site is stored before the dialogs can be opened, because the robot
                // calibration dialog receives it in Init.
                _itafSite = (WinCore.TPAppFwk.Base.ITafSite)tafSite;
                Init(new Motion());

                //Controller
                _dclController = new Controller();
                
                // The state starts as Normal. The operating mode can change it to ManualFullSpeed
                // or Auto, and a SystemFailure controller state overrides either. Example: mode
                // Auto with state SystemFailure gives SystemFailure.
                _internalState = InternalState.Normal;

                OperatingModeType operatingMode = _dclController.OperatingMode;

                if(operatingMode == OperatingModeType.ManualFullSpeed)
                {
                    _internalState = InternalState.ManualFullSpeed;
                }
                else
                {
                    if(operatingMode == OperatingModeType.Auto)
                    {
                        _internalState = InternalState.Auto;
                    }
                }

                if(_dclController.State == StateType.SystemFailure)
                {
                    _internalState = InternalState.SystemFailure;
                }

                // Handlers are attached after the initial state is computed, so later changes
                // build on that starting value.
                _dclController.StateChange += new StateChangeHandler(_dclController_StateChange);
                _dclController.OperatingModeChange += new OperatingModeChangeHandler(_dclController_OperatingModeChange);

                // The two grants decide later whether an activated row may open a dialog.
                _grantMechUnitCalibration = _dclController.CheckUASRights(UASGrant.MechanicalUnitCalibration);
                fpSystemSetting = new TpsFPSystemSettings(string.Empty);
                _uasViewLevel = fpSystemSetting.GetProperty("UASViewLevel", "level");
                _grantAxisCalibration = _dclController.CheckUASRights(UASGrant.AxisCalibration);

            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Install", ex);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Install", ex);
            }
            // The return follows the catch blocks, so true is returned whenever neither exception
            // handler throws.
            return true;
        }

        private void _dclController_StateChange(object sender, StateTypeArgs state)
        {
            try
            {
                // Only SystemFailure is handled; any other state leaves _internalState unchanged.
                if(state.State == StateType.SystemFailure)
                {
                    _internalState = InternalState.SystemFailure;
                    // The dialogs are closed through Invoke, so CloseWindow runs on the UI thread
                    // that owns them.
                    Invoke(new EventHandler(inSystemFailure), new Object[] {null, null});
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"_dclController_StateChange",ex );
            }
        }

        private void _dclController_OperatingModeChange(object sender, OperatingModeTypeArgs mode)
        {
            try
            {
                // SystemFailure is never overwritten by a mode change. The dialogs are still
                // closed on Auto or ManualFullSpeed. Example: a switch to Auto during a system
                // failure keeps SystemFailure and closes any open dialog.
                if(mode.OperatingMode == OperatingModeType.Auto)
                {
                    if(_internalState != InternalState.SystemFailure)
                    {
                        _internalState = InternalState.Auto;
                    }
                    Invoke(new EventHandler(inAuto), new Object[] {null, null});
                }
                else
                {
                    if(mode.OperatingMode == OperatingModeType.ManualFullSpeed)
                    {
                        if(_internalState != InternalState.SystemFailure)
                        {
                            _internalState = InternalState.ManualFullSpeed;
                        }
                        Invoke(new EventHandler(inManualFullSpeed), new Object[] {null, null});
                    }
                    else
                    {
                        // Any other mode returns to Normal, unless the state is SystemFailure. No
                        // dialog is closed in that case.
                        if(_internalState != InternalState.SystemFailure)
                        {
                            _internalState = InternalState.Normal;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"_dclController_OperatingModeChange",ex );
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke when the controller enters Auto.
        /// </summary>
        private void inAuto(Object sender, EventArgs e)
        {
            try
            {
                CloseWindow();
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"inAuto",ex );
            }
        }

        private void CloseWindow()
        {
            // Each dialog is only asked to close, and its Closed handler disposes and clears it.
            if(_calibUI != null)
            {
                _calibUI.CloseMe();
            }

            if(_robCalibUI != null)
            {
                _robCalibUI.CloseMe();
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke when the controller enters full-speed manual mode.
        /// </summary>
        private void inManualFullSpeed(Object sender, EventArgs e)
        {
            try
            {
                CloseWindow();
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"inManualFullSpeed",ex );
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke when the controller reports a system failure.
        /// </summary>
        private void inSystemFailure(Object sender, EventArgs e)
        {
            try
            {
                CloseWindow();
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this,"inSystemFailure",ex );
            }
        }
        /// <summary>
        /// The grant is not read again here. The check uses the value from Install, and only when
        /// it is null are the list and the action label restored.
        /// </summary>
        private void UpdateLViewOnUASChange(object sender, TafReflectionMessage msg)
        {
            try
            {
                // No axis calibration rights
                if(_grantAxisCalibration == null)
                {
                    _lvItems.Enabled = true;
                    _lvItems.Visible = true;
                    LabelAction.Text = _calibTpsRM.GetString("VIEWCAL_TXT_VIEW_ACTION");
                }
            }
            catch(GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "UpdateLViewOnUASChange", ex);
            }
            catch(Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UpdateLViewOnUASChange", ex);
            }
        }
        #endregion

        #region ITacActivation Members

        public void Activate()
        {
            try
            {
                if(_timer != null)
                {
                    // The due time is 0, so the first comparison runs at once, then every 5000 ms.
                    _timer.Change(0, _clocktick);
                }

                if(_robCalibUI != null)
                {
                    _robCalibUI.UpdateMechUnitCalibStatus();
                    // An open robot calibration dialog is refreshed on activation, using the
                    // MechUnit of the row that opened it.
                    _robCalibUI.UpdateRobCalJointsStatus(this._mechUnit.RobCalibrationInfo);
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this, "Activate", ex);
            }
        }

        public void Deactivate()
        {
            try
            {
                if(_timer != null)
                {
                    // Stops further ticks. A callback that is already running still finishes.
                    _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                }
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this, "Deactivate", ex);
            }
        }

        #endregion

        // Member variables
        private const int _clocktick=5000;
        /// <summary>
        /// Set in Install and updated by the controller event handlers. OnItems_ItemActivate reads
        /// it to choose between opening a dialog and showing a warning.
        /// </summary>
        private InternalState _internalState;
        private Controller _dclController = null;

        // Component Designer generated properties
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ImageList _ilImages;
   
       // Property mechunit
        private MechUnitInfoCollection _mechUnits;
        /// <summary>
        /// The row whose dialog is open, deselected in MechUnitCtrl_Closed.
        /// </summary>
        private ListViewItem _itemClicked = null;
        private Motion _motion = null;
        /// <summary>
        /// Created for each activation and disposed when its dialog closes or fails to open.
        /// </summary>
        private MechUnit _mechUnit = null;

        private Grant _grantMechUnitCalibration = null;

        private TpsFPSystemSettings fpSystemSetting;

        private Grant _grantAxisCalibration = null;

      
        /// <summary>
        /// Set while a robot calibration dialog is open. TimerTick and Activate refresh it when it
        /// is non-null.
        /// </summary>
        private TpsCtrlMechUnitRobCal _robCalibUI = null;
        private TpsCtrlMechUnitCalib _calibUI = null;

        private object _initData;
        private WinCore.TPAppFwk.Base.ITafSite _itafSite = null;

        /// <summary>
        /// Created stopped in the constructor, started by Activate and stopped by Deactivate or by
        /// a failing tick.
        /// </summary>
        private System.Threading.Timer _timer;
        /// <summary>
        /// The lock that TimerTick on the pool thread and the list code on the UI thread take
        /// around every access to the rows.
        /// </summary>
        private object _lvItemsSyncRoot;

        private string _uasViewLevel;

        /// <summary>
        /// SystemFailure is entered in Install or on a controller state event, and operating-mode
        /// events never leave it.
        /// </summary>
        private enum InternalState
        {
            Normal,
            ManualFullSpeed,
            Auto,
            SystemFailure
        }
    }
}
