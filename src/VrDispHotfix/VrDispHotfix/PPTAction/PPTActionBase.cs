/*
 * Base for the per-file-type step handlers: Start registers the handler with SuperPPTController,
 * and subclasses override ClearData and DealStepAction, calling the base DealStepAction to log the
 * step id and fileType.
 */
namespace Dll_Project
{
    public class PPTActionBase : HFGenerateBase
    {
        /// <summary>
        /// Set by each subclass in its Init.
        /// </summary>
        public PPTFileType fileType;

        public override void Init()
        {
            base.Init();
        }
        public override void Awake()
        {
            base.Awake();
        }
        public override void OnEnable()
        {
            base.OnEnable();
        }
        public override void OnDisable()
        {
            base.OnDisable();
        }

        public override void Start()
        {
            base.Start();
            SuperPPTController.Ins.RegisterStepActionScript(this);
        }
        //清理上一个文件的相关数据
        public virtual void ClearData()
        {

        }
        public virtual void DealStepAction(PPTStepAction action)
        {
            MyDebuger.Ins.Log("DealStepAction step action id = " + action.id + " filetype " + fileType.ToString());
        }
    }
}
