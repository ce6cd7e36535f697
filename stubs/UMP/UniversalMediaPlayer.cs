// Stand-in for Universal Media Player (UMP): keeps path, volume, loop, mute and play state; Prepare (or Play)
// makes it ready on the next frame and raises Prepared(width, height); while playing, each frame raises Playing
// (once), ImageReady with its texture and PositionChanged (nothing is decoded: a 1280x720 picture, 60 s long).
using System;
using UnityEngine;

namespace UMP
{
    public partial class UniversalMediaPlayer : MonoBehaviour
    {
        public partial class PlayerEventManager
        {
            public event Action PlayerPlayingListener;
            public event Action<Texture2D> PlayerImageReadyListener;
            public event Action<int, int> PlayerPreparedListener;
            public event Action<float> PlayerPositionChangedListener;
            public void RemoveAllEvents() { PlayerPlayingListener = null; PlayerImageReadyListener = null; PlayerPreparedListener = null; PlayerPositionChangedListener = null; }
            internal void Playing() => PlayerPlayingListener?.Invoke();
            internal void ImageReady(Texture2D t) => PlayerImageReadyListener?.Invoke(t);
            internal void Prepared(int w, int h) => PlayerPreparedListener?.Invoke(w, h);
            internal void Position(float p) => PlayerPositionChangedListener?.Invoke(p);
        }

        public PlayerEventManager EventManager { get; } = new PlayerEventManager();
        public string Path { get; set; } = "";
        public float Volume { get; set; } = 100;
        public bool Loop { get; set; }
        public bool Mute { get; set; }
        public GameObject[] RenderingObjects { get; set; }
        public bool IsReady { get; private set; }
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// Once ready, the size here is always 1280x720, where UMP reports the opened media's own
        /// size; before that, both read 0.
        /// </summary>
        public int VideoWidth => IsReady ? 1280 : 0;
        public int VideoHeight => IsReady ? 720 : 0;
        /// <summary>
        /// The length here is a fixed 60000 ms, not the length of the media at Path.
        /// </summary>
        public long Length => IsReady ? 60000 : 0;
        public long Time { get; private set; }
        public float Position { get => Length == 0 ? 0 : Time / (float)Length; set => Time = (long)(value * Length); }
        bool preparing, play, announced;
        Texture2D picture;

        public void Prepare() => preparing = !IsReady;
        public void Play() { if (IsReady) IsPlaying = true; else { preparing = true; play = true; } }
        public void Pause() => IsPlaying = false;
        public void Stop() => Stop(true);
        public void Stop(bool resetTexture) { IsPlaying = IsReady = preparing = play = announced = false; Time = 0; }

        void Update()
        {
            if (preparing)
            {
                preparing = false; IsReady = true;
                picture = new Texture2D(VideoWidth, VideoHeight) { name = Path };
                EventManager.Prepared(VideoWidth, VideoHeight);
                if (play) { play = false; IsPlaying = true; }
                return;
            }
            if (!IsPlaying) return;
            if (!announced) { announced = true; EventManager.Playing(); }
            Time += (long)(UnityEngine.Time.deltaTime * 1000);
            if (Time >= Length) { Time = 0; if (!Loop) { IsPlaying = false; return; } }
            // Every frame passes the same blank texture, made at preparation; unlike UMP, no video
            // frame is ever decoded into it.
            EventManager.ImageReady(picture);
            EventManager.Position(Position);
        }
    }
}
