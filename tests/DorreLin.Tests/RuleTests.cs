using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DorreLin.Client;
using Xunit;

namespace DorreLin.Tests
{
    /// <summary>
    /// The rules that the polling loops and the status title rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public async Task BackoffWaitsLongerEachTimeUpToItsMaximumThenGivesUpUntilReset()
        {
            var backoff = new ExponentialBackoff(9, 10, 1200, 60000);
            var clock = Stopwatch.StartNew();
            for (int i = 0; i < 9; i++)
                await backoff.Delay();
            // 10, 20, ... 640, then 1200 twice (not 1280 and 2560): 3670 ms, doubling and capped
            // at the maximum; without doubling 90 ms, without the cap 5110 ms.
            Assert.InRange(clock.ElapsedMilliseconds, 3600, 4670);
            Assert.IsType<TimeoutException>(Record.Exception(() => { backoff.Delay(); }));

            backoff.Reset();
            clock.Restart();
            await backoff.Delay();
            // The first delay again, 10 ms, not the maximum of 1200.
            Assert.InRange(clock.ElapsedMilliseconds, 5, 1010);
        }

        [Fact]
        public async Task BackoffStartsAgainAfterAQuietSpell()
        {
            var backoff = new ExponentialBackoff(1, 1, 1, 1000);
            await backoff.Delay();
            Assert.IsType<TimeoutException>(Record.Exception(() => { backoff.Delay(); }));
            await Task.Delay(1200);
            await backoff.Delay();
        }

        [Fact]
        public void StatusStringIdsOneToSeventeenHaveTheirTextsAndOthersNone()
        {
            var lookup = new StatusStringLookup();
            Assert.Equal("", lookup.GetStatusString(0));
            Assert.Equal(Resources.StringResources.IDS_STATUS_ALARM, lookup.GetStatusString(1));
            Assert.Equal(Resources.StringResources.IDS_STATUS_SETUPMODE, lookup.GetStatusString(12));
            Assert.Equal(Resources.StringResources.IDS_STATUS_WAITFORSTART, lookup.GetStatusString(17));
            Assert.Equal("", lookup.GetStatusString(18));
        }
    }
}
