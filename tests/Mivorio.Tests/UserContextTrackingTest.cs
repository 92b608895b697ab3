/*
 * Checks that changes made to a TrackableUserContext inside a TrackerLock are handed to
 * ContextChanged as a tracker. When that tracker is applied to a fresh context, either directly or
 * after a protobuf round trip, it rebuilds the same state. The changed fields cover a BigInteger
 * larger than 64 bits, a UTC DateTime, a string, a new dictionary entry and a nested object field.
 */
using System;
using System.IO;
using System.Numerics;
using Domain;
using Xunit;

namespace Mivorio.Tests
{
    public class UserContextTrackingTest
    {
        /// <summary>
        /// The handler is attached before the lock and keeps the last tracker passed to it, so a
        /// null return means the event never fired.
        /// </summary>
        private static TrackableUserContextTracker ChangeUnderLock(TrackableUserContext context)
        {
            TrackableUserContextTracker raised = null;
            context.ContextChanged += (version, tracker, reason, tag) => raised = tracker;
            using (new TrackableUserContext.TrackerLock(context, UserContextChangeReason.IncGoldByGm))
            {
                // This 30-digit value is far beyond the range of long, so a truncated integer
                // would show up as a mismatch.
                context.User.Gold = BigInteger.Parse("123456789012345678901234567890");
                context.User.LastLoginTime = new DateTime(2026, 12, 13, 10, 20, 30, DateTimeKind.Utc);
                context.User.UserName = "mayor";
                context.PlaySites.Add(3, new UcPlaySite { DataId = 301, IsUnlocked = true });
                context.TimeQuestMission1.GoalGold = 777;
            }
            return raised;
        }

        /// <summary>
        /// Each context gets its own empty tracker, so a copy starts with no changes of its own.
        /// </summary>
        private static TrackableUserContext NewContext()
        {
            return new TrackableUserContext { Tracker = new TrackableUserContextTracker() };
        }

        /// <summary>
        /// DateTime equality ignores Kind, so Kind is compared separately to catch a UTC time that
        /// comes back as Local or Unspecified.
        /// </summary>
        private static void AssertSameState(TrackableUserContext expected, TrackableUserContext actual)
        {
            Assert.Equal(expected.User.Gold, actual.User.Gold);
            Assert.Equal(expected.User.LastLoginTime, actual.User.LastLoginTime);
            Assert.Equal(expected.User.LastLoginTime.Kind, actual.User.LastLoginTime.Kind);
            Assert.Equal(expected.User.UserName, actual.User.UserName);
            Assert.Equal(expected.PlaySites[3].DataId, actual.PlaySites[3].DataId);
            Assert.True(actual.PlaySites[3].IsUnlocked);
            Assert.Equal(expected.TimeQuestMission1.GoalGold, actual.TimeQuestMission1.GoalGold);
        }

        [Fact]
        public void ChangeUnderLockRaisesTrackerThatMakesSecondContextEqual()
        {
            var context = NewContext();
            var tracker = ChangeUnderLock(context);

            Assert.NotNull(tracker);
            // After the lock ends, the context's own tracker has no pending change, while the
            // raised tracker still holds it.
            Assert.False(context.Tracker.HasChange);
            var copy = NewContext();
            tracker.ApplyTo(copy);
            AssertSameState(context, copy);
        }

        [Fact]
        public void TrackerSurvivesProtobufRoundTrip()
        {
            var context = NewContext();
            var tracker = ChangeUnderLock(context);

            var model = new DomainProtobufSerializer();
            var stream = new MemoryStream();
            model.Serialize(stream, tracker);
            // The stream is rewound to 0 so that Deserialize reads the bytes just written rather
            // than starting at the end.
            stream.Position = 0;
            var received = (TrackableUserContextTracker)model.Deserialize(stream, null, typeof(TrackableUserContextTracker));

            var copy = NewContext();
            received.ApplyTo(copy);
            AssertSameState(context, copy);
        }
    }
}
