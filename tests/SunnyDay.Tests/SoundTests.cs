/*
 * Checks the sound class that plays a song together with a tab-separated label file and raises
 * callbacks as playback passes each label. PlayTo subscribes to the three callbacks and calls
 * Update until the position reaches a target, returning the fired events as strings in order.
 * Scrubbing, pausing, stopping and playing past the end run in sequence on one instance, so each
 * step depends on the state the steps before it leave.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace SunnyDay.Tests
{
    public class SoundTests
    {
        static readonly string Song = Path.Combine(AppContext.BaseDirectory, "Content/Sound/03 - Vib Ribbon - Vib Ribbon OST - Sunny Day.mp3");

        /// <summary>
        /// Writes the label text to a new temporary file and returns its path, because the
        /// constructor takes a file path.
        /// </summary>
        static string Labels(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// Updates the song until it has played to the given time, and lists the events fired.
        /// </summary>
        static List<string> PlayTo(AnnotatedSound.AnnotatedSound sound, uint untilMS)
        {
            List<string> fired = new List<string>();
            AnnotatedSound.AnnotatedSound.Event Record(string kind)
            {
                return (time, name, attributes) => fired.Add(kind + name + "@" + time + (attributes == null ? "" : ":" + string.Join(",", attributes)));
            }
            sound.onEvent += Record("");
            sound.onBeginEvent += Record("+");
            sound.onEndEvent += Record("-");
            while (sound.Position < untilMS)
            {
                sound.Update();
                Thread.Sleep(5);
            }
            // One more Update after the loop catches labels passed between the last update and the
            // target time.
            sound.Update();
            return fired;
        }

        [Fact]
        public void EventsFireInTimeOrderAndAgainAfterAScrubBack()
        {
            // Each line holds start, end and name, with optional key=value pairs after a colon.
            // Equal start and end give a single event; unequal ones give a begin and an end. The
            // lines need not be in time order.
            string labels = Labels("0.3\t0.3\tB\n0.1\t0.1\tA:k=1\n0.2\t0.4\tR:x=2;y=3\n");
            // the label times read the same where the locale writes a decimal comma
            CultureInfo culture = CultureInfo.CurrentCulture;
            AnnotatedSound.AnnotatedSound sound;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                sound = new AnnotatedSound.AnnotatedSound(Song, labels);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(120, (int)sound.Duration.TotalSeconds);
            sound.Play(true);
            string[] all = { "A@0.1:[k, 1]", "+R@0.2:[x, 2],[y, 3]", "B@0.3", "-R@0.4:[x, 2],[y, 3]" };
            Assert.Equal(all, PlayTo(sound, 450));

            sound.ScrubToTime(0.0f);
            Assert.Equal(all, PlayTo(sound, 450));

            // From 0.35 only R's end at 0.4 lies ahead, so its begin at 0.2 does not fire again.
            sound.ScrubToTime(0.35f);
            Assert.Equal(new[] { "-R@0.4:[x, 2],[y, 3]" }, PlayTo(sound, 450));

            sound.Pause();
            uint paused = sound.Position;
            Thread.Sleep(50);
            Assert.Equal(paused, sound.Position);
            sound.Resume();
            sound.Stop();
            Assert.Equal(0u, sound.Position);
            // with no channel left, pausing and resuming do nothing
            sound.Pause();
            sound.Resume();

            // a song played out is seen to end at the next Update, and reads 0 from then on
            sound.Play(true);
            sound.ScrubToTime(1000.0f);
            Thread.Sleep(20);
            // Until Update sees the end, Position reads the full length in milliseconds.
            Assert.Equal(sound.DurationMS, sound.Position);
            sound.Update();
            Assert.Equal(0u, sound.Position);
        }

        [Fact]
        public void BadLabelsAndMissingSongsThrow()
        {
            // A line with only two fields has no name and throws rather than being skipped.
            Assert.Throws<IndexOutOfRangeException>(() => new AnnotatedSound.AnnotatedSound(Song, Labels("0.5\t0.5\n")));
            Assert.Throws<FileLoadException>(() => new AnnotatedSound.AnnotatedSound("no such song.mp3", Labels("")));
        }
    }
}
