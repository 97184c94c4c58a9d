/*
 * View model for the calibration log list: setting SelectedDate, or calling LoadCsvNow, clears
 * PlanListItems and refills it with the calibration rows stored for that day, each turned into a
 * PlanItem. SetPlan swaps in a whole collection from any thread by marshalling onto the UI
 * dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Windows;

using Aurora.Api;
using Aurora.View;

using VisionCommon;
using VisionSequence.Setup;

namespace VisionUI.Setup
{
    /// <summary>
    /// [CalibrationDataView] ViewModel
    /// </summary>
    class CalLogViewModel : NotifyPropertyChangedBase
    {
        readonly private Logger _Logger = new Logger(typeof(CalLogViewModel).Name);

        public event PropertyChangedEventHandler PropertyChanged;

        private SubSysInfo _SubSysInfo = null;
        private CsvManager _CsvManager = new CsvManager();
        
        public ObservableCollection<PlanItem> PlanListItems
        {
            get => mPlanListItems;
            set
            {
                mPlanListItems = value;
                NotifyPropertyChanged("PlanListItems");
            }
        }
        private ObservableCollection<PlanItem> mPlanListItems = null;


        public DateTime SelectedDate
        {
            get => selectedDate;
            set
            {
                SetProperty(ref selectedDate, value);
                CalendarChanged(value);
            }
        }
        private DateTime selectedDate;

        public CalLogViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            // The collection must exist before SelectedDate is set, because assigning the date
            // loads the log into it right away.
            PlanListItems = new ObservableCollection<PlanItem>();
            SelectedDate = DateTime.Now.Date;
        }

        public void SetPlan(ObservableCollection<PlanItem> plans)
        {
            // Invoke runs the assignment synchronously on the UI thread, so the bound list is
            // replaced there and the caller waits until it is done.
            Application.Current.Dispatcher.Invoke(() =>
            {
                PlanListItems = plans;   
            });
        }
        public void LoadCsvNow()
        {
            LoadCsv(DateTime.Now);
        }

        private void CalendarChanged(DateTime dateTime)
        {
            LoadCsv(dateTime);
        }

        private void LoadCsv(DateTime date)
        {
            // Exceptions from loading or converting are logged with their message only; rows added
            // before the failure stay in the list.
            try
            {
                PlanListItems?.Clear();
                // Reads the CalLog records for the given day; a null result leaves the list empty
                // after the clear.
                var calResults = _CsvManager.LoadCsv<CalResultItem>(_SubSysInfo, date, eSaveDataType.CalLog);
                if (calResults != null)
                {
                    foreach (var calResult in calResults)
                    {
                        PlanListItems.Add(CalItemManager.CalItemToPlanItem(calResult));
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.FuncE(e.Message);
            }
        }

        private void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        
    }
}
