/*
 * Tests typed topic attributes on a fresh project per test. It covers matching by name and type,
 * the fix that turns conflicting types into text, the store-wide fix that gives every topic every
 * definition, copies of values, and the date rules. The date tests run inside InZone, which sets
 * TZ to Europe/Helsinki and clears the cached zone data before and after. Helsinki is UTC+2 in
 * winter and UTC+3 in summer, which explains the hour shifts in the expected values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CaldaRel.Topics;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// The rules under typed topic attributes: type conflicts, definitions across topics, copies of
    /// values, and dates kept in UTC but typed and shown in local time.
    /// </summary>
    public class TopicAttributeTests : FreshProject
    {
        [Fact]
        public void SameNameWithAnotherTypeBecomesText()
        {
            var cost = new TopicAttribute(null, "Cost", 2.5);
            // A null double with the same name still counts as the same type; a text value does
            // not.
            Assert.True(cost.HasEqualNameAndTypeWith(new TopicAttribute(null, "Cost", (double?)null)));
            Assert.False(cost.HasEqualNameAndTypeWith(new TopicAttribute(null, "Cost", "cheap")));

            // Names match ignoring case; a second type turns the value into text and drops the new one.
            var topic = TopicTests.AddTopic("Leak", cost);
            // COST matches Cost ignoring case, and its number type agrees, so nothing changes.
            Assert.Equal(Topic.eAttributeFixResult.kExistsOkAlready, topic.AddAttributeWithTypeFix(new TopicAttribute(null, "COST", 1.0)));
            // A text value for cost conflicts, so the existing attribute becomes Text and its 2.5
            // becomes the current culture's string for 2.5.
            Assert.Equal(Topic.eAttributeFixResult.kConvertToString, topic.AddAttributeWithTypeFix(new TopicAttribute(null, "cost", "cheap")));
            Assert.Equal(new object[] { TopicAttribute.Types.Text, 2.5.ToString() }, new object[] { cost.Type, cost.GetValue() });
        }

        [Fact]
        public void StoreFixGivesEveryTopicEveryDefinitionAndSettlesConflicts()
        {
            var defs = VdcProject.Instance.TopicAttributes;
            defs.Add(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
            var gone = new TopicAttribute(null) { Name = "Gone", Type = TopicAttribute.Types.Text };
            // Marked deleted, this definition stays in the list but never shows up in the merged
            // keys.
            gone.ObjectState |= VdcBaseObject.ObjectStates.Deleted;
            defs.Add(gone);
            var a = TopicTests.AddTopic("A", new TopicAttribute(null, "Cost", 2.5));
            var b = TopicTests.AddTopic("B", new TopicAttribute(null, "Cost", "n/a"), new TopicAttribute(null, "Due", "soon"));
            var c = TopicTests.AddTopic("C", new TopicAttribute(null, "Due", new DateTime(2020, 3, 4)));

            // A date that becomes text reads in local time.
            Dictionary<string, TopicAttribute> merged = null;
            // Due becomes text because b holds "soon"; c's midnight UTC date then reads as 02:00
            // in Helsinki winter time.
            InZone("Europe/Helsinki", () => merged = TopicHelpers.FixTopicAttributesInStore());
            Assert.Equal(new DateTime(2020, 3, 4, 2, 0, 0).ToString(), c.GetTopicAttributeByName("Due").GetValueAsString());
            Assert.Equal(new[] { "Cost", "Due" }, merged.Keys.OrderBy(x => x));
            // Definitions keep their order, and Due, found only on topics, is appended after the
            // deleted Gone.
            Assert.Equal(new[] { "Cost", "Gone", "Due" }, defs.Select(x => x.Name));
            Assert.Equal(TopicAttribute.Types.Text, defs[0].Type);
            // a gets an empty Due, and its Cost of 2.5 is now text in the current culture.
            Assert.Equal(new[] { "Cost=" + 2.5.ToString(), "Due=" }, a.Attributes.Select(x => x.Name + "=" + x.GetValueAsString()));
            Assert.Equal(new[] { "Cost=n/a", "Due=soon" }, b.Attributes.Select(x => x.Name + "=" + x.GetValueAsString()));
            // c keeps its own Due first and gets Cost appended.
            Assert.Equal(new[] { "Due", "Cost" }, c.Attributes.Select(x => x.Name));
            // Cost is text on every topic because b holds "n/a".
            Assert.All(new[] { a, b, c }, t => Assert.Equal(TopicAttribute.Types.Text, t.GetTopicAttributeByName("Cost").Type));
        }

        [Fact]
        public void CopiedValuesStaySeparate()
        {
            var topic = new Topic();
            var source = new TopicAttribute(null, "Due", new DateTime(2020, 3, 4, 0, 0, 0, DateTimeKind.Utc)) { DoubleValue = 1 };
            var copy = new TopicAttribute(topic, "Due", (DateTime?)null);
            // The first copy changes the value and returns true; the second finds the values equal
            // and returns false.
            Assert.True(copy.CopyValueFromIfDifferent(source, false));
            Assert.False(copy.CopyValueFromIfDifferent(source, false));
            // Changing the source afterwards leaves the copy's date and number as they were, so
            // the copy holds values of its own.
            source.DateValue = new DateTime(2021, 1, 1);
            source.DoubleValue = 2;
            Assert.Equal(new object[] { new DateTime(2020, 3, 4), 1.0 }, new object[] { copy.DateValue, copy.DoubleValue });
        }

        /// <summary>Runs the action with the process's local time in the named zone.</summary>
        static void InZone(string zone, Action action)
        {
            // The previous TZ is saved for restoring; if it was unset, setting it back to null
            // removes the variable again.
            string old = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", zone);
            // ClearCachedData drops the cached local zone so that TimeZoneInfo.Local reads TZ
            // again.
            TimeZoneInfo.ClearCachedData();
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", old);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void DatesAreKeptInUtcAndTypedAndShownInLocalTime()
        {
            InZone("Europe/Helsinki", () =>
            {
                var topic = new Topic();
                var due = new TopicAttribute(topic, "Due", (DateTime?)null);
                // 23:30 typed in winter time (UTC+2) is stored as 21:30 UTC.
                Assert.True(due.SetValue(null, "2020-03-04 23:30"));
                Assert.Equal(new DateTime(2020, 3, 4, 21, 30, 0), due.DateValue);
                Assert.Equal(new DateTime(2020, 3, 4, 23, 30, 0), due.DateValueLocal);
                // A date shows as the short date of its local day, with no time.
                Assert.Equal(new DateTime(2020, 3, 4).ToString("d"), due.GetValueAsString());

                // Summer time is UTC+3.
                due.DateValueLocal = new DateTime(2020, 7, 1, 12, 0, 0, DateTimeKind.Local);
                // 12:00 local in summer (UTC+3) is 09:00 UTC.
                Assert.Equal(new DateTime(2020, 7, 1, 9, 0, 0), due.DateValue);
                // An empty string clears the value, and the text then reads as null.
                Assert.True(due.SetValue(null, ""));
                Assert.Null(due.GetValueAsString());

                // Turned into text, a date reads as the user entered it.
                Assert.True(due.SetValue(null, "2024-05-17"));
                topic.Attributes.Add(due);
                // The empty text attribute with the same name conflicts with the date, so the date
                // attribute becomes text.
                Assert.Equal(Topic.eAttributeFixResult.kConvertToString, topic.AddAttributeWithTypeFix(new TopicAttribute(null, "Due", "")));
                // The stored UTC value is shown as the full local time, which gives back midnight,
                // as the date was entered.
                Assert.Equal(new DateTime(2024, 5, 17).ToString(), due.GetValueAsString());

                topic.ModifiedLocal = new DateTime(2020, 1, 1, 1, 0, 0);
                topic.PostedLocal = new DateTime(2020, 1, 1, 1, 0, 0);
                // 01:00 local in winter is 23:00 UTC on the previous day.
                Assert.Equal(new DateTime(2019, 12, 31, 23, 0, 0), topic.Modified);
                Assert.Equal(new DateTime(2019, 12, 31, 23, 0, 0), topic.Posted);

                // A UTC time of unspecified kind, as read from a database, is taken as UTC both ways.
                var stamp = new VdcLocalizableDateTime();
                // The time has unspecified kind; it is kept as 12:00 UTC and shown as 14:00 local.
                stamp.SetFromUtcTime(new DateTime(2020, 3, 4, 12, 0, 0));
                Assert.Equal(new[] { new DateTime(2020, 3, 4, 12, 0, 0), new DateTime(2020, 3, 4, 14, 0, 0) }, new[] { stamp.GetUtcDateTime(), stamp.GetLocalDateTime() });
            });
        }
    }
}
