namespace Dll_Project
{
    /// <summary>
    /// PPT的操作类型
    /// </summary>
    public enum PPTActionType
    {
        /// <summary>
        /// 1.打开PPT文件
        /// </summary>
        Open = 1,
        /// <summary>
        /// 2.关闭PPT文件
        /// </summary>
        Close,
        /// <summary>
        /// 3.旋转, 需要与物理引擎合作
        /// </summary>
        Rotate,
        /// <summary>
        /// 4.放大缩小
        /// </summary>
        Zoom,
        /// <summary>
        /// 5.平移 , 需要与物理引擎合作
        /// </summary>
        Move,
        /// <summary>
        /// 6.自动播放
        /// </summary>
        Play,
        /// <summary>
        /// 7.暂停
        /// </summary>
        Pause,
        /// <summary>
        /// 8.停止
        /// </summary>
        Stop,
        /// <summary>
        /// 9.翻页
        /// </summary>
        Page
    }

    /// <summary>
    /// PPT的文件类型
    /// </summary>
    public enum PPTFileType
    {
        /// <summary>
        /// 1.图片
        /// </summary>
        Picture = 1,
        /// <summary>
        /// 2.视频文档
        /// </summary>
        Mov,
        /// <summary>
        /// 3.直播
        /// </summary>
        Live,
        /// <summary>
        /// 4.模型文档
        /// </summary>
        Glb,
        /// <summary>
        /// 5.PDF文档
        /// </summary>
        Pdf,
        /// <summary>
        /// 6.全景文档
        /// </summary>
        Pano,
        /// <summary>
        /// 7.VR交互文档
        /// </summary>
        Link,
        /// <summary>
        /// 8.VR场景文件
        /// </summary>
        Scene,
        /// <summary>
        /// 9.模型播放
        /// </summary>
        SceneModel,
        /// <summary>
        /// 10.交互订单生成
        /// </summary>
        CommitOrder
    }
}
