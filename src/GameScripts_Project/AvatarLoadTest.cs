/*
 * While enabled, listens for the FBX avatar load message and renames the delivered GameObject and
 * doubles its scale; the other lifecycle overrides do nothing.
 */
using UnityEngine;
using com.ootii.Messages;
using FrameWork;

namespace Main_UI
{
internal class AvatarLoadTest : HFGenerateBase
{
    public override void Init()
    {
    }

    public override void Awake()
    {
        
    }

    public override void Start()
    {

    }

    public override void Update()
    {
    }

    public override void OnEnable()
    {
        MessageDispatcher.AddListener(VrDispMessageType.MsgLoadFbxAvatar.ToString(), LoadFbxAvatar);
    }

    void LoadFbxAvatar(IMessage rMessage)
    {
        GameObject go = rMessage.Data as GameObject;
        go.name = "王小明";
        go.transform.localScale = new Vector3(2, 2, 2);
    }
    
    public override void OnDisable()
    {
        // Removal mirrors OnEnable, so repeated enable cycles do not register the handler twice.
        MessageDispatcher.RemoveListener(VrDispMessageType.MsgLoadFbxAvatar.ToString(), LoadFbxAvatar);
    }

    public override void OnDestroy()
    {
    }
}
}
