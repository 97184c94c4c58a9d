/*
 * Routes Force OK requests to a window, with one subscription per FOV. Register subscribes each
 * FOV from the recipe to PATTERN_FORCE_OK_REQUEST messages sent from that FOV's key. Each message
 * is handled on a pool thread that, under a shared static lock, shows ForceOkWindow and waits for
 * it. It then writes the chosen PatternResult back into the request's ForceOkReqParam and sets
 * IsDone.
 */
using Aurora.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VisionCommon;
using VisionSequence.Pattern;

namespace VisionUI.Pattern
{
    public class ForceOkHandlerFactory
    {
        private static Logger _logger = new Logger(typeof(ForceOkHandlerFactory).Name);

        public static void Register()
        {
            try
            {
                foreach(FovInfo item in VisionRecipeManager.GetFovInfos())
                {
                    ForceOkHandler.SetHandler(item);
                }
            }
            catch(Exception ex)
            {
                // An exception ends the loop, so the FOVs after the failing one stay without a
                // handler.
                _logger.FuncE(ex.Message);
            }
        }
    }

    public static class ForceOkHandler
    {
        private static object _lock = new object();
        private static Logger _logger = new Logger(typeof(ForceOkHandler).Name);
        static Dictionary<FovInfo, IDisposable> _forceOkHandlers = new Dictionary<FovInfo, IDisposable>();

        public static void SetHandler(FovInfo fovInfo)
        {
            lock(_lock)
            {
                // A FOV that already has a handler is skipped, so calling Register again does not
                // add a second subscription.
                if(!_forceOkHandlers.ContainsKey(fovInfo))
                {
                    _forceOkHandlers.Add(fovInfo, CreateHandler(fovInfo));
                }
            }
        }

        private static IDisposable CreateHandler(FovInfo fovInfo)
        {
            return VisionEnv.AuroraEnv.EventObservable
                .AsObservable(VisionEventId.PATTERN_FORCE_OK_REQUEST)
                .Where(x => x.From == fovInfo.GetKey())
                .Subscribe((em) => DoEvent(em));
        }

        private static void DoEvent(EventMessage em)
        { 
            _logger.FuncI();
            // Show blocks until the window closes, so it runs on a pool thread. The lock lets only
            // one request show a window at a time, and SetHandler waits while one is open.
            Task.Run(() => {
                lock (_lock)
                {
                    ForceOkReqParam param = (em.Param as ForceOkReqParam);
                    param.PatternResult = ForceOkWindow.Show(param.FovInfo, param.PatternIndex, param.FindImage, param.PatternResult);
                    param.IsDone = true;
                }
            });
        }
    }
}
