/*
 * Ties together the setting and log view models for one subsystem and creates both. When a run
 * starts, it resets its pass counter and empties the log. For each align delta reported during the
 * run, it numbers a new row, stamps it, adds it to the log on the UI thread and appends it to the
 * day's CSV.
 */
using System;
using System.ComponentModel;
using System.Windows;
using VisionCommon;
using VisionCommonUI;
using VisionSequence.Setup;
using Aurora.Api;
using Aurora.View;
using Aurora.Api.Devices;

namespace VisionUI.Setup
{
    internal class CenterTuningViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private CenterTuningSettingViewModel centerTuningSettingViewModel;
        public CenterTuningSettingViewModel CenterTuningSettingViewModel
        {
            get { return centerTuningSettingViewModel; }
            set { centerTuningSettingViewModel = value; NotifyPropertyChanged("CenterTuningSettingViewModel"); }

        }

        private CenterTuningLogViewModel centerTuningLogViewModel;
        public CenterTuningLogViewModel CenterTuningLogViewModel
        {
            get { return centerTuningLogViewModel; }
            set { centerTuningLogViewModel = value; NotifyPropertyChanged("CenterTuningLogViewModel"); }
        }

        Logger Log = new Logger("CenterTuningViewModel");
        CsvManager _CsvManager = new CsvManager();
        private SubSysInfo _SubSysInfo;
        /// <summary>
        /// Pass counter for the current run: it is reset to zero on SequenceStart and incremented
        /// before each row is built, so the first row is numbered 1.
        /// </summary>
        int CurrCnt;

        public CenterTuningViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            CenterTuningSettingViewModel = new CenterTuningSettingViewModel(_SubSysInfo);
            CenterTuningLogViewModel = new CenterTuningLogViewModel(_SubSysInfo);

            CenterTuningSettingViewModel.AlignDelta += AddAlignDelta;
            CenterTuningSettingViewModel.SequenceStart += SequenceStart;
        }

        private void SequenceStart(object sender, EventArgs e)
        {
            CurrCnt = 0;
            // Only the displayed rows are cleared; rows already saved to CSV stay in their files.
            CenterTuningLogViewModel.CenterTuningLogItems.Clear();
        }

        private void AddAlignDelta(object sender, Position e)
        {
            try
            {
                CenterTuningLogItem LogItem = new CenterTuningLogItem()
                {
                    CurrentCnt = ++CurrCnt,
                    DeltaX = e.X,
                    DeltaY = e.Y,
                    DeltaT = e.T,
                };

                // The row is stamped through CenterTuningLogItemManager, so the item that is shown
                // and saved is a copy that carries the Time.
                CenterTuningLogItem centerTuningLog = CenterTuningLogItemManager.GetCenterTuningLogItem(_SubSysInfo, LogItem);
                // Adding goes through the dispatcher because the observable collection is bound to
                // the grid on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CenterTuningLogViewModel.CenterTuningLogItems.Add(centerTuningLog);
                });
                _CsvManager.SaveCsv(_SubSysInfo, centerTuningLog, eSaveDataType.CENTERTUNING);
            }
            catch (Exception ex)
            {
                // A failure in stamping, adding or saving is only logged and is not passed back to
                // the sequence callback.
                Log.FuncE(ex.Message ?? "", "AddAlignDelta");
            }
        }

        private void OnCompleted(SequenceActionResult SeqResult)
        {
            // Do Nothing
        }

        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
