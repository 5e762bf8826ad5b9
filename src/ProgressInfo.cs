/*
 * Progress state for data binding. Start, Step and Stop only set private fields, and a
 * DispatcherTimer ticking every 100 ms copies them into Text, Value and Unknown on its dispatcher
 * thread. Start must run before StopWaitAsync, because the timer is created there on first use and
 * reused afterwards.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ObveNor
{
    public class ProgressInfo : DependencyObject
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ProgressInfo), new PropertyMetadata(""));
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(ProgressInfo), new PropertyMetadata(0.0));
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public static readonly DependencyProperty UnknownProperty = DependencyProperty.Register("Unknown", typeof(bool), typeof(ProgressInfo), new PropertyMetadata(false));
        public bool Unknown { get { return (bool)GetValue(UnknownProperty); } set { SetValue(UnknownProperty, value); } }

        private int progressMax = 0;
        private int progressVal = 0;
        private bool progressStop = false;
        private string progressText = null;
        private DispatcherTimer progressTimer = null;

        private void ProgressTick(object sender, EventArgs e)
        {
            if (progressStop)
            {
                progressTimer.Stop();
                Step(1, "");
            }
            Text = progressText;
            if (progressMax > 0)
            {
                Unknown = false;
                // Value is a percentage: for example, step 25 of 200 gives 12.5. A maximum of 0
                // means the total is unknown, so the bar is set to indeterminate instead.
                Value = 100.0 * progressVal / progressMax;
            }
            else Unknown = true;
        }

        public void Start(string text) { Start(0, text); }
        public void Start(int max, string text)
        {
            progressStop = false;
            Step(max, text);
            if (progressTimer == null)
            {
                progressTimer = new DispatcherTimer(DispatcherPriority.Normal);
                progressTimer.Interval = TimeSpan.FromMilliseconds(100);
                progressTimer.Tick += ProgressTick;
            }
            progressTimer.Start();
        }

        public void Step(int val) { progressVal = val; }
        public void Step(string text) { Step(0, text); }
        public void Step(int max, string text)
        {
            progressMax = max;
            progressText = text;
            // Setting a new maximum or text also resets the current step to 0.
            Step(0);
        }

        public void Stop() { progressStop = true; }
        public async Task StopWaitAsync()
        {
            Stop();
            // Polls every 20 ms until a tick has stopped the timer, so the final reset has been
            // shown by the time this returns.
            while (progressTimer.IsEnabled)
            {
                await Task.Delay(20);
            }
        }
    }
}
