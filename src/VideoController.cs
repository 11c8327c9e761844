/*
 * Switches which of the play and pause buttons is visible, copies the UniversalMediaPlayer
 * position into the slider and stops playback on exit. The methods are called from outside; Start
 * only hides the play button.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class VideoController : MonoBehaviour {

    public Button playbtn, pausebtn;
    public Slider videoslider;
    public UniversalMediaPlayer ump;
    public Image videoimg;
    // Use this for initialization
    void Start () {
        // Hiding only playbtn leaves the pause button showing, the look used while a video plays.
        playbtn.gameObject.SetActive(false);
    }
    /// <summary>
    /// 暂停时播放图片显示，暂停图片隐藏
    /// </summary>
    public void PlayVideoBtn()
    {
        pausebtn.gameObject.SetActive(true);
        playbtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// 播放时暂停图片显示，播放图片隐藏
    /// </summary>
    public void PauseVideoBtn()
    {
        playbtn.gameObject.SetActive(true);
        pausebtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// 进度条同步为当前播放进度
    /// </summary>

    public void VideoSliderOnChange()
    {
        // The slider takes the player's Position value unchanged, without any scaling.
        videoslider.value = ump.Position;
    }

    /// <summary>
    /// 退出视频播放 关闭视频窗口 停止视频
    /// </summary>
    public void ExitVideo()
    {
        // Playback is stopped before Path is cleared and the video image hidden, leaving the
        // player with no media set.
        ump.Stop();
        ump.Path = string.Empty;
        this.videoimg.gameObject.SetActive(false);
    }

}
