/*
 * Adds a camera-shake effect to a Vegas project by writing per-frame video motion keyframes on
 * every selected video track inside the timeline selection. The constructor keeps the host object
 * and a few shared timecodes in static fields, checks that the selection is usable, fills the mode
 * list and opens Form1. Quake reads those statics, walks the events that overlap the selection and
 * offsets, rotates or scales each frame by an amount that GetFactor shapes over the selection. It
 * can then add Supersampling and MotionBlur envelopes to the video bus tracks. The constructor
 * must run before the other methods, because they depend on vegasObject, oneFrame and
 * zeroTimecode.
 */
using System;
using System.Windows.Forms;
using Sony.Vegas;
using System.IO;

namespace VegasQuake
{
	
	/// <summary>
	/// Pairs a display name with a short name; Quake and GetFactor switch on the short name, so it
	/// must match their case labels exactly.
	/// </summary>
	public class QuakeMode
	{
		string myShortName;
		string myLongName;

		public QuakeMode(string strLongName, string strShortName)
		{
			myShortName = strShortName;
			myLongName = strLongName;
		}

		public string ShortName
		{
			get
			{
				return myShortName;
			}
		}

		public string LongName
		{
			get
			{
				return myLongName;
			}
		}
	}
		
	public class VegasQuake
	{		
		
		/// <summary>
		/// Used as the caption of the warning message box.
		/// </summary>
		internal const string appName = "Vegas Quake";
		
		/// <summary>
		/// Shared by every static method here and set only by the constructor, so nothing else may
		/// run before it.
		/// </summary>
		internal static Vegas     vegasObject;		
		internal static string    startPath = String.Empty;
		
		/// <summary>
		/// Set in the constructor; Quake uses it to place the keyframe one frame before the shaken
		/// range.
		/// </summary>
		internal static Timecode oneFrame;
		internal static Timecode zeroTimecode;
		
		/// <summary>
		/// Both counts are taken once in the constructor and only feed its validation checks.
		/// </summary>
		internal static int selectedTracksCount = 0;
		internal static long selectedEventsCount = 0L;
		
		
		internal static XMLOptions.XMLOptions Options = new XMLOptions.XMLOptions();
		/// <summary>
		/// Filled by the constructor in display order.
		/// </summary>
		internal static System.Collections.ArrayList QuakeModes;
						
		/// <summary>
		/// Any exception thrown during setup or by the three checks ends up in the catch below as a
		/// warning box, so the form opens only when every check passes.
		/// </summary>
		public VegasQuake(Vegas vo, string file)
		{	
			try
			{
				
				vegasObject = vo;		
				startPath = Path.GetDirectoryName(file);
				
				selectedTracksCount = GetSelectedVideoTracksCount();				
				// Counts only events on selected video tracks that overlap the selection.
				selectedEventsCount = SelectionEvents(vegasObject.SelectionStart, vegasObject.SelectionStart + vegasObject.SelectionLength, MediaType.Video);
				
				oneFrame = Timecode.FromFrames(1);
				
				zeroTimecode = new Timecode(0.0);
				
				QuakeModes = new System.Collections.ArrayList();
				
				// Quake modes;
				
				QuakeModes.Add(new QuakeMode("Explosion", "Explosion"));
				QuakeModes.Add(new QuakeMode("Reversed explosion", "ReversedExplosion"));
				QuakeModes.Add(new QuakeMode("Continous tremor", "ContinousTremor"));
				QuakeModes.Add(new QuakeMode("Ease in, ease out", "EaseInEaseOut"));
				
				QuakeModes.Add(new QuakeMode("Pump", "Pump"));				

				// Exceptions:
				if (selectedTracksCount == 0) throw new Exception("You have to select at least one video track.");
				// A zero-length selection is rejected as well as a negative one.
				if (vegasObject.SelectionLength <= zeroTimecode) throw new Exception("You have to set in- and outpoints with a timeline selection.");
				if (selectedEventsCount == 0L) throw new Exception("No events found in the timeline selection.");

				// everything's fine, let's go!
				
				Form1 QuakeForm = new Form1();
				// ShowDialog blocks until the form is closed.
				QuakeForm.ShowDialog();

			}
			

			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		

		}

