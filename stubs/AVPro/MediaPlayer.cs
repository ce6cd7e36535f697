// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo): the player keeps the media opened, loop, volume, mute,
// time and play state (nothing is decoded: every media is 60 s long); the display components keep their player.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>
    /// Imitates the AVPro player without decoding: OpenMedia keeps the path, and Update advances
    /// the time by each frame's delta, rewinding at the end and playing on only when Loop is set.
    /// </summary>
    public enum MediaPathType { AbsolutePathOrURL, RelativeToProjectFolder, RelativeToStreamingAssetsFolder, RelativeToDataFolder, RelativeToPersistentDataFolder }

    public partial class MediaPath
    {
        public string Path { get; }
        public MediaPathType PathType { get; }
        public MediaPath(string path, MediaPathType pathType) { Path = path; PathType = pathType; }
    }

    public partial interface IMediaControl
    {
        void SetVolume(float volume);
        double GetCurrentTime();
        void Seek(double time);
        void Play();
        void Pause();
        void CloseMedia();
        bool IsPlaying();
    }

    public partial interface IMediaInfo
    {
        double GetDuration();
    }

    public partial class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo
    {
        public bool Loop;
        public bool AudioMuted;
        public MediaPath MediaPath { get; private set; }
        public float Volume { get; private set; } = 1f;
        public IMediaControl Control => this;
        public IMediaInfo Info => this;
        bool playing;
        double time;

        public bool OpenMedia(MediaPath path, bool autoPlay = true) { MediaPath = path; time = 0; playing = autoPlay; return true; }
        public void Play() => playing = MediaPath != null;
        public void Pause() => playing = false;
        public void CloseMedia() { MediaPath = null; playing = false; time = 0; }
        public bool IsPlaying() => playing;
        public void SetVolume(float volume) => Volume = volume;
        public double GetCurrentTime() => time;
        public void Seek(double t) => time = t;
        /// <summary>
        /// The length is fixed at 60 s here; AVPro reports the opened media's real length.
        /// </summary>
        public double GetDuration() => MediaPath == null ? 0 : 60;

        void Update()
        {
            if (!playing) return;
            time += Time.deltaTime;
            if (time >= GetDuration()) { time = 0; playing = Loop; }
        }
    }

    public partial class DisplayUGUI : MonoBehaviour
    {
        public MediaPlayer Player;
        public ScaleMode ScaleMode;
    }

    public partial class ApplyToMesh : MonoBehaviour
    {
        public MediaPlayer Player;
        public string TexturePropertyName;
    }
}
