/*
 * Drives the add-in through its real windows. RunWithForm starts the add-in and acts on whichever
 * form appears. One test clicks OK, then reopens the dialog to check that the settings survive.
 * The other checks that each bad timeline brings up a window other than the dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sony.Vegas;
using Xunit;

namespace VegasQuake.Tests
{
	public class DialogTests
	{
		/// <summary>
		/// Runs the add-in while a Windows Forms timer hands the first form that opens to the action,
		/// which must close it. The timer ticks inside the open form's own message loop.
		/// </summary>
		internal static void RunWithForm(Action run, Action<Form> act)
		{
			using (Timer timer = new Timer())
			{
				timer.Interval = 200;
				timer.Tick += delegate
				{
					// Ticks that come before any form is open do nothing and wait for the next
					// tick.
					if (Application.OpenForms.Count == 0) return;
					// Stopped before acting, so no later tick hands the same form, or a later one,
					// to the action.
					timer.Stop();
					act(Application.OpenForms[0]);
				};
				timer.Start();
				run();
			}
		}

		[Fact]
		public void OkShakesAndKeepsTheSettingsInTheAddInFolderForTheNextDialog()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "VegasQuake.dll");
			Track track = QuakeTests.VideoTrack(true, 0, 100);
			Vegas vegas = QuakeTests.Timeline(10, 40, track);

			RunWithForm(() => new VegasQuake(vegas, file), form =>
			{
				// Index 2 is the continuous-tremor mode, as the saved short name below shows. The
				// first NumericUpDown is Amount, which comes first in the form's control order.
				form.Controls.OfType<ComboBox>().Single().SelectedIndex = 2;
				form.Controls.OfType<NumericUpDown>().First().Value = 20;
				form.AcceptButton.PerformClick();
			});

			// A selection from frame 10 to 50 gives keyframes at 0 and 9, plus 41 at frames 10
			// through 50: 43 in all.
			Assert.Equal(43, QuakeTests.Keyframes(track, 0).Length);
			XMLOptions.XMLOptions saved = new XMLOptions.XMLOptions(Path.Combine(folder, "options.xml"));
			Assert.Equal("ContinousTremor", saved.Load("Mode", null));
			Assert.Equal("20", saved.Load("Amount", null));

			Track untouched = QuakeTests.VideoTrack(true, 0, 100);
			vegas = QuakeTests.Timeline(10, 40, untouched);
			string opened = null;
			RunWithForm(() => new VegasQuake(vegas, file), form =>
			{
				opened = form.Controls.OfType<ComboBox>().Single().Text + " " + form.Controls.OfType<NumericUpDown>().First().Value;
				form.CancelButton.PerformClick();
			});

			Assert.Equal("Continous tremor 20", opened);
			// Cancel runs nothing, so the second track gets no keyframes.
			Assert.Empty(QuakeTests.Keyframes(untouched, 0));
		}

		[Theory]
		[InlineData(false, 40, 0)]
		[InlineData(true, 0, 0)]
		[InlineData(true, 40, 60)]
		public void EntryPointWarnsOfEachBadTimelineAndLeavesTheEvents(bool selected, long length, long eventStart)
		{
			// No selected video track, no selection, no event in the selection.
			Track track = QuakeTests.VideoTrack(selected, eventStart, 10);
			Vegas vegas = QuakeTests.Timeline(10, length, track);
			Script.File = Path.Combine(Path.GetTempPath(), "VegasQuake.dll");
			string shown = null;

			RunWithForm(() => new EntryPoint().FromVegas(vegas), form =>
			{
				shown = form is Form1 ? "the dialog" : form.Text;
				form.Close();
			});

			// A form titled appName that is not Form1 opened, so the add-in warned instead of
			// showing its dialog.
			Assert.Equal(VegasQuake.appName, shown);
			Assert.Empty(QuakeTests.Keyframes(track, 0));
		}
	}
}
