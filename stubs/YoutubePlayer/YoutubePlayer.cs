// Stand-in for the YouTube player plugin (YoutubePlayer): it keeps the url asked for and plays it through its
// VideoPlayer, where it has one (the stream address itself is not resolved: the page url is played).
using UnityEngine;
using UnityEngine.Video;

public partial class YoutubePlayer : MonoBehaviour
{
    public string youtubeUrl = "";
    public VideoPlayer videoPlayer;

    public void Play(string url)
    {
        youtubeUrl = url;
        if (videoPlayer == null) return;
        videoPlayer.url = url;
        videoPlayer.Play();
    }

    public void Stop() { if (videoPlayer != null) videoPlayer.Stop(); }
}
