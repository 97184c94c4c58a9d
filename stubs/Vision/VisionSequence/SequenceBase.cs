// Stand-in for the program's sequence engine (VisionSequence): the base of every simulated
// sequence. Start runs the sequence on a worker thread, reports its run state, calls onCompleted
// with the result and goes back to Idle; Stop and EmergencyStop end it early.
using System;
using System.Threading;
using Aurora.Api;
using VisionCommon;

namespace VisionSequence
{
    public abstract class SequenceBase : ISequence
    {
        readonly Logger _Logger;
        CancellationTokenSource _Cancel;

        protected SequenceBase(string name)
        {
            Name = name;
            _Logger = new Logger(name);
        }

        public string Name { get; }
        public SequenceRunState RunState { get; private set; }
        public event EventHandler<(string SeqName, SequenceRunState RunState)> RunStateChanged;

        public void Start(object param, Action<SequenceActionResult> onCompleted, bool isRethrow)
        {
            if (RunState == SequenceRunState.Running)
            {
                return;
            }
            var cancel = _Cancel = new CancellationTokenSource();
            SetRunState(SequenceRunState.Running);
            new Thread(() =>
            {
                object result = null;
                bool stopped = false;
                try
                {
                    result = Run(param, cancel.Token);
                }
                catch (OperationCanceledException)
                {
                    stopped = true;
                }
                catch (Exception ex)
                {
                    _Logger.E(ex.Message, nameof(Start));
                    stopped = true;
                }
                SetRunState(stopped ? SequenceRunState.Stopped : SequenceRunState.Completed);
                if (!stopped)
                {
                    onCompleted?.Invoke(new SequenceActionResult(result));
                }
                else
                {
                    OnStopped(onCompleted);
                }
                SetRunState(SequenceRunState.Idle);
            }) { IsBackground = true, Name = Name }.Start();
        }

        public void Stop() => _Cancel?.Cancel();

        public void EmergencyStop() => _Cancel?.Cancel();

        /// <summary>The simulated work; returns the result handed to onCompleted.</summary>
        protected abstract object Run(object param, CancellationToken token);

        /// <summary>What a stopped run reports; by default nothing.</summary>
        protected virtual void OnStopped(Action<SequenceActionResult> onCompleted) { }

        protected static void Publish(string from, string eventId, object param) =>
            VisionEnv.AuroraEnv.EventPublisher.Publish(new EventMessage(from, eventId, param));

        void SetRunState(SequenceRunState state)
        {
            RunState = state;
            RunStateChanged?.Invoke(this, (Name, state));
        }
    }
}
