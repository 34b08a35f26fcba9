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
            var backoff = new ExponentialBackoff(3, 40, 100, 10000);
            var clock = Stopwatch.StartNew();
            await backoff.Delay();
            await backoff.Delay();
            await backoff.Delay();
            // 40 + 80 + 100 (not 160): doubling, capped at the maximum.
            Assert.InRange(clock.ElapsedMilliseconds, 210, 400);
            Assert.IsType<TimeoutException>(Record.Exception(() => { backoff.Delay(); }));

            backoff.Reset();
            clock.Restart();
            await backoff.Delay();
            Assert.InRange(clock.ElapsedMilliseconds, 30, 75);
        }

        [Fact]
        public async Task BackoffStartsAgainAfterAQuietSpell()
        {
            var backoff = new ExponentialBackoff(1, 1, 1, 100);
            await backoff.Delay();
            Assert.IsType<TimeoutException>(Record.Exception(() => { backoff.Delay(); }));
            await Task.Delay(150);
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
