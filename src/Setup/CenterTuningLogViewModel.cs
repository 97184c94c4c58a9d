/*
 * Holds the rows of the center-tuning log and loads them per day from CSV. CenterTuningLogItem is
 * one row: a pass count, X, Y and T deltas, and a time text. CenterTuningLogItemManager builds a
 * time-stamped copy of a row under a shared lock. CenterTuningLogViewModel keeps the observable
 * list that the grid binds to, and refills it from the CSV of the selected date, or of today when
 * LoadCsvNow is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Aurora.Api;
using Aurora.View;
using VisionCommon;
using VisionCommonUI;
using System.Collections.ObjectModel;


namespace VisionUI.Setup
{
    public class CenterTuningLogItem: ICloneable
    {  
        public string Time { get; set; }
        public int CurrentCnt { get; set; }
        public double DeltaX { get; set; }
        public double DeltaY { get; set; }
        public double DeltaT { get; set; }
        /// <summary>
        /// Returns a field-by-field copy; every member is a string or a number, so the copy shares
        /// nothing mutable with the source.
        /// </summary>
        public object Clone()
        {
            return new CenterTuningLogItem()
            {
                Time = this.Time,
                CurrentCnt = this.CurrentCnt,
                DeltaX = this.DeltaX,
                DeltaY = this.DeltaY,
                DeltaT = this.DeltaT,
            };
        }
    }

    public class CenterTuningLogItemManager : ItemManagerBase
    {
        private static readonly object _Lock = new object();

        /// <summary>
        /// Copies the count and deltas of the given item and sets Time to GetTimeStamp's value for
        /// the subsystem; the input item itself is not changed.
        /// </summary>
        public static CenterTuningLogItem GetCenterTuningLogItem(SubSysInfo subSysInfo, CenterTuningLogItem item)
        {
            // The lock is static, so calls from every instance and thread pass through it one at a
            // time.
            lock (_Lock)
            {
                return new CenterTuningLogItem()
                {
                    Time = GetTimeStamp(subSysInfo, item),
                    CurrentCnt = item.CurrentCnt,
                    DeltaX = item.DeltaX,
                    DeltaY = item.DeltaY,
                    DeltaT = item.DeltaT,
                };
            }

        }
    }

    internal class CenterTuningLogViewModel : NotifyPropertyChangedBase
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;

        Logger Log = new Logger("CenterTuningLogViewModel");
        CsvManager _CsvManager = new CsvManager();

        #region Properties
        private DateTime selectedDate;
        public DateTime SelectedDate
        {
            get => selectedDate;
            set
            {
                // CalendarChanged runs after SetProperty whatever it returns, so setting the same
                // date again still reloads the grid.
                SetProperty(ref selectedDate, value);
                CalendarChanged(value);
            }
        }

        private ObservableCollection<CenterTuningLogItem> _CenterTuningLogItems;
        public ObservableCollection<CenterTuningLogItem> CenterTuningLogItems
        {
            get { return _CenterTuningLogItems; }
            set { _CenterTuningLogItems = value; NotifyPropertyChanged("CenterTuningLogItems"); }
        }
        #endregion

        #region Constructor
        public CenterTuningLogViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSysInfo);

            // The collection must exist before SelectedDate is set, because that setter clears and
            // refills it.
            CenterTuningLogItems = new ObservableCollection<CenterTuningLogItem>();
            SelectedDate = DateTime.Now.Date;
        }
        #endregion

        #region Functions

        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public void LoadCsvNow()
        {
            LoadCsv(DateTime.Now);
        }
        private void CalendarChanged(DateTime dateTime)
        {
            LoadCsv(dateTime);
        }

        private void LoadCsv(DateTime dateTime)
        {
            try
            {
                // Clearing first means a failed or empty load leaves the grid empty instead of
                // still showing the previous day.
                CenterTuningLogItems.Clear();
                List<CenterTuningLogItem> Items = _CsvManager.LoadCsv<CenterTuningLogItem>(_SubSysInfo, dateTime, eSaveDataType.CENTERTUNING);
                // A null result means there is nothing to show, and the list stays empty.
                if (Items != null)
                {
                    foreach (CenterTuningLogItem item in Items)
                    {
                        CenterTuningLogItems.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                Log.FuncE(e.Message, "LoadCsv");
            }
        }
        #endregion
    }
}
