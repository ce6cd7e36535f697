// Stand-in for FfmpegUnity's ffplay player: keeps input path, loop, audio source and run state; Init makes its
// video texture (a blank 1280x720 picture: nothing is decoded) on the next frame and raises FfinitDone; while
// running, time goes on with the frames.
using UnityEngine;
using UnityEngine.Events;

namespace FfmpegUnity
{
    public partial class FfmpegPlayerVideoTexture : MonoBehaviour
    {
        public Texture VideoTexture;
    }

    public partial class FfplayCommand : MonoBehaviour
    {
        public FfmpegPlayerVideoTexture VideoTexture;
        public AudioSource AudioSourceComponent;
        public string InputPath = "";
        public bool Loop;
        public bool ExecuteOnStart = true;
        public UnityEvent FfinitDone = new UnityEvent();
        public bool IsRunning { get; private set; }
        public bool IsPaused { get; private set; }
        public Vector2 RawVideoFrameSize { get; private set; }
        public float CurrentTime { get; private set; }
        public float Duration => IsRunning ? 60f : 0f;
        bool initing;

        public void Init() => initing = true;
        public void Play() { IsRunning = true; IsPaused = false; }
        public void TogglePause() => IsPaused = !IsPaused;
        public void SeekTime(float time) => CurrentTime = time;
        public void Dispose() { IsRunning = IsPaused = initing = false; CurrentTime = 0; }

        void Update()
        {
            if (initing)
            {
                initing = false; IsRunning = true; IsPaused = true;
                RawVideoFrameSize = new Vector2(1280, 720);
                if (VideoTexture != null) VideoTexture.VideoTexture = new Texture2D(1280, 720) { name = InputPath };
                FfinitDone.Invoke();
            }
            else if (IsRunning && !IsPaused) CurrentTime += Time.deltaTime;
        }
    }
}
