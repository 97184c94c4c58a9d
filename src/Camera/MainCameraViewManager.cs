/*
 * Keeps one MainCameraView per display type in a static dictionary, creating each view the first
 * time it is asked for, and offers a locked, lazily created singleton accessor.
 */
using System.Collections.Generic;
using VisionUI;
using VisionCommon;
using System.Windows.Controls;

namespace VisionUI.Camera
{
    public class MainCameraViewManager
    {
        public static MainCameraViewManager Instance
        {
            get
            {
                lock (LockObj)
                {
                    if (_instance == null)
                    { // 인스턴스 확인
                        _instance = new MainCameraViewManager();
                    }
                    return _instance; // 인스턴스 반환
                }
            }
        }

        /// <summary>
        /// Looks the display type up by a linear scan and creates and stores a view on a miss. For
        /// example, the first call for a type builds the view, and later calls return that same
        /// object. The dictionary is not locked here, unlike Instance.
        /// </summary>
        public MainCameraView GetMainCameraView(eDisplayType displayType)
        {

            foreach (KeyValuePair<eDisplayType, MainCameraView> item in _MainCameraViews)
            {
                if (item.Key == displayType)
                {
                    return item.Value;
                }
            }

            _MainCameraViews[displayType] = new MainCameraView(displayType);
            return _MainCameraViews[displayType];
        }

        /// <summary>
        /// The constructor is public and overwrites _instance, so a directly built manager becomes
        /// the one Instance returns. The views are static, so every manager sees the same ones.
        /// </summary>
        public MainCameraViewManager()
        {
            _instance = this;
        }
        /// <summary>
        /// Only drops the view from the dictionary; the next GetMainCameraView call for that type
        /// builds a fresh view.
        /// </summary>
        public void DisposeMainCameraView(eDisplayType displayType)
        {
            if (_MainCameraViews.ContainsKey(displayType))
            {
                _MainCameraViews.Remove(displayType);
            }
        }

        static private Dictionary<eDisplayType, MainCameraView> _MainCameraViews = new Dictionary<eDisplayType, MainCameraView>();
        static private object LockObj = new object();
        static private MainCameraViewManager _instance = null;
    }
}