		/// <summary>
		/// A track counts only when it is both video and selected.
		/// </summary>
		internal static int GetSelectedVideoTracksCount()
		{

			int selectedCount = 0;
			
			foreach (Track track in vegasObject.Project.Tracks)
			{
				if (track.IsVideo() == true && track.Selected == true) selectedCount++;
			}

			return selectedCount;			

		}
	
		/// <summary>
		/// The overlap test is strict at both ends, so an event that only touches the selection is
		/// not counted; for example, an event from 0 to 5 s and a selection from 5 to 8 s give 5
		/// &gt; 5, which is false.
		/// </summary>
		internal static long SelectionEvents(Timecode start, Timecode end, MediaType eventtype)
		{
			
			long EventCount = 0;
			
			foreach (Track track in vegasObject.Project.Tracks)
			{
				if (track.Selected == true && track.MediaType == eventtype)
				{
					foreach (TrackEvent vEvent in track.Events)
					{
						if ((vEvent.Start + vEvent.Length) > start && vEvent.Start < end) EventCount++;
					}
				}
				
			}

			return EventCount;
		}

		/// <summary>
		/// Writes one Hold keyframe per frame inside the selection on every selected video track,
		/// then optionally adds the bus envelopes. x1, y1 and rotation1 carry the previous frame's
		/// offset so each new keyframe can back it out first; scale1 carries Pump's scale so far.
		/// </summary>
		internal static void Quake(int amount, bool linkTracks, QuakeMode mode, bool Supersampling, int SupersamplingValue, bool MotionBlur, double MotionBlurValue, bool SetToBypass)
		{	
			Timecode SelectionStart = vegasObject.SelectionStart;			
			Timecode SelectionLength = vegasObject.SelectionLength;
			Timecode SelectionEnd = SelectionStart + SelectionLength;
			
			// The bounds give symmetric random offsets, and the upper bound of Random.Next is
			// exclusive: amount 10 gives -5..4, and amount 7 gives -3..2.
			int maxNegAmount = amount / 2;
			int minNegAmount = -1 * (amount / 2);

			// This seed is used only when tracks are linked, so every linked track replays the
			// same sequence.
			int currentMilliSeconds = System.DateTime.Now.Millisecond;
			// When tracks are not linked, this single unseeded generator is shared, so each track
			// continues where the previous track stopped.
			Random randomizer = new Random();
			
			float x1 = 0f;
			float y1 = 0f;
			
			double rotation1 = 0.0;
			float scale1 = 1f;
			
			Timecode MainprocessIndex2;
			
			float QuakeFactor;			
			double rotationValue;			
			
			// When linking, this marks how far along the timeline the random sequence has been
			// advanced on the current track.
			Timecode processIndex = zeroTimecode;

			

			// Adding keyframes to each event wherever necessary
			foreach (Track track in vegasObject.Project.Tracks)
			{
				if (track.IsVideo() == true && track.Selected == true)
				{

					// Process start indexes initialization (for randomizing effects randomly across tracks)
					
					if (linkTracks == true)
					{
					// Reseeding with the same value and burning three draws per step up to the
					// selection start lines every linked track up on the same draws for the same
					// timeline positions.
					randomizer = new Random(currentMilliSeconds);
					for (MainprocessIndex2 = zeroTimecode; MainprocessIndex2 < SelectionStart; MainprocessIndex2++)
					{
						randomizer.Next(minNegAmount, maxNegAmount);
						randomizer.Next(minNegAmount, maxNegAmount);
						randomizer.NextDouble();
					}
					processIndex = SelectionStart;
					}				
					
					// QuakeFactor starts at 0 on each track, so the first frame gets no offset
					// unless the linking stage sets it first; FrameIndex drives GetFactor.
					QuakeFactor = 0.0F;
					long FrameIndex = 0L;
					
					foreach (VideoEvent videoEvent in track.Events)
					{
						Timecode eventStart = videoEvent.Start;
						Timecode eventLength = videoEvent.Length;
						Timecode eventEnd = eventStart + eventLength;
						
						if (eventStart < SelectionEnd && eventEnd > SelectionStart)
						{
							// processStart and processEnd are event-relative start and end
							// offsets of the part to shake.
							Timecode processStart = zeroTimecode;
							Timecode processEnd = zeroTimecode;						
							
							// Case where the event covers the whole selection. For example, an
							// event at 2 s and a selection from 5 to 8 s give processStart 3 s and
							// processEnd 6 s.
							if (eventStart <= SelectionStart && eventEnd >= SelectionEnd)
							{														
								processStart = SelectionStart - eventStart;
								processEnd = processStart + SelectionLength;
								
								// When shaking starts partway into the event, Hold keyframes at
								// the event start and one frame before processStart keep the
								// lead-in still; the second keyframe is skipped when it would fall
								// at or before zero.
								if (processStart != zeroTimecode)
								{
								
								VideoMotionKeyframe keyframe1 = new VideoMotionKeyframe(zeroTimecode);
								videoEvent.VideoMotion.Keyframes.Add(keyframe1);
								keyframe1.Type = VideoKeyframeType.Hold;							

								if (processStart > oneFrame)
								{
									VideoMotionKeyframe keyframe2 = new VideoMotionKeyframe(processStart - oneFrame);
									videoEvent.VideoMotion.Keyframes.Add(keyframe2);
									keyframe2.Type = VideoKeyframeType.Hold;
								}
								
								}
									
							}
							
							//Event Left Side Cut
							if (eventStart <= SelectionStart && eventEnd > SelectionStart && eventEnd < SelectionEnd)
							{
								
								// The event ends inside the selection, so shaking runs to the end
								// of the event. An event that starts exactly at the selection
								// start lands here with processStart zero.
								processStart = SelectionStart - eventStart;
								processEnd = eventLength;
								
								if (processStart != zeroTimecode)
								{								
								VideoMotionKeyframe keyframe1 = new VideoMotionKeyframe(zeroTimecode);
								videoEvent.VideoMotion.Keyframes.Add(keyframe1);
								keyframe1.Type = VideoKeyframeType.Hold;				

								if (processStart > oneFrame)
								{
									VideoMotionKeyframe keyframe2 = new VideoMotionKeyframe(processStart - oneFrame);
									videoEvent.VideoMotion.Keyframes.Add(keyframe2);
									keyframe2.Type = VideoKeyframeType.Hold;
								}
								}
							}
							
							//Event Right Side Cut;
							if (eventStart > SelectionStart && eventStart < SelectionEnd && eventEnd >= SelectionEnd)
							{
								// The event starts inside the selection, so shaking starts at its
								// first frame and needs no lead-in keyframes.
								processStart = zeroTimecode;
								processEnd = SelectionEnd - eventStart;
							}
							
							// Event within the side bounds
							if (eventStart > SelectionStart && eventEnd < SelectionEnd)
							{																
								// The event lies wholly inside the selection and is shaken from
								// end to end.
								processStart = zeroTimecode;
								processEnd = eventLength;
							}
							
							// Randomizer linking stage
							if (linkTracks == true)
							{
								
								// Consumes draws and frame counts from processIndex up to the
								// absolute start of the shaken part, so gaps between events
								// advance the sequence equally on every linked track.
								for (Timecode LinkProcess = processIndex; LinkProcess < processStart + eventStart; LinkProcess++)
								{
									FrameIndex++;
									randomizer.Next(minNegAmount, maxNegAmount);
									randomizer.Next(minNegAmount, maxNegAmount);
									randomizer.NextDouble();
									QuakeFactor = GetFactor(FrameIndex, mode);
								}
								processIndex = eventEnd;
							}

							// Adds one Hold keyframe per step, from processStart up to but not
							// including processEnd, both relative to the event.
							for (Timecode MainprocessIndex = processStart; MainprocessIndex < processEnd; MainprocessIndex++)
							{
								FrameIndex++;
								VideoMotionKeyframe keyframe3 = new VideoMotionKeyframe(MainprocessIndex);
								videoEvent.VideoMotion.Keyframes.Add(keyframe3);
								keyframe3.Type = VideoKeyframeType.Hold;
								
								

								// These values use the factor computed at the end of the previous
								// step, so the shake profile runs one frame behind FrameIndex.
								float randomY = randomizer.Next(minNegAmount, maxNegAmount) * QuakeFactor;
								float randomX = randomizer.Next(minNegAmount, maxNegAmount) * QuakeFactor;
								
								// For amount 10 and factor 1, this gives 0.012 × (0.5 − u), which
								// falls between −0.006 and 0.006.
								rotationValue = (0.0012 * amount) * (0.5 - randomizer.NextDouble()) * QuakeFactor;

								switch (mode.ShortName)
								{
									// Pump only scales each keyframe and does not use the random
									// offsets. It still draws them, so the sequence length matches
									// the other modes, and drops them, so the closing keyframe
									// backs out no offset that was never applied.
									case "Pump":
									{
										keyframe3.ScaleBy(new VideoMotionVertex(0.95f, 0.95f));
										scale1 *= 0.95f;
										randomX = 0f;
										randomY = 0f;
										rotationValue = 0.0;
										break;
									}
									default:
									{
									// Moving back by the stored offset and then by the new one
									// gives a net change of the new offset minus the old one.
									keyframe3.MoveBy(new VideoMotionVertex(-x1, -y1));
									keyframe3.MoveBy(new VideoMotionVertex(randomX, randomY));												
									keyframe3.RotateBy(-rotation1);
									keyframe3.RotateBy(rotationValue);
									break;
									}
								}
								

								// angle calculation
								
								double x = -1f * (randomX - x1);
								double y = randomY - y1;

								int signX = Math.Sign(x);
								int signY = Math.Sign(y);

								if (signX == 0) signX = 1;
								if (signY == 0) signY = 1;
								
								double angle = 0.0;

								if (signX == 1 && signY == 1)
								{
									angle = Math.Atan(y / x) * 180 / Math.PI;
								}

								if (signX == -1 && signY == 1)
								{
									angle = (Math.Atan(-1 * y / x)) * 180 / Math.PI;
								}

								if (signX == -1 && signY == -1)
								{
									angle = (Math.Atan(-1 * y / (-1 * x))) * 180 / Math.PI;
								}

								if (signX == 1 && signY == -1)
								{
									angle = (Math.Atan(y / (-1 *x))) * 180 / Math.PI;
								}
								
								// Distance
								
								Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
								
							
								// Keeps this frame's values so the next keyframe, and the closing
								// keyframe, can undo them.
								x1 = randomX;
								y1 = randomY;
								rotation1 = rotationValue;
								QuakeFactor = GetFactor(FrameIndex, mode);
								
							}
							
							// The closing keyframe at the end of the shaken range undoes the last
							// offset and Pump's scale, so the event returns to rest. The stored
							// offsets are then cleared for the next event.
							VideoMotionKeyframe keyframe5 = new VideoMotionKeyframe(processEnd);
							videoEvent.VideoMotion.Keyframes.Add(keyframe5);
							keyframe5.Type = VideoKeyframeType.Hold;								
							
							keyframe5.MoveBy(new VideoMotionVertex(-x1, -y1));
							keyframe5.RotateBy(-rotation1);
							// Undoes Pump's accumulated shrinking; for example, three Pump frames
							// leave scale1 at 0.857375, so this keyframe scales by about 1.1664.
							keyframe5.ScaleBy(new VideoMotionVertex(1f / scale1, 1f / scale1));

							x1 = 0f;
							y1 = 0f;
							rotation1 = 0.0;
							scale1 = 1f;

						}
					}
																			
					// we have to set the process start start from the very start again (because of the track's gaps passage)
					processIndex = zeroTimecode;
					
				}
				
			}
			
			// Supersampling - automation
			
			if (Supersampling == true) CreateSupersamplingEnvelope(SupersamplingValue);
			// Runs after all keyframes are written, and only on request.
			if (MotionBlur == true) CreateMotionBlurEnvelope(MotionBlurValue);
			
			}
		
		
		/// <summary>
		/// Derives the shake strength from the frame's position within the selection's frame count.
		/// With 100 frames, frame 25 gives 0.75 for Explosion and Pump, 0.25 for ReversedExplosion
		/// and 1 for ContinousTremor. Beyond the frame count, Explosion and Pump go negative. Any
		/// unknown short name returns 1.
		/// </summary>
		internal static float GetFactor(long Frame, QuakeMode mode)
		{
			
			switch (mode.ShortName)
			{
				case "Explosion":
					{
						return (1f - ((float)Frame / vegasObject.SelectionLength.FrameCount));
					}
				case "ContinousTremor":
					{
						return 1.0f;
					}
				case "ReversedExplosion":
					{
						return ((float)Frame / vegasObject.SelectionLength.FrameCount);
					}
				case "EaseInEaseOut":
					{
						float resultFactor = 0.0f;
						// Rises linearly to 1 at the midpoint and falls back to 0 at the end; with
						// 100 frames, frame 25 gives 0.5 and frame 75 gives 1 − 25 × 2 / 100 =
						// 0.5. Outside 0 to FrameCount the result stays 0.
						if ((Frame >= 0) && (Frame <= vegasObject.SelectionLength.FrameCount / 2)) resultFactor = ((float)Frame / (vegasObject.SelectionLength.FrameCount / 2f));
						else if ((Frame >= vegasObject.SelectionLength.FrameCount / 2) && (Frame <= vegasObject.SelectionLength.FrameCount)) resultFactor = 1f - (((float)Frame - (vegasObject.SelectionLength.FrameCount / 2f)) * 2f / vegasObject.SelectionLength.FrameCount);
						return resultFactor;
					}
				case "Pump":
					{
						return (1f - ((float)Frame / vegasObject.SelectionLength.FrameCount));						
					}	
			}
			return 1;
		}
		
