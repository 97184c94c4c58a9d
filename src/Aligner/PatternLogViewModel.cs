/*
 * Builds pattern-log rows for one subsystem from two event streams, one carrying single results
 * and one carrying result dictionaries. It subscribes once per FOV at construction, filtered by
 * that FOV's key. Each event converts its results into rows, appends them on the UI dispatcher
 * when today is shown, and saves them to CSV on the event's thread. Changing SelectedDate clears
 * the collection and refills it from that date's CSV.
 */
using Aurora.Api;
using Aurora.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using VisionCommon;
using VisionCommonUI;
using VisionSequence.Aligner;

namespace VisionUI.Aligner
{
    /// <summary>
    /// Keeps pattern results for one subsystem: live results are saved to the daily CSV and appended
    /// while the list shows today, and a date change reloads that day's file.
    /// </summary>
    public class PatternLogViewModel : NotifyPropertyChangedBase
    {
        #region private properties

        private ObservableCollection<PatternResultItem> patternResultItems;
        private DateTime selectedDate;

        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;
        private Logger _Logger = new Logger(typeof(PatternLogViewModel).Name);
        /// <summary>
        /// One manager serves both the saves from events and the loads on date change.
        /// </summary>
        private CsvManager _CsvManager = new CsvManager();
        #endregion

        #region public property
        public ObservableCollection<PatternResultItem> PatternResultItems
        {
            get => patternResultItems;
            set => SetProperty(ref patternResultItems, value);
        }
        public DateTime SelectedDate
        {
            get => selectedDate;
            set
            {
                // CalendarChanged runs on every assignment, even one that repeats the current
                // date, so each set reloads from disk.
                SetProperty(ref selectedDate, value);
                CalendarChanged(value);
            }
        }
        #endregion
        #region public method
        public PatternLogViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;

            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);
            // The collection must exist before SelectedDate is set, because that setter
            // immediately loads today's rows into it.
            PatternResultItems = new ObservableCollection<PatternResultItem>();
            SelectedDate = DateTime.Now.Date;

            SetObservable();
        }
        #endregion   
        #region private method
        private void SetObservable()
        {
            // Each FOV in the recipe gets both subscriptions, so a subsystem with 3 FOVs holds 6.
            // The FOV list is read only here.
            foreach (FovRecipe fovRecipe in _SubSysRecipe.FovRecipes)
            {
                FovInfo fovInfo = VisionRecipeManager.GetFovInfo(_SubSysInfo, fovRecipe.FovId);
                VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.UPDATE_PATTERN_RESULT)
                    .Where(x => x.From == fovInfo.GetKey())
                    .Subscribe((EventMessage msg) => UpdatePatternResult(msg));
                VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.UPDATE_PATTERN_RESULTS)
                    .Where(x => x.From == fovInfo.GetKey())
                    .Subscribe((EventMessage msg) => UpdatePatternResults(msg));
            }
        }
        public void UpdatePatternResult(EventMessage msg)
        {
            PatternResult patternResult = msg.Param as PatternResult;

            // The row is built before dispatching and saved on the caller's thread whether or not
            // today is shown, without waiting for the UI add.
            PatternResultItem newItem = PatternResultItemManager.GetPatternResultItem(_SubSysInfo, patternResult);

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only a list showing today takes live rows; they are saved to today's CSV below.
                if (SelectedDate == DateTime.Now.Date)
                    PatternResultItems.Add(newItem);
            }));

            _CsvManager.SaveCsv(_SubSysInfo, newItem, eSaveDataType.PatternResult);
        }
        public void UpdatePatternResults(EventMessage msg)
        {
            // Display rows are built inside the dispatcher only when today is shown. The CSV rows
            // are built again below for every call. The dictionary's int keys are ignored and
            // values are taken in enumeration order.
            var patternResults = msg.Param as Dictionary<int, PatternResult>;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (SelectedDate != DateTime.Now.Date)
                    return;
                foreach (var kv in patternResults)
                {
                    var patternResult = kv.Value;
                    var item = PatternResultItemManager.GetPatternResultItem(_SubSysInfo, patternResult);
                    PatternResultItems.Add(item);
                }
            }));

            List<PatternResultItem> items = new List<PatternResultItem>();
            foreach (var kv in patternResults)
            {
                var patternResult = kv.Value;
                items.Add(PatternResultItemManager.GetPatternResultItem(_SubSysInfo, patternResult));
            }

            _CsvManager.SaveCsv(_SubSysInfo, items, eSaveDataType.PatternResult);
        }
        private void CalendarChanged(DateTime dateTime)
        {
            LoadCsv(dateTime);
        }
        private void LoadCsv(DateTime dateTime)
        {
            try
            {
                // The list is cleared before loading, so a null result or a logged failure leaves
                // it empty.
                PatternResultItems?.Clear();

                List<PatternResultItem> newItems = _CsvManager.LoadCsv<PatternResultItem>(_SubSysInfo, dateTime, eSaveDataType.PatternResult);
                if (newItems != null)
                {
                    foreach (var item in newItems)
                    {
                        PatternResultItems.Add(item);
                    }
                }
            }
            catch(Exception ex)
            {
                _Logger.FuncE(ex.Message, nameof(LoadCsv));
            }
            
        }
        #endregion
    }
}
