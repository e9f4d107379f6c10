/*
 * Calls VegasQuake's static methods directly on timelines built in frames, then checks where
 * keyframes land, what motion they carry, how bus envelopes change and how selections are counted.
 * Timeline writes VegasQuake's static fields and DialogTests sets Script.File, so the assembly
 * attribute turns off parallel runs, which would overwrite them between tests.
 */
using System;
using System.Linq;
using Sony.Vegas;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VegasQuake.Tests
{
	public class QuakeTests
	{
		internal static QuakeMode Explosion = new QuakeMode("Explosion", "Explosion");

		/// <summary>
		/// A timeline in frames with one video bus, set as the add-in's own, as its constructor sets it.
		/// </summary>
		internal static Vegas Timeline(long start, long length, params Track[] tracks)
		{
			Vegas vegas = new Vegas();
			vegas.SelectionStart = Timecode.FromFrames(start);
			vegas.SelectionLength = Timecode.FromFrames(length);
			vegas.Project.Tracks.AddRange(tracks);
			vegas.Project.BusTracks.Add(new BusTrack(MediaType.Video));
			// Quake is called without the constructor, so these statics must be set before every
			// run.
			VegasQuake.vegasObject = vegas;
			VegasQuake.oneFrame = Timecode.FromFrames(1);
			VegasQuake.zeroTimecode = new Timecode(0.0);
			return vegas;
		}

		/// <summary>A video track with events given as start and length pairs in frames.</summary>
		internal static Track VideoTrack(bool selected, params long[] frames)
		{
			Track track = new Track(MediaType.Video);
			track.Selected = selected;
			// The numbers are read in pairs, and an odd count throws at frames[i + 1].
			for (int i = 0; i < frames.Length; i += 2)
			{
				track.Events.Add(new VideoEvent(Timecode.FromFrames(frames[i]), Timecode.FromFrames(frames[i + 1])));
			}
			return track;
		}

		internal static VideoMotionKeyframe[] Keyframes(Track track, int eventIndex)
		{
			return ((VideoEvent)track.Events[eventIndex]).VideoMotion.Keyframes.ToArray();
		}

		static long[] Frames(VideoMotionKeyframe[] keyframes)
		{
			// FrameCount floors milliseconds divided by 40, so positions compare as whole frames.
			return keyframes.Select(k => k.Position.FrameCount).ToArray();
		}

		[Fact]
		public void ShakesTheSelectedTrackFrameByFrameAndLeavesTheOthers()
		{
			Track selected = VideoTrack(true, 0, 100);
			Track other = VideoTrack(false, 0, 100);
			Timeline(10, 40, selected, other);

			VegasQuake.Quake(10, false, new QuakeMode("Continous tremor", "ContinousTremor"), false, 4, false, 500, false);

			VideoMotionKeyframe[] keyframes = Keyframes(selected, 0);
			// With the selection at frames 10 to 50, keyframes sit at 0 and 9 before it and at
			// each frame from 10 through 50, 41 of them.
			Assert.Equal(new long[] { 0, 9 }.Concat(Enumerable.Range(10, 41).Select(f => (long)f)), Frames(keyframes));
			Assert.All(keyframes, k => Assert.Equal(VideoKeyframeType.Hold, k.Type));
			// Amount 10 keeps each offset within 5 either way.
			Assert.All(keyframes, k => Assert.InRange(k.Offset.X, -5f, 5f));
			Assert.All(keyframes, k => Assert.InRange(k.Offset.Y, -5f, 5f));
			Assert.Contains(keyframes, k => k.Offset.X != 0f || k.Offset.Y != 0f);
			// The keyframe at the selection end brings offset and rotation back to rest.
			VideoMotionKeyframe last = keyframes.Last();
			Assert.Equal(0f, last.Offset.X);
			Assert.Equal(0f, last.Offset.Y);
			Assert.Equal(0.0, last.Rotation, 9);
			Assert.Empty(Keyframes(other, 0));
		}

		[Fact]
		public void ShakesEachCutOfAnEventAndLinkedTracksAlike()
		{
			// Cut on its left, inside the selection, cut on its right; the second track spans it.
			Track cut = VideoTrack(true, 0, 20, 25, 10, 45, 20);
			Track spanning = VideoTrack(true, 0, 100);
			Timeline(10, 40, cut, spanning);

			VegasQuake.Quake(10, true, Explosion, false, 4, false, 500, false);

			// Positions are relative to each event. The event at 25 lies wholly inside the
			// selection and gets 0 to 10 (frames 25 to 35). The event at 45 gets 0 to 5 (frames 45
			// to 50). Only the first event has lead-in keyframes.
			Assert.Equal(new long[] { 0, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 }, Frames(Keyframes(cut, 0)));
			Assert.Equal(Enumerable.Range(0, 11).Select(f => (long)f), Frames(Keyframes(cut, 1)));
			Assert.Equal(Enumerable.Range(0, 6).Select(f => (long)f), Frames(Keyframes(cut, 2)));

			VideoMotionKeyframe[] spanned = Keyframes(spanning, 0);
			for (int e = 0; e < 3; e++)
			{
				VideoMotionKeyframe[] keyframes = Keyframes(cut, e);
				long eventStart = cut.Events[e].Start.FrameCount;
				// The shaken frames, without the lead-in keyframes and the closing one.
				foreach (VideoMotionKeyframe keyframe in keyframes.Take(keyframes.Length - 1).Where(k => k.Position.FrameCount + eventStart >= 10))
				{
					// With linked tracks, each shaken timeline frame of a cut equals the spanning
					// track's keyframe at that frame.
					VideoMotionKeyframe twin = spanned.Single(k => k.Position.FrameCount == keyframe.Position.FrameCount + eventStart);
					Assert.Equal(twin.Offset.X, keyframe.Offset.X);
					Assert.Equal(twin.Offset.Y, keyframe.Offset.Y);
					Assert.Equal(twin.Rotation, keyframe.Rotation);
				}
			}
		}

		[Fact]
		public void PumpScalesAndDoesNotMoveAndTheClosingKeyframeReturnsToRest()
		{
			Track track = VideoTrack(true, 0, 100);
			Timeline(10, 40, track);

			VegasQuake.Quake(10, false, new QuakeMode("Pump", "Pump"), false, 4, false, 500, false);

			VideoMotionKeyframe[] keyframes = Keyframes(track, 0);
			Assert.All(keyframes, k => Assert.Equal(0f, k.Offset.X));
			Assert.All(keyframes, k => Assert.Equal(0f, k.Offset.Y));
			Assert.All(keyframes, k => Assert.Equal(0.0, k.Rotation));
			// The frame before the end is scaled down, and the closing keyframe returns the scale
			// to 1 within 5 decimals.
			Assert.True(keyframes[keyframes.Length - 2].Scale.X < 1f);
			Assert.Equal(1f, keyframes.Last().Scale.X, 5);
			Assert.Equal(1f, keyframes.Last().Scale.Y, 5);
		}

		[Theory]
		[InlineData("Explosion", 30, 0.5f)]
		[InlineData("ReversedExplosion", 30, 0.5f)]
		[InlineData("ContinousTremor", 30, 1f)]
		[InlineData("EaseInEaseOut", 15, 0.5f)]
		[InlineData("EaseInEaseOut", 45, 0.5f)]
		[InlineData("EaseInEaseOut", 61, 0f)]
		[InlineData("Pump", 30, 0.5f)]
		[InlineData("Unknown", 30, 1f)]
		public void GetFactorFollowsTheMode(string shortName, long frame, float factor)
		{
			// The selection runs from 0 to 60 with no tracks. Frame 30 is its middle, 15 and 45
			// its quarters, and 61 lies just past its end. An unknown mode gives 1.
			Timeline(0, 60);
			Assert.Equal(factor, VegasQuake.GetFactor(frame, new QuakeMode(shortName, shortName)), 5);
		}

		[Fact]
		public void NewBusEnvelopesRiseToTheValueInsideTheSelection()
		{
			Vegas vegas = Timeline(10, 40);

			VegasQuake.Quake(10, false, Explosion, true, 4, true, 500, false);

			Envelope[] envelopes = vegas.Project.BusTracks[0].Envelopes.ToArray();
			Assert.Equal(new[] { EnvelopeType.Supersampling, EnvelopeType.MotionBlur }, envelopes.Select(e => e.Type).ToArray());
			// Each new envelope rises from 0 at frame 10 to the value and falls back to 0 at frame
			// 50. The motion-blur value of 500 shows up as 0.5.
			Assert.Equal(new[] { 0.0, 4.0, 4.0, 0.0 }, envelopes[0].Points.Select(p => p.Y));
			Assert.Equal(new[] { 0.0, 0.5, 0.5, 0.0 }, envelopes[1].Points.Select(p => p.Y));
			Assert.Equal(Timecode.FromFrames(10), envelopes[0].Points[0].X);
			Assert.Equal(Timecode.FromFrames(50), envelopes[0].Points[3].X);
		}

		[Fact]
		public void ExistingBusEnvelopesKeepTheirEdgesAndOuterPoints()
		{
			Vegas vegas = Timeline(10, 40);
			foreach (EnvelopeType type in new[] { EnvelopeType.Supersampling, EnvelopeType.MotionBlur })
			{
				Envelope envelope = new Envelope(type);
				envelope.Points.Add(new EnvelopePoint(new Timecode(0.0), 2.0));
				envelope.Points.Add(new EnvelopePoint(Timecode.FromFrames(20), 9.0));
				envelope.Points.Add(new EnvelopePoint(Timecode.FromFrames(100), 6.0));
				vegas.Project.BusTracks[0].Envelopes.Add(envelope);
			}

			VegasQuake.Quake(10, false, Explosion, true, 4, true, 500, false);

			Envelope[] envelopes = vegas.Project.BusTracks[0].Envelopes.ToArray();
			// Envelopes of a matching type are reused, not added again. The point at frame 20,
			// inside the selection, is gone, while the outer points at 0 and at frame 100 stay.
			Assert.Equal(2, envelopes.Length);
			// Before the run, frame 10 lies halfway from 2 to 9, frame 50 three eighths of the way from 9 to 6.
			Assert.Equal(new[] { 2.0, 5.5, 4.0, 4.0, 7.875, 6.0 }, envelopes[0].Points.Select(p => Math.Round(p.Y, 6)));
			Assert.Equal(new[] { 2.0, 5.5, 0.5, 0.5, 7.875, 6.0 }, envelopes[1].Points.Select(p => Math.Round(p.Y, 6)));
		}

		[Fact]
		public void SelectionCountsOnlyOverlapsOnSelectedVideoTracks()
		{
			// Touching the selection start, overlapping it by one frame at each edge, touching its end.
			Track selected = VideoTrack(true, 0, 10, 9, 2, 49, 2, 50, 10);
			Track other = VideoTrack(false, 20, 10);
			Timeline(10, 40, selected, other, VideoTrack(true));

			// Events 0+10 and 50+10 only touch the edges and do not count, while 9+2 and 49+2 each
			// overlap by a frame. The unselected track's event is ignored, giving 2.
			Assert.Equal(2L, VegasQuake.SelectionEvents(Timecode.FromFrames(10), Timecode.FromFrames(50), MediaType.Video));
			// The selected track with no events still counts as a selected video track.
			Assert.Equal(2, VegasQuake.GetSelectedVideoTracksCount());
		}
	}
}
