// A stand-in for Vegas, the video editor that loads this add-in and cannot be had here. It does
// Vegas's part and no more: it builds a timeline from its arguments, runs the add-in's entry class
// as Vegas would, and prints the timeline when the add-in returns.
using System;
using Sony.Vegas;

class VegasHost
{
	/// <summary>
	/// Arguments, in frames: START LENGTH TRACK... Each TRACK is a video track: a leading * marks it
	/// selected, then its events as start+length separated by commas.
	/// </summary>
	[STAThread]
	static void Main(string[] args)
	{
		Vegas vegas = new Vegas();
		vegas.SelectionStart = Timecode.FromFrames(long.Parse(args[0]));
		vegas.SelectionLength = Timecode.FromFrames(long.Parse(args[1]));
		for (int i = 2; i < args.Length; i++)
		{
			Track track = new Track(MediaType.Video);
			track.Selected = args[i].StartsWith("*");
			foreach (string span in args[i].TrimStart('*').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] frames = span.Split('+');
				track.Events.Add(new VideoEvent(Timecode.FromFrames(long.Parse(frames[0])), Timecode.FromFrames(long.Parse(frames[1]))));
			}
			vegas.Project.Tracks.Add(track);
		}
		vegas.Project.BusTracks.Add(new BusTrack(MediaType.Video));

		Script.File = typeof(EntryPoint).Assembly.Location;
		new EntryPoint().FromVegas(vegas);

		foreach (Track track in vegas.Project.Tracks)
		{
			Console.WriteLine("Track {0}{1}", vegas.Project.Tracks.IndexOf(track) + 1, track.Selected ? " (selected)" : "");
			foreach (VideoEvent videoEvent in track.Events)
			{
				Console.WriteLine("  Event {0}+{1}", videoEvent.Start.FrameCount, videoEvent.Length.FrameCount);
				foreach (VideoMotionKeyframe keyframe in videoEvent.VideoMotion.Keyframes)
				{
					Console.WriteLine("    Keyframe at frame {0}: offset {1} {2}, rotation {3}, scale {4} {5}", keyframe.Position.FrameCount,
						keyframe.Offset.X, keyframe.Offset.Y, keyframe.Rotation, keyframe.Scale.X, keyframe.Scale.Y);
				}
			}
		}
		foreach (BusTrack busTrack in vegas.Project.BusTracks)
		{
			foreach (Envelope envelope in busTrack.Envelopes)
			{
				Console.WriteLine("Video bus envelope {0}", envelope.Type);
				foreach (EnvelopePoint point in envelope.Points) Console.WriteLine("  {0} ms: {1}", point.X.ToMilliseconds(), point.Y);
			}
		}
	}
}
