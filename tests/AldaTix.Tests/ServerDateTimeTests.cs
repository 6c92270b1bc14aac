/*
 * Checks that ServerDateTime().ServerTime() returns UTC: it must lie within five seconds of
 * DateTime.UtcNow, before or after.
 */
using System;
using AldaTix.BLL;
using Xunit;

namespace AldaTix.Tests
{
    public class ServerDateTimeTests
    {
        [Fact]
        public void ServerTimeIsTheCurrentUtcTime()
        {
            DateTime serverTime = new ServerDateTime().ServerTime();

            Assert.True((DateTime.UtcNow - serverTime).Duration() < TimeSpan.FromSeconds(5));
        }
    }
}
