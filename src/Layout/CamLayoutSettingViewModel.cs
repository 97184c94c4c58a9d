/*
 * View model that shows one camera's activation state and coordinate system type, reads them from
 * the device manager by camera id, and writes the type back to the camera config on save. The
 * constructor looks up the device and its config, and the visibility command rereads both each
 * time the view is shown. Setting IsActivated calls Activate or Deactivate on the device, so the
 * property both reflects and drives the device.
 */
using Aurora.Api;
using Aurora.View;

using System.Runtime.CompilerServices;
using System.Windows.Input;

using VisionCommon;
using VisionCommonUI;

namespace VisionUI.Layout
{
    internal class CamLayoutSettingViewModel : NotifyPropertyChangedBase
    {
        #region Commands
        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_Save { get; }
        #endregion

        #region Properties
        bool _isActivated;
        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                SetProperty(ref _isActivated, value);
                // This runs on every set, even when the value is unchanged, so rereading the
                // status from the device also sends Activate or Deactivate again.
                ActivateDevice(_isActivated);
            }
        }

        eCoordSysType _camCoordSysType;
        public eCoordSysType CamCoordSysType
        {
            get => _camCoordSysType;
            set
            {
                SetProperty(ref _camCoordSysType, value);
            }
        }
        #endregion


        string _camId;
        CameraBase? _camDev;

        /// <summary>
        /// Holds the activation state at construction. When the view is hidden, a camera that was
        /// active then is switched back on if it was turned off here.
        /// </summary>
        bool _initialIsActivated;

        public CamLayoutSettingViewModel(string camId)
        {
            _camId = camId;

            _camDev = VisionEnv.AuroraEnv.DeviceManager[_camId] as CameraBase;
            if (_camDev != null)
            {
                _initialIsActivated = _camDev.IsActivated;
            }

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_Save = new DelegateCommand(Save);

            UpdateRecipe();
            UpdateDeviceStatus();
        }

        void VisibleChanged(object obj)
        {
            var visible = (bool)obj;
            if (visible)
            {
                UpdateRecipe();
                UpdateDeviceStatus();
            }
            else
            {
                if (_initialIsActivated && !IsActivated)
                {
                    IsActivated = true;
                }
            }
        }
        public void UpdateRecipe()
        {
            if (VisionEnv.AuroraEnv.DeviceManager.GetDeviceConfig(_camId) is CamConfig cfg)
            {
                // The stored X rotation in degrees and the Y flip are combined into one
                // eCoordSysType; Save splits it back with GetRotationX and GetFlipY.
                CamCoordSysType = CoordSystem.ToCoordSysType(Angle.CreateWithDegree(cfg.SetupDirection.RotationX), cfg.SetupDirection.FlipY);
            }
        }
        void UpdateDeviceStatus()
        {
            if (_camDev != null)
            {
                IsActivated = _camDev.IsActivated;
            }
        }

        void ActivateDevice(bool activate)
        {
            if (activate)
            {
                _camDev?.Activate();
            }
            else
            {
                _camDev?.Deactivate();
            }
        }
        void Save(object obj)
        {
            var cfg = VisionEnv.AuroraEnv.DeviceManager.GetDeviceConfig(_camId) as CamConfig;

            // RotationX
            var rotationX = CoordSystem.GetRotationX(CamCoordSysType);
            cfg!.SetupDirection.RotationX = (int)rotationX.Degree;

            cfg.SetupDirection.FlipY = CoordSystem.GetFlipY(CamCoordSysType);

            VisionEnv.AuroraEnv.DeviceManager.SaveDeviceConfig(_camId);
            // After saving, the camera is activated whatever its state was before.
            IsActivated = true;

            MessageBoxUtil.ShowMessageBoxOk(VisionCommonUI.Resources.StrTokens.MSG_O_SaveCompleted);
        }
    }
}
