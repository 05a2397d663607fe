/*
 * Gives each controller one reusable timer, created disarmed. StartCheckingTimer arms it for a
 * number of seconds, StopCheckingTimer disarms it, and when it fires the subclass's
 * CheckOnTimeExpiry decides what has timed out.
 */
using System.Threading;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    public abstract class TimeoutAction
    {
        private readonly Timer _timeoutTimer;
        private const int MillisecondsFactor = 1000;

        public const int DataSavingDueTime = 8;
        public const int QuantifyingDueTime = 10;

        protected TimeoutAction()
        {
            _timeoutTimer = new Timer(CheckOnTimeExpiry, this, Timeout.Infinite, Timeout.Infinite);
        }

        protected void StartCheckingTimer(int timeoutSeconds = DataSavingDueTime)
        {
            // A period of 0 fires once; e.g. 10 seconds becomes 10000 ms.
            _timeoutTimer.Change(timeoutSeconds * MillisecondsFactor, 0 );
        }

        protected void StopCheckingTimer()
        {
            _timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        protected abstract void CheckOnTimeExpiry(object state);
    }
}