		/// <summary>
		/// For each video bus track, replaces the Supersampling points inside the selection with a
		/// plateau at SupersamplingValue. The plateau sits just inside both edges, and the edge
		/// points stay at their earlier levels. If the track has no such envelope, one is created
		/// with 0 at the edges.
		/// </summary>
		internal static void CreateSupersamplingEnvelope(int SupersamplingValue)
		{
			Timecode timecodeNew = new Timecode(0.00005);

			foreach(BusTrack busTrack in vegasObject.Project.BusTracks)
			{
				if (busTrack.IsVideo() == true)
				{
					bool envFound = false;
					foreach(Envelope envelope in busTrack.Envelopes)
					{
						if (envelope.Type == EnvelopeType.Supersampling)
						{
							// The edge values are read before the points are deleted, so the
							// envelope returns to its earlier level outside the plateau.
							double valStart = envelope.ValueAt(vegasObject.SelectionStart);
							double valEnd = envelope.ValueAt(vegasObject.SelectionStart + vegasObject.SelectionLength);
						
							// delete points
							DeletePointsBetweenSelection(envelope);
							// add new points in selection area
							envelope.Points.Add(new EnvelopePoint(vegasObject.SelectionStart, valStart));
							envelope.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + timecodeNew, SupersamplingValue));
							envelope.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + vegasObject.SelectionLength - timecodeNew, SupersamplingValue));
							envelope.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + vegasObject.SelectionLength, valEnd));
							envFound = true;
						}
					}
					
					if (envFound == false)
					{
						Envelope envelopeNew = new Envelope(EnvelopeType.Supersampling);
						busTrack.Envelopes.Add(envelopeNew);
						// add new points in selection area
						envelopeNew.Points.Add(new EnvelopePoint(vegasObject.SelectionStart, 0));
						envelopeNew.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + timecodeNew, SupersamplingValue));
						envelopeNew.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + vegasObject.SelectionLength - timecodeNew, SupersamplingValue));
						envelopeNew.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + vegasObject.SelectionLength, 0));					
					}
				}
			}
			
		}
		
		/// <summary>
		/// Works like the supersampling version on MotionBlur envelopes, except that the value is
		/// divided by 1000; for example, 500 becomes 0.5.
		/// </summary>
		internal static void CreateMotionBlurEnvelope(double MotionBlurValue)
		{
			Timecode timecodeNew = new Timecode(0.00005);

			foreach(BusTrack busTrack in vegasObject.Project.BusTracks)
			{
				if (busTrack.IsVideo() == true)
				{
					bool envFound = false;
					foreach(Envelope envelope in busTrack.Envelopes)
					{
						if (envelope.Type == EnvelopeType.MotionBlur)
						{
							double valStart = envelope.ValueAt(vegasObject.SelectionStart);
							double valEnd = envelope.ValueAt(vegasObject.SelectionStart + vegasObject.SelectionLength);
						
							// delete points
							DeletePointsBetweenSelection(envelope);
							// add new points in selection area
							envelope.Points.Add(new EnvelopePoint(vegasObject.SelectionStart, valStart));
							envelope.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + timecodeNew, MotionBlurValue / 1000));
							envelope.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + vegasObject.SelectionLength - timecodeNew, MotionBlurValue / 1000));
							envelope.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + vegasObject.SelectionLength, valEnd));
							envFound = true;
						}
					}
					
					if (envFound == false)
					{
						Envelope envelopeNew = new Envelope(EnvelopeType.MotionBlur);
						busTrack.Envelopes.Add(envelopeNew);
						// add new points in selection area
						envelopeNew.Points.Add(new EnvelopePoint(vegasObject.SelectionStart, 0));
						envelopeNew.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + timecodeNew, MotionBlurValue / 1000));
						envelopeNew.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + vegasObject.SelectionLength - timecodeNew, MotionBlurValue / 1000));
						envelopeNew.Points.Add(new EnvelopePoint(vegasObject.SelectionStart + vegasObject.SelectionLength, 0));					
					}
				}
			}
			
		}
		
		/// <summary>
		/// Walks backwards so that removing a point does not shift the indices still to be visited.
		/// It removes points from the selection start to the selection end, inclusive, except a
		/// point at time zero. It stops at the first point found before the selection start, so
		/// lower indices are not examined.
		/// </summary>
		internal static void DeletePointsBetweenSelection(Envelope env)
		{
			Timecode pointX;
			// Remove all points in selection area
			for (int i = env.Points.Count - 1; i >= 0; i--)
			{
				EnvelopePoint Point = env.Points[i];
				pointX = Point.X;
				
				if ((pointX >= vegasObject.SelectionStart) && (pointX <= (vegasObject.SelectionStart + vegasObject.SelectionLength)) && (Point.X.ToMilliseconds() != 0))
				{
					env.Points.Remove(env.Points[i]);
				}
				
				if (pointX < vegasObject.SelectionStart) return;
			}
		}
		
		/// <summary>
		/// Sets the System flat style on every button-derived control and group box, and recurses
		/// into every child control whatever its type.
		/// </summary>
		internal static void SetFlatStyleSystem(Control parent)
		{
			ButtonBase button;
			GroupBox groupBox;
			foreach (Control control in parent.Controls)
			{
				button = control as ButtonBase;
				groupBox = control as GroupBox;
				if (button != null)
				{
					button.FlatStyle = FlatStyle.System;
				}
				else if (groupBox != null)
				{
					groupBox.FlatStyle = FlatStyle.System;
				}
				SetFlatStyleSystem(control);
			}
			
		}
		
	}
}
