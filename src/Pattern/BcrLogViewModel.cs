/*
 * Holds the BCR results of one subsystem for the selected day, read from the saved CSV and
 * extended with live results. Setting SelectedDate always triggers LoadCsv, which clears and
 * refills BcrResultItems. UPDATE_BCR_RESULT events sent from this subsystem's key are appended
 * through the UI dispatcher, and only while today is the selected date.
 */
using Aurora.Api;
using Aurora.View;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using VisionCommon;
using VisionCommonUI;
using VisionSequence;
using VisionSequence.Grab;

namespace VisionUI.Pattern
{
    public class BcrLogViewModel : NotifyPropertyChangedBase
    {
        private ObservableCollection<BcrResultItem> bcrResultItems;
        private Aurora.Api.Logger _Logger = new Logger(nameof(BcrLogViewModel));
        private CsvManager _CsvManager = new CsvManager();
        private string displayName;
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;
        private DateTime selectedDate;

        public ObservableCollection<BcrResultItem> BcrResultItems
        {
            get => this.bcrResultItems;
            set => this.SetProperty(ref this.bcrResultItems, value, () => this.BcrResultItems);
        }

        public string DisplayName
        {
            get => this.displayName;
            set => this.SetProperty(ref this.displayName, value, () => this.DisplayName);
        }

        public DateTime SelectedDate
        {
            get => this.selectedDate;
            set
            {
                // CalendarChanged runs on every assignment, whatever SetProperty decides, so
                // assigning the same date again still reloads the list.
                this.SetProperty(ref this.selectedDate, value, () => this.SelectedDate);
                this.CalendarChanged(value);
            }
        }

        public BcrLogViewModel(SubSysInfo subSysInfo)
        {
            this._SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(_SubSysInfo);

            // Uses the camera of the first FOV recipe, so the subsystem needs at least one FOV.
            // For a subsystem named Sub1 whose first camera id is 3, this gives "Sub1 3".
            DisplayName = _SubSysInfo.SubSysName + " " + _SubSysRecipe.FovRecipes[0].CamRecipe.CamId.ToString();

            // The collection must exist before SelectedDate is assigned on the next line, because
            // that assignment loads the CSV into it.
            BcrResultItems = new ObservableCollection<BcrResultItem>();
            SelectedDate = DateTime.Now.Date;

            this.SetObservable();
        }

        private void SetObservable()
        {
            VisionEnv.AuroraEnv.EventObservable
                .AsObservable(VisionEventId.UPDATE_BCR_RESULT)
                .Where(x => x.From == this._SubSysInfo.GetKey())
                .Subscribe((patternResult) => this.UpdateBcrResult(patternResult));
        }

        
        /// <summary>
        /// Events arrive on the publisher's thread. The add is posted to the UI dispatcher because
        /// the DataGrid is bound to this collection. Live results are today's, so they are appended
        /// only while today is selected.
        /// </summary>
        public void UpdateBcrResult(EventMessage msg)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The check runs when the dispatcher executes the add, so it uses the date
                // selected at that moment, not when the event arrived.
                if (SelectedDate == DateTime.Now.Date)
                    BcrResultItems.Add(BcrResultItemManager.GetBcrResultItem(_SubSysInfo, msg.Param as PatternResult));
            }));
        }

        private void CalendarChanged(DateTime dateTime)
        {
            this.LoadCsv(dateTime);
        }

        private void LoadCsv(DateTime dateTime)
        {
            try
            {
                // A null result leaves the list empty. An exception is only logged and leaves
                // whatever rows were added before it.
                BcrResultItems?.Clear();

                var results = _CsvManager.LoadCsv<BcrResultItem>(_SubSysInfo, dateTime, eSaveDataType.BCR);
                if (results != null)
                {
                    foreach (var bcrResultItem in results) { this.BcrResultItems.Add(bcrResultItem); }
                }
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }
        }
    }
}
