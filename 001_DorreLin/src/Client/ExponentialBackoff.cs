using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DorreLin.Client
{
    /// <summary>
    /// Waits longer on each retry, doubling from the first delay up to the maximum delay. Past the
    /// maximum number of retries Delay throws, so the caller takes its reconnect path. A pause
    /// longer than the reset time since the last Delay starts the count again.
    /// </summary>
    public class ExponentialBackoff
    {
        private readonly int maxRetries;
        private readonly int delayMilliseconds;
        private readonly int maxDelayMilliseconds;
        private readonly int resetTimeMilliseconds;
        private int retries;
        private int pow = 1;
        private readonly Stopwatch sinceLastDelay = new Stopwatch();

        public ExponentialBackoff(int maxRetries, int delayMilliseconds, int maxDelayMilliseconds, int resetTimeMilliseconds)
        {
            this.maxRetries = maxRetries;
            this.delayMilliseconds = delayMilliseconds;
            this.maxDelayMilliseconds = maxDelayMilliseconds;
            this.resetTimeMilliseconds = resetTimeMilliseconds;
        }

        public Task Delay()
        {
            if (sinceLastDelay.IsRunning && sinceLastDelay.ElapsedMilliseconds > resetTimeMilliseconds)
                Reset();

            if (retries == maxRetries)
                throw new TimeoutException("Max retry attempts exceeded.");

            retries++;
            int delay = Math.Min(delayMilliseconds * pow, maxDelayMilliseconds);
            if (delay < maxDelayMilliseconds)
                pow <<= 1;
            sinceLastDelay.Restart();
            return Task.Delay(delay);
        }

        public void Reset()
        {
            retries = 0;
            pow = 1;
            sinceLastDelay.Reset();
        }
    }
}
