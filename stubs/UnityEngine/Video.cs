// Stand-in for UnityEngine.Video.VideoPlayer: keeps url, loop, volume, frame and play state; Prepare raises
// prepareCompleted on the next frame (a 1280x720 picture of 250 frames: nothing is decoded); while playing, each
// frame advances one video frame and raises frameReady when sendFrameReadyEvents is set.
namespace UnityEngine.Video
{
    public partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public event EventHandler prepareCompleted;
        public event FrameReadyEventHandler frameReady;

        public string url { get; set; } = "";
        public bool isLooping { get; set; }
        public bool sendFrameReadyEvents { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Setting frame only stores the index, and the next playing frame continues from it plus
        /// one, unlike Unity, which seeks the video to that frame.
        /// </summary>
        public long frame { get; set; }
        public ulong frameCount { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public Texture texture { get; private set; }
        public readonly float[] directAudioVolume = { 1f };
        bool preparing, playOnPrepared;

        public void Prepare() => preparing = !isPrepared;
        public void Play() { if (isPrepared) isPlaying = true; else { preparing = true; playOnPrepared = true; } }
        public void Pause() { isPlaying = false; playOnPrepared = false; }
        public void Stop() { isPlaying = isPrepared = preparing = playOnPrepared = false; frame = 0; texture = null; }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) => directAudioVolume[trackIndex] = volume;

        void Update()
        {
            if (preparing)
            {
                preparing = false; isPrepared = true;
                width = 1280; height = 720; frameCount = 250;
                texture = new RenderTexture((int)width, (int)height, 0) { name = url };
                prepareCompleted?.Invoke(this);
                if (playOnPrepared) { playOnPrepared = false; isPlaying = true; }
                return;
            }
            if (!isPlaying) return;
            if (++frame >= (long)frameCount) { frame = 0; if (!isLooping) { isPlaying = false; return; } }
            if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
        }
    }
}
