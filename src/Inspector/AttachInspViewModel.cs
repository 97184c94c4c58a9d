/*
 * View model for the attach-inspection container. It holds only the subsystem info and a logger,
 * and it has no bindable properties for NotifyPropertyChanged to report.
 */
using System.ComponentModel;
using Aurora.Api;
using VisionCommon;

namespace VisionUI.Inspector
{
    internal class AttachInspViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Logger Log = new Logger(typeof(AttachInspViewModel).Name);
        private SubSysInfo _SubSysInfo;

        public AttachInspViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
        }
        private void NotifyPropertyChanged(string propName)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
