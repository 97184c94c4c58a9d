/*
 * Highlights the log grid row of the latest center-tuning pass. On construction it subscribes to
 * CENTERTUNING_COMPLETE events from its own subsystem and selects the row that matches the
 * reported count, and Dispose ends the subscription.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VisionCommon;
using VisionCommonUI;
using Aurora.Api;
using System.Reactive.Linq;
using Aurora.Api.Devices;
using VisionSequence.Setup;

namespace VisionUI.Setup
{
    /// <summary>
    /// CenterTuningLogView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CenterTuningLogView : UserControl, IDisposable
    {
        private SubSysInfo _SubSysInfo;
        private SubSysRecipe _SubSysRecipe;
        private IDisposable _EventDisposable;

        public CenterTuningLogView(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            _SubSysRecipe = VisionRecipeManager.GetSubSysRecipe(subSysInfo);

            InitializeComponent();

            SetObservable();

        }

        private void SetObservable()
        {
            // The filter keeps only events published with this subsystem's key, the same key that
            // OnSeqCompleted in the setting view model publishes with.
            _EventDisposable = VisionEnv.AuroraEnv.EventObservable.AsObservable(VisionEventId.CENTERTUNING_COMPLETE)
            .Where(x => x.From == _SubSysInfo.GetKey())
            .Subscribe((EventMessage msg) => ChangeLastRowColor(msg));
        }

        private void ChangeLastRowColor(EventMessage msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The count is one-based and the rows are zero-based, so a count of 3 selects the
                // third row, at index 2.
                int Cnt = (int)msg.Param;
                dataGridCenterTuning.SelectedIndex = Cnt - 1;
            });    
        }

        public void Dispose()
        {
            _EventDisposable?.Dispose();
            _EventDisposable = null;
        }
    }
}
