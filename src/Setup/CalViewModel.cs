/*
 * Coordinator for the calibration screen. It receives its child view models from CalView. It
 * starts the calibration sequence when the settings view model raises CalPlanCreated and stops it
 * on CancelSequence. Log events from the sequence become rows in the log view model and records
 * for a CSV file. On completion it passes the results to the last registered parameter view model,
 * reloads all parameter tabs and saves the CSV. The log subscription stays active until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Reactive.Linq;
using Aurora.Api;
using Aurora.View;
using System.ComponentModel;
using VisionCommon;
using VisionCommonUI;
using VisionSequence.Setup;
using VisionSequence;
using System.Runtime.ConstrainedExecution;
using System.Reactive.Concurrency;
using VisionCommonUI.Resources;

namespace VisionUI.Setup
{
    internal class CalViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fetched from the sequence registry in PlanCreated, so it stays null until the first
        /// start and a stop request before that does nothing.
        /// </summary>
        private ISequence _CalSeq;
        private IDisposable _LogDisposable;

        private SubSysInfo _SubSysInfo;
        /// <summary>
        /// CSV records for the current run: cleared when a new plan starts and written out in
        /// OnCompleted after a successful calculation.
        /// </summary>
        private List<CalResultItem> _CalItems;

        public CalSettingViewModel _CalSettingViewModel;
        public CalLogViewModel _CalLogViewModel;
        /// <summary>
        /// Holds the most recently registered parameter view model, and OnCompleted passes
        /// calibration results to it.
        /// </summary>
        public CalParamViewModel _CalParamViewModel;
        public List<CalParamViewModel> _CalParamViewModels = new List<CalParamViewModel>();

        private Logger Log = new Logger("CalViewModel");

        public CalViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;

            _CalItems = new List<CalResultItem>();
            // Log updates come from the sequence through the event bus and are marshalled to the
            // UI thread. Dispose ends the subscription.
            _LogDisposable = VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.CALIBRATION_SUB_SEQ_LOG_UPDATE)
                .Select(msg => msg.Param).ObserveOnDispatcher().Subscribe(x => UpdateLog((PlanItem)x));

        }
        /// <summary>
        /// Ends the log subscription; the menu calls it when it rebuilds its tabs and drops
        /// this view model.
        /// </summary>
        public void Dispose()
        {
            _LogDisposable?.Dispose();
        }
        //-----------------------------------------------------------------------
        public void SetCalSettingViewModel(CalSettingViewModel calSettingViewModel)
        {
            _CalSettingViewModel = calSettingViewModel;
            // CalView calls this on every Init with a fresh settings view model, so the handlers
            // attach to the current instance.
            _CalSettingViewModel.CalPlanCreated += PlanCreated;
            _CalSettingViewModel.CancelSequence += SequenceStop; 
        }

        public void SetCalLogViewModel(CalLogViewModel calLogViewModel)
        {
            _CalLogViewModel = calLogViewModel; 
        }

        public void SetCalParamViewModel(CalParamViewModel calParamViewModel)
        {
            _CalParamViewModel = calParamViewModel;
            _CalParamViewModels.Add(calParamViewModel);
        }

        public void ClearCalParamViewModels()
        {
            // Called by CalView during teardown. _CalParamViewModel keeps its last value until the
            // next registration.
            _CalParamViewModels.Clear();
        }

        //-----------------------------------------------------------------------
        private void UpdateLog(PlanItem item)
        {
            // Log events that arrive before a log view model is registered are dropped, and no CSV
            // record is made for them.
            if (_CalLogViewModel != null)
            {
                // The row is cloned, so the unit conversion does not alter the item carried by the
                // event.
                var tempItem = item.Clone();
                // In micrometre mode, X and Y are parsed as doubles and passed through
                // ConvertUnitMilliToMicro; theta is left unchanged. A non-numeric X or Y makes
                // double.Parse throw.
                if (VisionSettingManager.VisionSetting.CoordUnit  == eCoordUnit.um)
                {
                    tempItem.X = string.Format("{0}", MathUtil.ConvertUnitMilliToMicro(double.Parse(tempItem.X)));
                    tempItem.Y = string.Format("{0}", MathUtil.ConvertUnitMilliToMicro(double.Parse(tempItem.Y)));
                }
                Application.Current.Dispatcher.Invoke(() => _CalLogViewModel.PlanListItems.Add(tempItem));
                // The CSV record is built from the converted row, so the log file uses the same
                // unit as the display.
                UpdateCsvLog(tempItem);
            }
        }

        private void PlanCreated(object sender, CalSeqParams e)
        {
            // The previous run's rows and CSV records are cleared before the new sequence starts.
            _CalLogViewModel.PlanListItems.Clear();
            ClearCsvLog();

            var param = new CalSeqParams()
            {
                SubSysInfo = e.SubSysInfo,
                DisplayType = e.DisplayType,
                PlanItems = e.PlanItems.ToList(),
                CalSetupRecipe = e.CalSetupRecipe
            };

            _CalSeq = VisionEnv.AuroraEnv.SequenceEntry[VisionKeys.CalSeqKey];
            // If no sequence is registered under CalSeqKey, nothing starts and the cleared log
            // stays empty. Otherwise OnCompleted is called when the sequence finishes.
            _CalSeq?.Start(param, OnCompleted, true);
        }

        private void OnCompleted(SequenceActionResult SeqResult)
        {
            // A completion with no result parameter is reported as a stopped sequence.
            if (SeqResult.Param == null)
            {
                MessageBoxUtil.ShowMessageBoxError(string.Format(StrTokens.MSG_E_CalSeqStop));
                return;
            }
            var result = SeqResult.Param as CalCalculateResultParams;

            if (result.Results.Count > 0)
            {
                // Results are applied together with the settings view model's current setup clone.
                _CalParamViewModel.SetCalResult(result.Results, _CalSettingViewModel.CalSetupRecipe);
                // SetCalResult writes every FOV but reloads only its own copies; every FOV's tab
                // reloads, so that its Save does not write the old values back.
                _CalParamViewModels.ForEach(vm => vm.UpdateRecipeFromFile());
                // The CSV is written only when the calculation produced results.
                SaveCsvLog();
            }
            else
            {
                MessageBoxUtil.ShowMessageBoxError(string.Format(StrTokens.MSG_E_CalCalculationStop));
            }
        }

        private void ClearCsvLog()
        {
            _CalItems.Clear();
        }

        private void UpdateCsvLog(PlanItem item)
        {
            _CalItems.Add(CalItemManager.GetCalItem(_SubSysInfo, item));
        }

        private void SaveCsvLog()
        {
            var csv = new CsvManager();
            csv.SaveCsv(_SubSysInfo, _CalItems, eSaveDataType.CalLog);
        }

        private void SequenceStop(object sender, EventArgs e)
        {
            // Without a started sequence there is nothing to stop.
            if (_CalSeq == null) return;
            _CalSeq.EmergencyStop(); 
        }
        private void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
