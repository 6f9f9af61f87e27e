/*
 * Plays local audio and video files through LibVLC in a window with a playlist. The constructor
 * starts the engine and a 400 ms timer; if that fails, the window stays open with play disabled.
 * Files come from the open dialog, drag and drop or the constructor. Selecting a playlist entry is
 * what starts playback, so previous, next and end of track all work by changing the selected
 * index. The timer copies position and length into the slider and labels, and OnClosed releases
 * the engine objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LibVLCSharp.Shared;
using Microsoft.Win32;

namespace OSIRIS
{
    public partial class MediaPlayerWindow : Window
    {
        /// <summary>
        /// Polls the player on the UI thread, since the slider and time labels are not updated by
        /// any other path. It runs for the window's lifetime.
        /// </summary>
        private readonly DispatcherTimer _positionTimer = new() { Interval = TimeSpan.FromMilliseconds(400) };
        private LibVLC? _libVLC;
        private MediaPlayer? _mediaPlayer;
        private Media? _currentMedia;
        /// <summary>
        /// True while the mouse is held on the seek slider, so the timer doesn't overwrite the
        /// value being dragged.
        /// </summary>
        private bool _isSeeking;
        /// <summary>
        /// Keeps SelectionChanged from starting playback while AddMediaFiles fills the list.
        /// </summary>
        private bool _changingSelection;

        public MediaPlayerWindow(IEnumerable<string>? initialFiles = null)
        {
            InitializeComponent();
            Icon = OsirisWindowIcon.Image;
            try
            {
                // Core.Initialize must run before LibVLC is created. Any failure here lands in the
                // catch below.
                Core.Initialize();
                _libVLC = new LibVLC("--no-video-title-show");
                _mediaPlayer = new MediaPlayer(_libVLC);
                _mediaPlayer.EndReached += MediaPlayer_EndReached;
                _mediaPlayer.EncounteredError += MediaPlayer_EncounteredError;
                VideoView.MediaPlayer = _mediaPlayer;
                // ValueChanged may already have fired while _mediaPlayer was null, so the starting
                // volume is copied here.
                _mediaPlayer.Volume = (int)VolumeSlider.Value;
                _positionTimer.Tick += PositionTimer_Tick;
                _positionTimer.Start();
                StatusText.Text = "Bereit · VLC-Medienengine aktiv";
                // Initial files are added only once the engine is running.
                if (initialFiles is not null) AddMediaFiles(initialFiles);
            }
            catch (Exception ex)
            {
                StatusText.Text = "VLC-Medienengine konnte nicht gestartet werden.";
                PlayPauseButton.IsEnabled = false;
                MessageBox.Show("Der Medienplayer konnte nicht initialisiert werden:\n\n" + ex.Message,
                    "OSIRIS Media Player", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Medien für OSIRIS auswählen",
                Filter = "Medien und Dateien|*.mp3;*.flac;*.wav;*.aac;*.m4a;*.ogg;*.opus;*.wma;*.aiff;*.aif;*.mid;*.midi;*.mp4;*.mkv;*.avi;*.mov;*.wmv;*.webm;*.mpeg;*.mpg;*.ts;*.m4v;*.flv;*.3gp|Alle Dateien|*.*",
                Multiselect = true,
                CheckFileExists = true
            };
            if (dialog.ShowDialog(this) != true) return;
            AddMediaFiles(dialog.FileNames);
        }

        public void AddMediaFiles(IEnumerable<string> paths)
        {
            // Index of the first new entry. With two entries already listed and three paths whose
            // first is a duplicate, it becomes 2.
            int firstIndex = -1;
            _changingSelection = true;
            // Missing files are skipped. Duplicates are checked case-insensitively against the
            // whole list, including entries added earlier in this loop.
            foreach (var path in paths.Where(File.Exists))
            {
                if (!PlaylistList.Items.Cast<PlaylistItem>().Any(item => string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase)))
                {
                    if (firstIndex < 0) firstIndex = PlaylistList.Items.Count;
                    PlaylistList.Items.Add(new PlaylistItem(path));
                }
            }
            // The flag is cleared before selecting, so the selection change starts playing the
            // first new file. If nothing new was added, the selection stays as it was.
            _changingSelection = false;
            if (firstIndex >= 0) PlaylistList.SelectedIndex = firstIndex;
        }

        private void Window_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            // Dropped data that isn't a file list is ignored.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files) AddMediaFiles(files);
        }

        private void PlaylistList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_changingSelection || PlaylistList.SelectedItem is not PlaylistItem item) return;
            PlayFile(item.Path);
        }

        private void PlayFile(string path)
        {
            // Does nothing when the engine failed to start.
            if (_libVLC is null || _mediaPlayer is null) return;
            try
            {
                // Stopping before the old Media is disposed keeps the player from using a disposed
                // object.
                _mediaPlayer.Stop();
                _currentMedia?.Dispose();
                _currentMedia = new Media(_libVLC, new Uri(path));
                EmptyState.Visibility = Visibility.Collapsed;
                // A false return goes through the same catch, so the user sees one warning path.
                if (!_mediaPlayer.Play(_currentMedia)) throw new InvalidOperationException("Die Datei konnte nicht gestartet werden.");
                StatusText.Text = Path.GetFileName(path);
                PlayPauseButton.Content = "Ⅱ  Pause";
            }
            catch (Exception ex)
            {
                StatusText.Text = "Wiedergabe fehlgeschlagen: " + Path.GetFileName(path);
                MessageBox.Show("Diese Datei konnte nicht wiedergegeben werden:\n\n" + ex.Message,
                    "OSIRIS Media Player", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (_mediaPlayer is null) return;
            // Pauses when playing. If media is loaded but stopped (after Stop or end of track), it
            // plays the media again; otherwise it resumes. With nothing loaded, it opens the file
            // dialog.
            if (_mediaPlayer.IsPlaying)
            {
                _mediaPlayer.Pause();
                PlayPauseButton.Content = "▶  Wiedergabe";
            }
            else if (_currentMedia is not null)
            {
                if (_mediaPlayer.State == VLCState.Stopped) _mediaPlayer.Play(_currentMedia);
                else _mediaPlayer.Play();
                PlayPauseButton.Content = "Ⅱ  Pause";
            }
            else OpenButton_Click(sender, e);
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            _mediaPlayer?.Stop();
            PlayPauseButton.Content = "▶  Wiedergabe";
            PositionText.Text = "00:00";
            SeekSlider.Value = 0;
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e) => SelectAdjacentTrack(-1);

        private void NextButton_Click(object sender, RoutedEventArgs e) => SelectAdjacentTrack(1);

        private void SelectAdjacentTrack(int direction)
        {
            if (PlaylistList.Items.Count == 0) return;
            int current = PlaylistList.SelectedIndex;
            // Adding Count keeps the modulo non-negative so the index wraps. With 5 entries at
            // index 0 and direction -1, (0 - 1 + 5) % 5 = 4. With nothing selected, it goes to 0
            // in either direction. With a single entry the index stays the same, so no selection
            // change fires and nothing restarts.
            current = current < 0 ? 0 : (current + direction + PlaylistList.Items.Count) % PlaylistList.Items.Count;
            // Setting the index starts playback through PlaylistList_SelectionChanged.
            PlaylistList.SelectedIndex = current;
            PlaylistList.ScrollIntoView(PlaylistList.SelectedItem);
        }

        private void PositionTimer_Tick(object? sender, EventArgs e)
        {
            if (_mediaPlayer is null) return;
            // Length can be zero or negative before media is loaded. FormatTime shows negatives as
            // zero, and the slider is only moved when length is positive.
            long length = _mediaPlayer.Length;
            long position = _mediaPlayer.Time;
            PositionText.Text = FormatTime(position);
            DurationText.Text = FormatTime(length);
            // The slider is a 0 to 100 percentage: 30000 ms of 120000 ms gives 25.
            if (!_isSeeking && length > 0) SeekSlider.Value = Math.Clamp(position * 100.0 / length, 0, 100);
            // Only sets the pause label; the play label is set by the button handlers and by the
            // end of the playlist.
            if (_mediaPlayer.IsPlaying) PlayPauseButton.Content = "Ⅱ  Pause";
        }

        private static string FormatTime(long milliseconds)
        {
            if (milliseconds < 0) milliseconds = 0;
            var ts = TimeSpan.FromMilliseconds(milliseconds);
            // The hour field appears only from one hour up: 3725000 ms gives 1:02:05, and 65000 ms
            // gives 1:05.
            return ts.TotalHours >= 1 ? ts.ToString(@"h\:mm\:ss") : ts.ToString(@"m\:ss");
        }

        private void SeekSlider_MouseDown(object sender, MouseButtonEventArgs e) => _isSeeking = true;

        private void SeekSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Maps the percentage back to milliseconds: a Length of 200000 with slider 40 seeks to
            // 80000. The lifted comparison is false when the player is null.
            if (_mediaPlayer?.Length > 0)
                _mediaPlayer.Time = (long)(_mediaPlayer.Length * SeekSlider.Value / 100.0);
            _isSeeking = false;
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int volume = (int)e.NewValue;
            // Either of these can still be null when the handler runs during window setup.
            if (VolumeText is not null) VolumeText.Text = volume + "%";
            if (_mediaPlayer is not null) _mediaPlayer.Volume = volume;
        }

        private void MediaPlayer_EndReached(object? sender, EventArgs e)
        {
            // LibVLC raises this off the UI thread, so the work is marshalled through the
            // dispatcher. Moving the selection plays the next entry; on the last entry, playback
            // just ends.
            Dispatcher.BeginInvoke(() =>
            {
                if (PlaylistList.SelectedIndex + 1 < PlaylistList.Items.Count) PlaylistList.SelectedIndex++;
                else PlayPauseButton.Content = "▶  Wiedergabe";
            });
        }

        private void MediaPlayer_EncounteredError(object? sender, EventArgs e)
            => Dispatcher.BeginInvoke(() => StatusText.Text = "Die Medienengine konnte die Datei nicht decodieren.");

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click toggles maximize, and a single press drags the window.
            if (e.ClickCount == 2) WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            else if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Space reuses the button handler, so with nothing loaded it also opens the file
                // dialog.
                PlayPauseButton_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The timer is stopped first so a tick can't read a disposed player. Handlers are
            // removed before Stop so late events don't post to a closing window. LibVLC goes last
            // because the player and media were created from it.
            _positionTimer.Stop();
            if (_mediaPlayer is not null)
            {
                _mediaPlayer.EndReached -= MediaPlayer_EndReached;
                _mediaPlayer.EncounteredError -= MediaPlayer_EncounteredError;
                _mediaPlayer.Stop();
                _mediaPlayer.Dispose();
            }
            _currentMedia?.Dispose();
            _libVLC?.Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// Entries compare by path, and ToString returns only the file name, so C:\Music\a.mp3
        /// gives a.mp3.
        /// </summary>
        private sealed record PlaylistItem(string Path)
        {
            public override string ToString() => System.IO.Path.GetFileName(Path);
        }
    }

    internal static class OsirisWindowIcon
    {
        /// <summary>
        /// Built once and frozen, so every window can share it across threads. OnLoad decodes the
        /// image fully during EndInit.
        /// </summary>
        private static readonly System.Windows.Media.ImageSource SharedImage = CreateImage();
        internal static System.Windows.Media.ImageSource Image => SharedImage;

        private static System.Windows.Media.ImageSource CreateImage()
        {
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            image.UriSource = new Uri("pack://application:,,,/Assets/osiris-icon.png", UriKind.Absolute);
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
