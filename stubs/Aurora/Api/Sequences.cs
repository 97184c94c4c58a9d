// Stand-in for the host program's sequence API: the interface every sequence offers, its run
// states and result, and the registry (SequenceEntry) that finds a sequence by key.
using System;
using System.Collections.Concurrent;

namespace Aurora.Api
{
    public enum SequenceRunState
    {
        Idle,
        Running,
        Completed,
        Stopped
    }

    public class SequenceActionResult
    {
        public SequenceActionResult(object param)
        {
            Param = param;
        }

        public object Param { get; }
    }

    public interface ISequence
    {
        string Name { get; }
        SequenceRunState RunState { get; }
        event EventHandler<(string SeqName, SequenceRunState RunState)> RunStateChanged;
        void Start(object param, Action<SequenceActionResult> onCompleted, bool isRethrow);
        void Stop();
        void EmergencyStop();
    }

    public class SequenceEntry
    {
        readonly ConcurrentDictionary<string, ISequence> _sequences = new ConcurrentDictionary<string, ISequence>();

        public ISequence this[string key]
        {
            get => _sequences.TryGetValue(key, out var seq) ? seq : null;
            set => _sequences[key] = value;
        }
    }
}
