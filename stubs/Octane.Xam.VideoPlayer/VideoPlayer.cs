// Stand-in for the Octane video player control: no decoder or surface here, only the state that
// the app's pages read and set. Whoever plays the device's part reports a clip's end with EndClip.
using System;
using Octane.Xam.VideoPlayer.Constants;
using Octane.Xam.VideoPlayer.Events;
using Xamarin.Forms;

namespace Octane.Xam.VideoPlayer
{
    public class VideoPlayer : View
    {
        string source;

        public event EventHandler<VideoPlayerStateChangedEventArgs> PlayerStateChanged;

        public bool AutoPlay { get; set; }
        public bool DisplayControls { get; set; }
        public FillMode FillMode { get; set; }
        public bool Repeat { get; set; }
        public PlayerState State { get; private set; }
        public TimeSpan CurrentTime { get; private set; }

        /// <summary>
        /// Setting it, even to the same value, loads the clip from the start.
        /// </summary>
        public string Source
        {
            get { return source; }
            set
            {
                source = value;
                CurrentTime = TimeSpan.Zero;
                SetState(PlayerState.Prepared);
            }
        }

        public void Play()
        {
            SetState(PlayerState.Playing);
        }

        /// <summary>
        /// The clip has played to its end after the given length.
        /// </summary>
        public void EndClip(TimeSpan playedLength)
        {
            CurrentTime = playedLength;
            SetState(PlayerState.Completed);
        }

        void SetState(PlayerState state)
        {
            State = state;
            PlayerStateChanged?.Invoke(this, new VideoPlayerStateChangedEventArgs());
        }
    }
}

namespace Octane.Xam.VideoPlayer.Constants
{
    public enum PlayerState { Idle, Prepared, Playing, Paused, Completed }

    public enum FillMode { ResizeAspect }
}

namespace Octane.Xam.VideoPlayer.Events
{
    public class VideoPlayerStateChangedEventArgs : EventArgs
    {
    }
}
