// A plain stand-in for the Sony.Vegas scripting API of the Vegas video editor, which cannot be had
// here. It holds only what the add-in and the host stand-in call, and keeps real state so the
// add-in's result can be read back. It is not the editor: nothing is rendered.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sony.Vegas
{
	/// <summary>
	/// A time in milliseconds. The stand-in's frame rate is fixed at 25 frames per second.
	/// </summary>
	public class Timecode
	{
		const double FrameLength = 1000.0 / 25;
		double milliseconds;

		public Timecode() : this(0.0) {}
		public Timecode(double ms) { milliseconds = ms; }

		public static Timecode FromFrames(long frames) { return new Timecode(frames * FrameLength); }
		public long FrameCount { get { return (long)Math.Floor(milliseconds / FrameLength); } }
		public double ToMilliseconds() { return milliseconds; }

		public static Timecode operator +(Timecode a, Timecode b) { return new Timecode(a.milliseconds + b.milliseconds); }
		public static Timecode operator -(Timecode a, Timecode b) { return new Timecode(a.milliseconds - b.milliseconds); }
		public static Timecode operator ++(Timecode a) { return new Timecode(a.milliseconds + FrameLength); }
		public static bool operator <(Timecode a, Timecode b) { return a.milliseconds < b.milliseconds; }
		public static bool operator >(Timecode a, Timecode b) { return a.milliseconds > b.milliseconds; }
		public static bool operator <=(Timecode a, Timecode b) { return a.milliseconds <= b.milliseconds; }
		public static bool operator >=(Timecode a, Timecode b) { return a.milliseconds >= b.milliseconds; }
		public static bool operator ==(Timecode a, Timecode b) { return a.milliseconds == b.milliseconds; }
		public static bool operator !=(Timecode a, Timecode b) { return a.milliseconds != b.milliseconds; }
		public override bool Equals(object other) { return other is Timecode && this == (Timecode)other; }
		public override int GetHashCode() { return milliseconds.GetHashCode(); }
	}

	public class Vegas
	{
		public Project Project = new Project();
		public Timecode SelectionStart = new Timecode();
		public Timecode SelectionLength = new Timecode();
	}

	public static class Script
	{
		/// <summary>The path of the running add-in, set by the host.</summary>
		public static string File;
	}

	public class Project
	{
		public List<Track> Tracks = new List<Track>();
		public List<BusTrack> BusTracks = new List<BusTrack>();
	}

	public enum MediaType { Video }

	public class Track
	{
		public MediaType MediaType;
		public bool Selected;
		public List<TrackEvent> Events = new List<TrackEvent>();

		public Track(MediaType type) { MediaType = type; }
		public bool IsVideo() { return MediaType == MediaType.Video; }
	}

	public class BusTrack : Track
	{
		public List<Envelope> Envelopes = new List<Envelope>();

		public BusTrack(MediaType type) : base(type) {}
	}

	public class TrackEvent
	{
		public Timecode Start;
		public Timecode Length;

		public TrackEvent(Timecode start, Timecode length) { Start = start; Length = length; }
	}

	public class VideoEvent : TrackEvent
	{
		public VideoMotion VideoMotion = new VideoMotion();

		public VideoEvent(Timecode start, Timecode length) : base(start, length) {}
	}

	public class VideoMotion
	{
		public VideoMotionKeyframes Keyframes = new VideoMotionKeyframes();
	}

	/// <summary>
	/// Keeps the keyframes in time order. A keyframe added takes the motion of the keyframe before
	/// it in time, the motion that the event has at its place.
	/// </summary>
	public class VideoMotionKeyframes : Collection<VideoMotionKeyframe>
	{
		protected override void InsertItem(int index, VideoMotionKeyframe keyframe)
		{
			while (index > 0 && this[index - 1].Position > keyframe.Position) index--;
			if (index > 0)
			{
				keyframe.Offset = this[index - 1].Offset;
				keyframe.Rotation = this[index - 1].Rotation;
				keyframe.Scale = this[index - 1].Scale;
			}
			base.InsertItem(index, keyframe);
		}
	}

	public enum VideoKeyframeType { Linear, Hold }

	public class VideoMotionVertex
	{
		public float X;
		public float Y;

		public VideoMotionVertex(float x, float y) { X = x; Y = y; }
	}

	public class VideoMotionKeyframe
	{
		public Timecode Position;
		public VideoKeyframeType Type;
		public VideoMotionVertex Offset = new VideoMotionVertex(0f, 0f);
		public double Rotation;
		public VideoMotionVertex Scale = new VideoMotionVertex(1f, 1f);

		public VideoMotionKeyframe(Timecode position) { Position = position; }

		public void MoveBy(VideoMotionVertex by) { Offset = new VideoMotionVertex(Offset.X + by.X, Offset.Y + by.Y); }
		public void RotateBy(double angle) { Rotation += angle; }
		public void ScaleBy(VideoMotionVertex by) { Scale = new VideoMotionVertex(Scale.X * by.X, Scale.Y * by.Y); }
	}

	public enum EnvelopeType { Supersampling, MotionBlur }

	public class Envelope
	{
		public EnvelopeType Type;
		public EnvelopePoints Points = new EnvelopePoints();

		public Envelope(EnvelopeType type) { Type = type; }

		/// <summary>
		/// Interpolates linearly between the points around the time, takes the nearest point's
		/// value outside them, and 0 when there is none.
		/// </summary>
		public double ValueAt(Timecode time)
		{
			if (Points.Count == 0) return 0.0;
			if (time <= Points[0].X) return Points[0].Y;
			for (int i = 1; i < Points.Count; i++)
			{
				EnvelopePoint left = Points[i - 1];
				EnvelopePoint right = Points[i];
				if (time <= right.X)
				{
					double share = (time - left.X).ToMilliseconds() / (right.X - left.X).ToMilliseconds();
					return left.Y + (right.Y - left.Y) * share;
				}
			}
			return Points[Points.Count - 1].Y;
		}
	}

	/// <summary>Keeps the points in time order.</summary>
	public class EnvelopePoints : Collection<EnvelopePoint>
	{
		protected override void InsertItem(int index, EnvelopePoint point)
		{
			while (index > 0 && this[index - 1].X > point.X) index--;
			base.InsertItem(index, point);
		}
	}

	public class EnvelopePoint
	{
		public Timecode X;
		public double Y;

		public EnvelopePoint(Timecode x, double y) { X = x; Y = y; }
	}
}
