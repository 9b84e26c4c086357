/*
 * Shows a toast by raising OnShow with the message, then raises OnHide once a 3-second one-shot
 * timer elapses. A new message before the timer fires restarts the countdown, so the toast hides 3
 * seconds after the latest message. The timer is created lazily on the first ShowToast.
 */
namespace MelbeVio.Client.Services
{
    using System;
    using System.Timers;

    public class ToastService : IDisposable
    {
        public event Action<string> OnShow;
        public event Action OnHide;
        private System.Timers.Timer Countdown;
        private bool _disposedValue;

        public void ShowToast(string message)
        {
            OnShow?.Invoke(message);

            StartCountdown();
        }

        private void StartCountdown()
        {
            SetCountdown();

            // Stopping and restarting resets the full interval, so shows at 0 s and 2 s hide at 5
            // s.
            if (Countdown.Enabled)
            {
                Countdown.Stop();
                Countdown.Start();
            }
            else
            {
                Countdown.Start();
            }
        }

        private void SetCountdown()
        {
            if (Countdown == null)
            {
                Countdown = new System.Timers.Timer(3000); // set up to 3 sec
                Countdown.Elapsed += HideToast;
                // Fires once per Start rather than repeatedly.
                Countdown.AutoReset = false;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so OnHide handlers run off
        /// the UI context.
        /// </summary>
        private void HideToast(Object source, ElapsedEventArgs args)
        {
            OnHide?.Invoke();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Countdown stays null if no toast was ever shown.
                    Countdown?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
