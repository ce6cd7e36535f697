/*
 * Routes video-control messages from the message dispatcher to a player component on the sender's
 * GameObject. It uses UMP's UniversalMediaPlayer when the current scene prefix equals "a", the
 * Ffmpeg-based FfplayCommand for any other prefix, and AVPro's MediaPlayer for a separate set of
 * messages. Start registers every listener. An init message carrying a CustomVideoPlayer has to
 * come first, because it adds or reuses the player components on ContorlObj and binds them to the
 * render objects. Later commands find the player through the message Sender, and queries reply
 * with a new message that carries that same sender. OnDisable disposes the FfplayCommands in the
 * scene.
 */
using com.ootii.Messages;
using FfmpegUnity;
using RenderHeads.Media.AVProVideo;
using System;
using UMP;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace HotFix_Project
{
    class VRSDKVideoPlayerController : HFGenerateBase
    {
        /// <summary>
        /// The InitVideoPlayer and InitShowDefaultPic messages both go to the same handler.
        /// Ffmpeg-side and AVPro-side commands use different message names, so the caller picks the
        /// backend by the message it sends, while the UMP/Ffmpeg choice is made inside each handler
        /// from the scene prefix.
        /// </summary>
        public override void Start()
        {
            //VR设备的UMP视频播放器
            MessageDispatcher.AddListener(VrDispMessageType.InitVideoPlayer.ToString(), InitVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.InitShowDefaultPic.ToString(), InitVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.PauseVideo.ToString(), Ffmpeg_PauseVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.PlayVideo.ToString(), Ffmpeg_PlayVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.StopVideo.ToString(), Ffmpeg_StopVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.MuteVideo.ToString(), Ffmpeg_MuteVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.SeekVideo.ToString(), Ffmpeg_SeekVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.SetVolumeVideo.ToString(), Ffmpeg_SetVolumeVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.SendVideoDuration.ToString(), Ffmpeg_SendDurationVideo);
            MessageDispatcher.AddListener(VideoPlugingOrder.SendVideoCurrentTime.ToString(), Ffmpeg_SendCurrentTimeVideo);
            MessageDispatcher.AddListener(VideoPlugingOrder.SendVideoIsPlay.ToString(), SendVideoIsPlay);
            MessageDispatcher.AddListener(VideoPlugingOrder.GetVideoTexture.ToString(), SendVideoTexture);
            //VR设备的UMP视频播放器

            //AVPor视频播放器
            MessageDispatcher.AddListener(VideoPlugingOrder.InitAVProVideoPlayer.ToString(), InitAvProVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.PausedAVProVideo.ToString(), AvPro_PauseVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.PlaydAVProVideo.ToString(), AvPro_PlayVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.StopdAVProVideo.ToString(), AvPro_StopVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.MutedAVProVideo.ToString(), AvPro_MuteVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.SeekedAVProVideo.ToString(), AvPro_SeekVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.SetVolumeAVProVideo.ToString(), AvPro_SetVolumeVideoPlayer);
            MessageDispatcher.AddListener(VideoPlugingOrder.SendAVProVideoDuration.ToString(), AvPro_SendDurationVideo);
            MessageDispatcher.AddListener(VideoPlugingOrder.SendAvProVideoTime.ToString(), AvPro_SendCurrentTimeVideo);
            MessageDispatcher.AddListener(VideoPlugingOrder.SendAVProVideoIsPlay.ToString(), AvPro_SendVideoIsPlay);
            //AVPor视频播放器
        }

        /// <summary>
        /// Sends nothing when no FfmpegPlayerVideoTexture has been attached yet. If the component
        /// exists but its texture is not created yet, the reply is deferred to FfinitDone. Because
        /// InitVideoPlayer clears FfinitDone listeners before it calls Init, a deferred reply
        /// registered before a later init is dropped.
        /// </summary>
        private void SendVideoTexture(IMessage rMessage)
        {
            // A Sender that is not a GameObject makes the "as" cast yield null, and the
            // TryGetComponent call then throws NullReferenceException.
            var ContorlObj = rMessage.Sender as GameObject;
            if (ContorlObj.TryGetComponent<FfplayCommand>(out FfplayCommand ffplay))
            {
                if (ffplay.VideoTexture == null)
                {
                    return;
                }
                if (ffplay.VideoTexture.VideoTexture != null)
                {
                    MessageDispatcher.SendMessage(ContorlObj, VideoPlugingOrder.OnGetVideoTexture.ToString(), ffplay.VideoTexture.VideoTexture);

                }
                else
                {
                    ffplay.FfinitDone.AddListener(() =>
                    {
                        MessageDispatcher.SendMessage(ContorlObj, VideoPlugingOrder.OnGetVideoTexture.ToString(), ffplay.VideoTexture.VideoTexture);

                    });
                }
            }
        }

        /// <summary>
        /// Reports only FfplayCommand.IsRunning and has no UMP branch, so a sender that only has a
        /// UniversalMediaPlayer gets no reply.
        /// </summary>
        private void SendVideoIsPlay(IMessage rMessage)
        {
            var ContorlObj = rMessage.Sender as GameObject;
            if (ContorlObj.TryGetComponent<FfplayCommand>(out FfplayCommand ffplay))
            {
                MessageDispatcher.SendMessage(ContorlObj, VideoPlugingOrder.OnSendVideoIsPlay.ToString(), ffplay.IsRunning);
            }
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// FindObjectsOfType returns only active objects by default. Every active FfplayCommand in
        /// the scene is disposed, not only the ones set up here, before the base teardown runs.
        /// </summary>
        public override void OnDisable()
        {
            var FfplayCommands = GameObject.FindObjectsOfType<FfplayCommand>();
            foreach (var ffplay in FfplayCommands)
            {
                if (ffplay != null)
                {
                    ffplay.Dispose();

                }
            }
            base.OnDisable();
        }


        /// <summary>
        /// The message data is a CustomVideoPlayer that gives the control object, URL, render
        /// targets, loop, volume, autostart and the default-picture flag. Both branches reuse a
        /// player component that is already on ContorlObj, or add one.
        /// </summary>
        private void InitVideoPlayer(IMessage msg)
        {
            var cvp = msg.Data as CustomVideoPlayer;


            // Any other prefix, including null, falls to the Ffmpeg branch, because string == with
            // null is simply false.
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                UMP.UniversalMediaPlayer ump = null;

                if (cvp.ContorlObj.GetComponent<UMP.UniversalMediaPlayer>())
                {
                    ump = cvp.ContorlObj.GetComponent<UMP.UniversalMediaPlayer>();
                }
                else
                {
                    ump = cvp.ContorlObj.AddComponent<UMP.UniversalMediaPlayer>();
                }

                // Stops a stream that is still playing before its path, targets and events are
                // replaced and Play is called again.
                if (ump.IsPlaying)
                {
                    ump.Stop();

                }
                ump.Path = cvp.url;
                GameManager.Instance.bigScreenController.UnloadScreenTextrue();
                ump.RenderingObjects = cvp.RenderObj;
                ump.Loop = cvp.isloop;
                // UMP receives cvp.vol unchanged, while the Ffmpeg branch divides it by 100 for
                // AudioSource's 0–1 range; a vol of 80 stays 80 here and becomes 0.8 there.
                ump.Volume = cvp.vol;
                // Clearing the events stops listeners from earlier inits on a reused component
                // from firing again. The new listener announces OnInitshowDefaultPicDone when the
                // player reports playing.
                ump.EventManager.RemoveAllEvents();
                ump.EventManager.PlayerPlayingListener += () =>
                {
                    MessageDispatcher.SendMessage(VideoPlugingOrder.OnInitshowDefaultPicDone.ToString());

                };
                ump.Play();
            }
            else
            {
                FfplayCommand Ffplay = null;
                if (cvp.ContorlObj.GetComponent<FfplayCommand>())
                {
                    Ffplay = cvp.ContorlObj.GetComponent<FfplayCommand>();
                }
                else
                {
                    Ffplay = cvp.ContorlObj.AddComponent<FfplayCommand>();
                }
                // Dispose runs before InputPath and the other settings change, so a reused
                // component releases its previous stream; it is also called on a newly added
                // component.
                Ffplay.Dispose();

                Ffplay.InputPath = cvp.url;

                if (!cvp.ContorlObj.TryGetComponent<AudioSource>(out AudioSource audioSource))
                {
                    audioSource = cvp.ContorlObj.AddComponent<AudioSource>();
                }
                Ffplay.AudioSourceComponent = audioSource;
                // cvp.vol is treated as a percentage here; for example, 50 gives an AudioSource
                // volume of 0.5.
                Ffplay.AudioSourceComponent.volume = cvp.vol / 100f;

                if (!cvp.ContorlObj.TryGetComponent<FfmpegPlayerVideoTexture>(out FfmpegPlayerVideoTexture texture))
                {
                    texture = cvp.ContorlObj.AddComponent<FfmpegPlayerVideoTexture>();
                }
                // Destroys the texture left from the previous init at once, rather than at the end
                // of the frame as Destroy would.
                if (texture.VideoTexture != null)
                {
                    GameObject.DestroyImmediate(texture.VideoTexture);
                }
                Ffplay.VideoTexture = texture;
                // Must run before Init and before the listener below is added, so that only this
                // init's callback (and any later SendVideoTexture reply) runs on completion.
                Ffplay.FfinitDone.RemoveAllListeners();

                Ffplay.Init();
                // While the stream initialises, each target shows the splash image: a RawImage
                // through its texture, a MeshRenderer through its first material.
                // Renderer.materials returns instanced copies, so only that renderer changes.
                if (cvp.InitShowDefaultPIC)
                {
                    for (int i = 0; i < cvp.RenderObj.Length; i++)
                    {
                        if (cvp.RenderObj[i].TryGetComponent<RawImage>(out RawImage img))
                        {
                            img.texture = VRSetVersionController.I.splashrawimage;
                        }
                        if (cvp.RenderObj[i].TryGetComponent<MeshRenderer>(out MeshRenderer renderer))
                        {
                            renderer.materials[0].mainTexture = VRSetVersionController.I.splashrawimage;
                        }
                    }
                }

                // On completion, every target is switched from the splash image to the decoded
                // video texture and OnInitshowDefaultPicDone is announced. Only after that are
                // loop applied and playback started, and playback starts only when autostart is
                // set.
                Ffplay.FfinitDone.AddListener(() =>
                {
                    Debug.Log("初始化完成");
                    for (int i = 0; i < cvp.RenderObj.Length; i++)
                    {
                        if (cvp.RenderObj[i].TryGetComponent<RawImage>(out RawImage img))
                        {
                            if (img != null)
                            {
                                img.texture = texture.VideoTexture;
                            }
                        }
                        if (cvp.RenderObj[i].TryGetComponent<MeshRenderer>(out MeshRenderer renderer))
                        {
                            if (renderer.materials[0] != null)
                            {
                                renderer.materials[0].mainTexture = texture.VideoTexture;
                            }
                        }

                    }
                    MessageDispatcher.SendMessage(VideoPlugingOrder.OnInitshowDefaultPicDone.ToString());
                    // Unity's overloaded == reports a destroyed component as null, so this skips
                    // the settings if the captured component was destroyed before the callback
                    // ran.
                    if (Ffplay != null)
                    {
                        Ffplay.Loop = cvp.isloop;
                        if (cvp.autostart)
                        {
                            Ffplay.Play();
                        }
                    }
                });
            }


        }



        /// <summary>
        /// UMP's Time is divided by 1000 before it is sent; for example, 65000 is sent as 65.0. The
        /// Ffmpeg value is sent as CurrentTime returns it.
        /// </summary>
        private void Ffmpeg_SendCurrentTimeVideo(IMessage rMessage)
        {
            var ContorlObj = rMessage.Sender as GameObject;
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                if (ContorlObj.TryGetComponent<UMP.UniversalMediaPlayer>(out UMP.UniversalMediaPlayer ump))
                {
                    MessageDispatcher.SendMessage(ContorlObj, VideoPlugingOrder.OnSendCurrentTimeVideo.ToString(), ump.Time / 1000f);
                }
            }
            else
            {
                if (ContorlObj.TryGetComponent<FfplayCommand>(out FfplayCommand ffplay))
                {

                    MessageDispatcher.SendMessage(ContorlObj, VideoPlugingOrder.OnSendCurrentTimeVideo.ToString(), ffplay.CurrentTime);
                }
            }
        }

        /// <summary>
        /// UMP's Length is divided by 1000 in the same way, so 120000 is sent as 120.0.
        /// </summary>
        private void Ffmpeg_SendDurationVideo(IMessage rMessage)
        {
            var ContorlObj = rMessage.Sender as GameObject;
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                if (ContorlObj.TryGetComponent<UMP.UniversalMediaPlayer>(out UMP.UniversalMediaPlayer ump))
                {
                    MessageDispatcher.SendMessage(ContorlObj, VideoPlugingOrder.OnSendDurationVideo.ToString(), ump.Length / 1000f);
                }
            }
            else
            {
                if (ContorlObj.TryGetComponent<FfplayCommand>(out FfplayCommand ffplay))
                {

                    MessageDispatcher.SendMessage(ContorlObj, VideoPlugingOrder.OnSendDurationVideo.ToString(), ffplay.Duration);
                }
            }
        }

        private void Ffmpeg_SeekVideoPlayer(IMessage rMessage)
        {
            var ContorlObj = rMessage.Sender as GameObject;
            // The data must be a boxed float; a boxed int or double throws InvalidCastException
            // when it is unboxed.
            var time = (float)rMessage.Data;
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                if (ContorlObj.TryGetComponent<UMP.UniversalMediaPlayer>(out UMP.UniversalMediaPlayer ump))
                {
                    Debug.Log(ump.Position + "             " + time);
                    // Times past the end are ignored in both branches. UMP's Position is a 0–1
                    // fraction: with a Length of 120000 and a time of 30, it becomes 30 / 120 =
                    // 0.25.
                    if (time <= (ump.Length / 1000f))
                    {
                        ump.Position = (time) / (ump.Length / 1000f);
                    }

                }
            }
            else
            {
                if (ContorlObj.TryGetComponent<FfplayCommand>(out FfplayCommand ffplay))
                {
                    if (time <= ffplay.Duration)
                    {
                        ffplay.SeekTime(time);
                    }
                }
            }
        }

        /// <summary>
        /// Works as a toggle. UMP pauses when playing and plays otherwise; a running Ffmpeg player
        /// goes through TogglePause, and one that is not running is started with Play.
        /// </summary>
        private void Ffmpeg_PauseVideoPlayer(IMessage msg)
        {
            var ContorlObj = msg.Sender as GameObject;
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                if (ContorlObj.TryGetComponent<UMP.UniversalMediaPlayer>(out UMP.UniversalMediaPlayer ump))
                {
                    if (ump.IsPlaying)
                    {
                        ump.Pause();
                    }
                    else
                    {
                        ump.Play();
                    }
                }
            }
            else
            {
                if (ContorlObj.TryGetComponent<FfplayCommand>(out FfplayCommand ffplay))
                {
                    if (ffplay.IsRunning)
                    {
                        ffplay.TogglePause();
                    }
                    else
                    {
                        ffplay.Play();
                    }
                }
            }

        }
        private void Ffmpeg_PlayVideoPlayer(IMessage msg)
        {
            var ContorlObj = msg.Sender as GameObject;
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                if (ContorlObj.TryGetComponent<UMP.UniversalMediaPlayer>(out UMP.UniversalMediaPlayer ump))
                {
                    ump.Play();
                }
            }
            else
            {
                if (ContorlObj.TryGetComponent<FfplayCommand>(out FfplayCommand ffplay))
                {

                    ffplay.Play();
                }
            }
        }
        /// <summary>
        /// The Ffmpeg player is disposed rather than paused. This is the same call InitVideoPlayer
        /// uses to release a previous stream.
        /// </summary>
        private void Ffmpeg_StopVideoPlayer(IMessage msg)
        {
            var ContorlObj = msg.Sender as GameObject;
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                if (ContorlObj.TryGetComponent<UMP.UniversalMediaPlayer>(out UMP.UniversalMediaPlayer ump))
                {
                    ump.Stop(true);
                }
            }
            else
            {
                if (ContorlObj.TryGetComponent<FfplayCommand>(out FfplayCommand ffplay))
                {

                    ffplay.Dispose();
                }
            }
        }

        /// <summary>
        /// The data must be a boxed bool. The Ffmpeg branch mutes the AudioSource that
        /// InitVideoPlayer attached, so it throws if no init has assigned AudioSourceComponent.
        /// </summary>
        private void Ffmpeg_MuteVideoPlayer(IMessage msg)
        {
            var IsMuted = (bool)msg.Data;
            var ContorlObj = msg.Sender as GameObject;
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                if (ContorlObj.TryGetComponent<UMP.UniversalMediaPlayer>(out UMP.UniversalMediaPlayer ump))
                {
                    ump.Mute = IsMuted;
                }
            }
            else
            {
                if (ContorlObj.TryGetComponent<FfplayCommand>(out FfplayCommand ffplay))
                {
                    ffplay.AudioSourceComponent.mute = IsMuted;
                }
            }
        }


        /// <summary>
        /// The same 0–100 value goes to both players: UMP takes it as it is, and the AudioSource
        /// takes vol / 100. Only this branch checks AudioSourceComponent for null.
        /// </summary>
        private void Ffmpeg_SetVolumeVideoPlayer(IMessage msg)
        {
            var vol = (float)msg.Data;
            var ContorlObj = msg.Sender as GameObject;
            if (mStaticThings.I.now_ScenePrefix == "a")
            {
                if (ContorlObj.TryGetComponent<UMP.UniversalMediaPlayer>(out UMP.UniversalMediaPlayer ump))
                {
                    ump.Volume = vol;
                }
            }
            else
            {

                if (ContorlObj.TryGetComponent<FfplayCommand>(out FfplayCommand ffplay))
                {
                    if (ffplay.AudioSourceComponent != null)
                    {
                        ffplay.AudioSourceComponent.volume = vol / 100f;
                    }
                }
            }
        }


        /// <summary>
        /// Polls once per frame. It invokes Initdone as soon as the texture exists, or logs a
        /// localized info message once more than 3 seconds of Time.time have passed. If
        /// VideoTexture is or becomes null, the loop exits and neither happens.
        /// </summary>
        System.Collections.IEnumerator setTexture(FfplayCommand ffplayCommand, Action Initdone)
        {
            float start = Time.time;

            while (ffplayCommand.VideoTexture != null)
            {
                if (ffplayCommand.VideoTexture.VideoTexture != null)
                {
                    Initdone.Invoke();
                    yield break;
                }
                else if (Time.time - start > 3f)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController_BigScreen", "BigScreenController_5"));
                    yield break;
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Reuses or adds a MediaPlayer, sets loop, opens cvp.url as an absolute path or URL, and
        /// binds every render object. The done message is sent right after binding, without waiting
        /// for the media to load.
        /// </summary>
        private void InitAvProVideoPlayer(IMessage msg)
        {
            var cvp = msg.Data as CustomVideoPlayer;

            MediaPlayer mp;
            if (cvp.ContorlObj.GetComponent<MediaPlayer>())
            {
                mp = cvp.ContorlObj.GetComponent<MediaPlayer>();
            }
            else
            {
                mp = cvp.ContorlObj.AddComponent<MediaPlayer>();
            }

            mp.Loop = cvp.isloop;

            var mediaPath = new MediaPath(cvp.url, MediaPathType.AbsolutePathOrURL);
            mp.OpenMedia(mediaPath, true);
            // AVPro volume is 0–1, so cvp.vol is divided by 100 here, as in the Ffmpeg branch.
            mp.Control.SetVolume(cvp.vol / 100f);

            // A render object that has a CanvasRenderer gets a DisplayUGUI scaled to fit; any
            // other gets an ApplyToMesh using cvp.texturePropertyName. Display components already
            // present are reused.
            for (int i = 0; i < cvp.RenderObj.Length; i++)
            {
                if (cvp.RenderObj[i].GetComponent<CanvasRenderer>())
                {
                    var apply2UGUI = cvp.RenderObj[i].GetComponent<DisplayUGUI>();
                    if (apply2UGUI == null)
                    {
                        apply2UGUI = cvp.RenderObj[i].AddComponent<DisplayUGUI>();
                    }
                    if (apply2UGUI != null)
                    {
                        apply2UGUI.Player = mp;
                        apply2UGUI.ScaleMode = ScaleMode.ScaleToFit;
                    }
                }
                else
                {
                    var applyToMesh = cvp.RenderObj[i].GetComponent<ApplyToMesh>();
                    if (applyToMesh == null)
                    {
                        applyToMesh = cvp.RenderObj[i].AddComponent<ApplyToMesh>();
                    }
                    applyToMesh.TexturePropertyName = cvp.texturePropertyName;
                    applyToMesh.Player = mp;
                }
            }

            MessageDispatcher.SendMessage(VideoPlugingOrder.OnInitAVProVideoPlayerDone.ToString());
            if (cvp.autostart)
            {
                mp.Play();
            }
        }
        /// <summary>
        /// Each AVPro handler returns early on a null Sender. A non-null Sender that is not a
        /// GameObject still throws at GetComponent, and a sender without a MediaPlayer is ignored.
        /// </summary>
        private void AvPro_SendCurrentTimeVideo(IMessage msg)
        {
            if (msg.Sender == null)
            {
                return;
            }
            var ContorlObj = msg.Sender as GameObject;
            var mediaP = ContorlObj.GetComponent<MediaPlayer>();
            if (mediaP != null)
            {
                MessageDispatcher.SendMessage(ContorlObj, VideoPlugingOrder.OnSendAVProCurrentTimeVideo.ToString(), mediaP.Control.GetCurrentTime());
            }
        }
        /// <summary>
        /// Replies with the duration that mediaP.Info reports, with no unit conversion.
        /// </summary>
        private void AvPro_SendDurationVideo(IMessage msg)
        {
            if (msg.Sender == null)
            {
                return;
            }
            var ContorlObj = msg.Sender as GameObject;
            var mediaP = ContorlObj.GetComponent<MediaPlayer>();
            if (mediaP != null)
            {
                MessageDispatcher.SendMessage(ContorlObj, VideoPlugingOrder.OnSendAVProDurationVideo.ToString(), mediaP.Info.GetDuration());
            }
        }
        /// <summary>
        /// The data must be a boxed float, and it is passed to Control.Seek with no range check.
        /// </summary>
        private void AvPro_SeekVideoPlayer(IMessage msg)
        {
            if (msg.Sender == null)
            {
                return;
            }
            var ContorlObj = msg.Sender as GameObject;
            float time = (float)msg.Data;
            var mediaP = ContorlObj.GetComponent<MediaPlayer>();
            if (mediaP != null)
            {
                mediaP.Control.Seek(time);
            }
        }
        /// <summary>
        /// Only pauses; unlike Ffmpeg_PauseVideoPlayer, it does not toggle back to play.
        /// </summary>
        private void AvPro_PauseVideoPlayer(IMessage msg)
        {
            if (msg.Sender == null)
            {
                return;
            }
            var ContorlObj = msg.Sender as GameObject;
            var mediaP = ContorlObj.GetComponent<MediaPlayer>();
            if (mediaP != null)
            {
                mediaP.Control.Pause();
            }
        }
        private void AvPro_PlayVideoPlayer(IMessage msg)
        {
            if (msg.Sender == null)
            {
                return;
            }
            var ContorlObj = msg.Sender as GameObject;
            var mediaP = ContorlObj.GetComponent<MediaPlayer>();
            if (mediaP != null)
            {
                mediaP.Control.Play();
            }
        }
        /// <summary>
        /// Stop closes the media rather than rewinding it.
        /// </summary>
        private void AvPro_StopVideoPlayer(IMessage msg)
        {
            if (msg.Sender == null)
            {
                return;
            }
            var ContorlObj = msg.Sender as GameObject;
            var mediaP = ContorlObj.GetComponent<MediaPlayer>();
            if (mediaP != null)
            {
                mediaP.Control.CloseMedia();
            }
        }
        private void AvPro_MuteVideoPlayer(IMessage msg)
        {
            if (msg.Sender == null)
            {
                return;
            }
            var ContorlObj = msg.Sender as GameObject;
            var isMute = (bool)msg.Data;
            var mediaP = ContorlObj.GetComponent<MediaPlayer>();
            if (mediaP != null)
            {
                mediaP.AudioMuted = isMute;
            }
        }
        /// <summary>
        /// The value goes to SetVolume unscaled, whereas InitAvProVideoPlayer divides cvp.vol by
        /// 100.
        /// </summary>
        private void AvPro_SetVolumeVideoPlayer(IMessage msg)
        {
            if (msg.Sender == null)
            {
                return;
            }
            var ContorlObj = msg.Sender as GameObject;
            float vol = (float)msg.Data;
            var mediaP = ContorlObj.GetComponent<MediaPlayer>();
            if (mediaP != null)
            {
                mediaP.Control.SetVolume(vol);
            }
        }

        private void AvPro_SendVideoIsPlay(IMessage msg)
        {
            if (msg.Sender == null)
            {
                return;
            }
            var ContorlObj = msg.Sender as GameObject;
            var mediaP = ContorlObj.GetComponent<MediaPlayer>();
            if (mediaP != null)
            {
                MessageDispatcher.SendMessage(ContorlObj, VideoPlugingOrder.OnSendAVProVideoIsPlay.ToString(), mediaP.Control.IsPlaying());
            }
        }
    }
}
