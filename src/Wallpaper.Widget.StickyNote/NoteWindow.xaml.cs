/*
 * Runs a draggable sticky-note window that reports its lifecycle as Application Insights events.
 * Each window tags every event with one property dictionary holding a random note id, covering
 * creation, first content, close request and confirmed close. Closing takes two steps: the close
 * button only shows the confirmation panel, and confirming records elapsed minutes before closing.
 */
using Microsoft.ApplicationInsights;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Wallpaper.Widget.StickyNote
{
	public partial class NoteWindow : Window
	{
		public NoteWindow()
		{
			InitializeComponent();
			_contentTracked = false;
			_startTime = DateTime.Now;
			_client = Microsoft.Toolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<TelemetryClient>();
			// A new id is made per window, so events from separate notes can be told apart.
			_trackedProperties = new Dictionary<String, string>() { { "NoteId", Guid.NewGuid().ToString() }, { "Widget", "Note" } };
			_client.TrackEvent("Note_Create", _trackedProperties);
			this.MouseDown += new MouseButtonEventHandler(Note_Window_MouseDown);
		}
		private void Note_Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}
		private void OnTextChanged(object sender, RoutedEventArgs e)
		{
			// The flag limits the content event to once per note, on the first change that leaves
			// text.
			if (!String.IsNullOrEmpty(new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text) && _contentTracked == false)
			{
				_client.TrackEvent("Note_AddContent", _trackedProperties);
				_contentTracked = true;
			}
		}
		private void Button_Close_Click(object sender, RoutedEventArgs e)
		{
			_client.TrackEvent("NoteClose_Click", _trackedProperties);
			CheckDeleteWindow.Visibility = Visibility.Visible;
		}
		private void Button_Confirm_Click(object sender, RoutedEventArgs e)
		{
			TimeSpan uptime = DateTime.Now - _startTime;
			// Minutes are added only here, so earlier events carry just the id and widget name; a
			// note open 90 seconds reports 1.5.
			_trackedProperties.Add("UptimeInMins", uptime.TotalMinutes.ToString());
			_client.TrackEvent("NoteClose_Confirm", _trackedProperties);
			Close();
		}
		private void Button_Cancel_Click(object sender, RoutedEventArgs e)
		{
			CheckDeleteWindow.Visibility = Visibility.Hidden;
		}
		private void Button_New_Click(object sender, RoutedEventArgs e)
		{
			// Each new note gets its own id and start time.
			new NoteWindow().Show();
		}

		private readonly Dictionary<String, String> _trackedProperties;
		private readonly TelemetryClient _client;
		private bool _contentTracked;
		//Track the start time
		private DateTime _startTime;
	}
}
