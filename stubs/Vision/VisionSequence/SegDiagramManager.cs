// Stand-in for the program's sequence diagram window (VisionSequence.SegDiagramManager), a plain
// window: the sequence's name and run state, and Start and Stop buttons that run it with the
// parameters it was shown with.
using System;
using System.Windows;
using System.Windows.Controls;
using Aurora.Api;
using VisionCommon;

namespace VisionSequence
{
    public static class SegDiagramManager
    {
        public static Window SeqDiagram { get; private set; }

        public static void Show(string seqName, SeqParamsBase seqParams)
        {
            ISequence seq = VisionEnv.AuroraEnv.SequenceEntry[seqName];
            var state = new TextBlock { Text = seq.RunState.ToString(), Margin = new Thickness(4) };
            EventHandler<(string SeqName, SequenceRunState RunState)> onRunState =
                (s, e) => state.Dispatcher.BeginInvoke(new Action(() => state.Text = e.RunState.ToString()));
            seq.RunStateChanged += onRunState;

            var start = new Button { Content = "Start", Margin = new Thickness(4) };
            start.Click += (s, e) => seq.Start(seqParams, null, false);
            var stop = new Button { Content = "Stop", Margin = new Thickness(4) };
            stop.Click += (s, e) => seq.Stop();

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = $"{seqName} ({seqParams.SeqMode})", Margin = new Thickness(4) });
            panel.Children.Add(state);
            panel.Children.Add(start);
            panel.Children.Add(stop);
            SeqDiagram = new Window { Title = seqName, Content = panel, Width = 300, SizeToContent = SizeToContent.Height };
            SeqDiagram.Closed += (s, e) => seq.RunStateChanged -= onRunState;
            SeqDiagram.Show();
        }
    }
}
