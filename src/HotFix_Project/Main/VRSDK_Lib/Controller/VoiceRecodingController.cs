/*
 * Handles a VoiceResult message by sending the recognized text to the voice server's
 * /audio/textprocess endpoint. A non-empty ResponseText is then sent to /audio by IE_getvoice. The
 * reply's base64 WAV is decoded into a mono AudioClip and played on the AudioSource. getvoice
 * performs the same /audio request and playback through the WebRequest helper. The listener is
 * added in Start and removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using com.ootii.Messages;
using HotFix_Project;
using LitJson;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.Networking;

namespace HotFix_Project
{
    public class VoiceRecodingController : HFGenerateBase
    {
        public AudioSource AudioSource;
        public int m_Page;
        /// <summary>
        /// Holds the lambda so that OnDestroy can remove the same delegate instance.
        /// </summary>
        private MessageHandler onVoiceResult;
        
        public override void Init()
        {

        }

        public override void Awake()
        {
            // The AudioSource is set only when ExtralDatas has at least one entry; otherwise it
            // stays unassigned.
            if (BaseMono.ExtralDatas.Length>0)
            {
                AudioSource = BaseMono.ExtralDatas[0].Target.GetComponent<AudioSource>();
            }
            
        }
        public override void Start()
        {
            MessageDispatcher.AddListener(VoiceDispMessageType.VoiceResult.ToString(), onVoiceResult = (msg) =>
            {
                AudioRecodingResult result = msg.Data as AudioRecodingResult;
                Debug.LogWarning("收到消息 ： " + result.result);
                WebRequest.GetTxt(mStaticThings.I.voiceserver + "/audio/textprocess",
                new System.Collections.Generic.Dictionary<string, object>()
                    {
                    { "text", result.result }
                    }
               , res =>
               {

                   if (res.Error == null)
                   {
                       var sjson = JsonMapper.ToObject(res.txt);

                        // An empty ResponseText stops the chain and nothing is played.
                        if (sjson["ResponseText"].ToString() != "")
                        {
                            Debug.LogWarning(sjson["ResponseText"].ToString());
                            mStaticThings.I.StartCoroutine(IE_getvoice(sjson["ResponseText"].ToString()));
                        }
                        else
                        {
                            Debug.LogWarning("NoPass On /apiversion/getscenes");
                        }
                    }
               },
               err => { });
            });
        }
        /// <summary>
        /// Sends the text, the apikey as the session and type 101010 to /audio, then plays the
        /// returned audio.
        /// </summary>
        public void getvoice(string txt)
        {
            WebRequest.GetTxt(mStaticThings.I.voiceserver + "/audio",
                new System.Collections.Generic.Dictionary<string, object>()
                    {
                    { "text", txt },
                    { "session", mStaticThings.apikey },
                    { "type", "101010" }
                    }
               , res =>
               {

                   if (res.Error == null)
                   {
                       var sjson = JsonMapper.ToObject(res.txt);
                       // Plays the reply only when its SessionId equals the apikey that was sent
                       // as the session.
                       if (sjson["SessionId"].ToString() == mStaticThings.apikey)
                       {
                           WAV wav = new WAV(System.Convert.FromBase64String(sjson["Audio"].ToString()));
                           // Builds a one-channel clip from the WAV's sample count and frequency
                           // and fills it with the left channel only.
                           AudioClip audioclip = AudioClip.Create("test", wav.SampleCount, 1, wav.Frequency, false);
                           audioclip.SetData(wav.LeftChannel, 0);
                           AudioSource.clip = audioclip;
                           AudioSource.Play();
                       }
                       else
                       {
                           Debug.LogWarning("NoPass On /apiversion/getscenes");
                       }
                   }
               },
               err => { });
        }
        IEnumerator IE_getvoice(string txt)
        {
            // Sends the same three parameters as getvoice, placed into a GET query string.
            string url = mStaticThings.I.voiceserver + "/audio" + "?text=" + txt + "&session=" + mStaticThings.apikey + "&type=101010";
            UnityWebRequest uwr = UnityWebRequest.Get(url);
            yield return uwr.SendWebRequest();
            if (uwr.error == null)
            {
                var sjson = JsonMapper.ToObject(uwr.downloadHandler.text);
                if (sjson["SessionId"].ToString() == mStaticThings.apikey)
                {
                    WAV wav = new WAV(System.Convert.FromBase64String(sjson["Audio"].ToString()));
                    AudioClip audioclip = AudioClip.Create("test", wav.SampleCount, 1, wav.Frequency, false);
                    audioclip.SetData(wav.LeftChannel, 0);
                    AudioSource.clip = audioclip;
                    AudioSource.Play();
                }
                else
                {
                    Debug.LogWarning("NoPass On /apiversion/getscenes");
                }
            }
            else
            {
                Debug.LogWarning(uwr.error);
            }
            // The request is disposed on both the success path and the error path.
            uwr.Dispose();
        }
        public override void OnEnable()
        {

        }
        public override void OnDisable()
        {

        }


        public override void Update()
        {
        }

        public override void OnDestroy()
        {
            MessageDispatcher.RemoveListener(VoiceDispMessageType.VoiceResult.ToString(), onVoiceResult);
        }
    }
}
