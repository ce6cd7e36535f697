/*
 * Switches the local player's root object (MainVRROOT) between walking and a physics-driven flight
 * mode when a ChangeAvatarFlightModeReq message carrying a FlightInfo arrives. Entering flight
 * disables the CharacterController and turns on a CapsuleCollider and a gravity-free,
 * non-kinematic Rigidbody, creating them when absent. Leaving flight reverses these settings.
 * While flying, OnAvatarFlightTranslate tilts the root and the avatar to the camera pitch and
 * moves the Rigidbody. Update clamps the root's height to the vertical range given in the message.
 */
using FrameWork;
using HotFix_Project;
using UnityEngine;
using UnityEngine.Networking;
using com.ootii.Messages;

namespace HotFix_Project
{
    public class AvatarFlightController : HFGenerateBase
    {
        /// <summary>
        /// Returns the controller that most recently ran Awake; it stays null until the first
        /// Awake.
        /// </summary>
        public static AvatarFlightController Instance     //形象飞行控制器
        {
            get
            {
                return instance;
            }
        }
        //定义消息传递中的名称
        public static string ChangeAvatarFlightModeReq = "ChangeAvatarFlightModeReq";
        //单例模式
        private static AvatarFlightController instance = null;
        /// <summary>
        /// Written only from a FlightInfo message; both the height clamp in Update and
        /// OnAvatarFlightTranslate do nothing while it is false.
        /// </summary>
        private bool IsFlightingMode;   //此标志用来确认飞行状态是否开启
        /// <summary>
        /// Parent of the avatar model, looked up on the first translate call and reused afterwards.
        /// </summary>
        private Transform avatarObj = null;
        //玩家Collider
        private CapsuleCollider capsuleCollider;
        //玩家刚体
        private Rigidbody rigidbody;
        //玩家控制器
        private CharacterController controller;

        public override void Awake()
        {
            base.Awake();
            // A second Awake logs an error but still replaces the instance, so the newest
            // component wins.
            if (instance != null)
            {
                Debug.LogError("AvatarFlightController Instance already exist!!!");
            }
            instance = this;
        }

        public override void Start()
        {
            base.Start();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Paired with RemoveListener in OnDisable, so a disabled controller ignores flight
            // requests.
            MessageDispatcher.AddListener(ChangeAvatarFlightModeReq, OnChangeAvatarFlightMode);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(ChangeAvatarFlightModeReq, OnChangeAvatarFlightMode);
        }

        /// <summary>
        /// Defaults that apply until a message that turns flight on overwrites both bounds.
        /// </summary>
        private float maxPosY = 10f;

        private float minPosY = -10f;

        public override void Update()
        {
            base.Update();

            // Both bounds are inclusive and only y is rewritten. Example: with maxPosY 10, a root
            // at (3, 12.5, 4) is set to (3, 10, 4).
            if (IsFlightingMode)
            {
                if (mStaticThings.I.MainVRROOT.position.y >= maxPosY)
                {
                    mStaticThings.I.MainVRROOT.position = new UnityEngine.Vector3(mStaticThings.I.MainVRROOT.position.x, maxPosY, mStaticThings.I.MainVRROOT.position.z);
                }
                else if (mStaticThings.I.MainVRROOT.position.y <= minPosY)
                {
                    mStaticThings.I.MainVRROOT.position = new UnityEngine.Vector3(mStaticThings.I.MainVRROOT.position.x, minPosY, mStaticThings.I.MainVRROOT.position.z);
                }
            }
        }

        void OnChangeAvatarFlightMode(IMessage rMessage)
        {
            if (rMessage != null)
            {
                // A message whose Data is not a FlightInfo is ignored, and the current mode is
                // kept.
                FlightInfo flightInfo = rMessage.Data as FlightInfo;
                if (flightInfo != null)
                {
                    this.IsFlightingMode = flightInfo.IsStartFlightMode;

                    if (IsFlightingMode)
                    {
                        minPosY = flightInfo.minPosY;
                        maxPosY = flightInfo.maxPosY;
                        // The controller is switched off so that only the Rigidbody moves the root
                        // while flying.
                        controller = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
                        if (controller != null)
                        {
                            controller.enabled = false;
                        }
                        capsuleCollider = mStaticThings.I.MainVRROOT.gameObject.GetComponent<CapsuleCollider>();
                        // Only a newly added collider is sized here; an existing one keeps its
                        // dimensions until OnChangeCapsuleColliderSize runs.
                        if (capsuleCollider == null)
                        {
                            capsuleCollider = mStaticThings.I.MainVRROOT.gameObject.AddComponent<CapsuleCollider>();
                            Vector3 boundSize = AvatarBodyMgr.Instance.GetAvatarModel(mStaticThings.I.mAvatarID).GetComponentInChildren<SkinnedMeshRenderer>().bounds.size;
                            Debug.Log(boundSize);
                            capsuleCollider.height = boundSize.y;
                            // Example: mesh bounds of 0.6 x 1.8 x 0.4 give height 1.8, radius 0.3
                            // and center y 0.9, so the capsule's base sits at the root's origin.
                            capsuleCollider.radius = Mathf.Max(boundSize.x, boundSize.z) / 2f;
                            capsuleCollider.center = new Vector3(0, boundSize.y / 2f, 0);
                        }
                        capsuleCollider.enabled = true;
                        rigidbody = mStaticThings.I.MainVRROOT.gameObject.GetComponent<Rigidbody>();
                        // Mass, drag and gravity are set only when the component is created; a
                        // Rigidbody that already exists keeps its own settings.
                        if (rigidbody == null)
                        {
                            rigidbody = mStaticThings.I.MainVRROOT.gameObject.AddComponent<Rigidbody>();
                            rigidbody.useGravity = false;
                            rigidbody.mass = 100f;
                            rigidbody.drag = 10f;
                            rigidbody.angularDrag = 10f;
                        }
                        // Non-kinematic so that the capsule's collisions push the root.
                        rigidbody.isKinematic = false;
                    }
                    else
                    {
                        //关闭碰撞体
                        controller = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
                        // When leaving flight, the collider and Rigidbody are kept but disabled or
                        // made kinematic, so the next flight reuses them.
                        if (controller != null)
                        {
                            controller.enabled = true;
                        }
                        capsuleCollider = mStaticThings.I.MainVRROOT.gameObject.GetComponent<CapsuleCollider>();
                        if (capsuleCollider != null)
                        {
                            capsuleCollider.enabled = false;
                        }
                        rigidbody = mStaticThings.I.MainVRROOT.gameObject.GetComponent<Rigidbody>();
                        if (rigidbody != null)
                        {
                            rigidbody.isKinematic = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// direct is a world-space offset applied once per call without time scaling, so the caller
        /// supplies the displacement for each step.
        /// </summary>
        public void OnAvatarFlightTranslate(UnityEngine.Vector3 direct)
        {
            if (IsFlightingMode)
            {
                //位移根对象
                mStaticThings.I.MainVRROOT.transform.eulerAngles = new UnityEngine.Vector3(mStaticThings.I.thirdPersonCamera.eulerAngles.x, mStaticThings.I.MainVRROOT.transform.eulerAngles.y, mStaticThings.I.MainVRROOT.transform.eulerAngles.z);
                //位移形象对象
                if (avatarObj == null)
                {
                    avatarObj = AvatarBodyMgr.Instance.GetAvatarModel(mStaticThings.I.mAvatarID).parent;
                }
                avatarObj.eulerAngles = new UnityEngine.Vector3(mStaticThings.I.thirdPersonCamera.eulerAngles.x, avatarObj.eulerAngles.y, avatarObj.eulerAngles.z);
                // Uses the Rigidbody field stored when flight started; the move is skipped while
                // that field is null.
                if (rigidbody != null)
                {
                    rigidbody.MovePosition(rigidbody.position + direct);
                }
            }
        }

        /// <summary>
        /// Resizes an existing capsule from the current avatar's mesh bounds with the same formula
        /// used when flight starts; it does nothing when no capsule is present.
        /// </summary>
        public void OnChangeCapsuleColliderSize()
        {
            CapsuleCollider capsuleCollider = mStaticThings.I.MainVRROOT.gameObject.GetComponent<CapsuleCollider>();
            if (capsuleCollider != null)
            {
                Vector3 boundSize = AvatarBodyMgr.Instance.GetAvatarModel(mStaticThings.I.mAvatarID).GetComponentInChildren<SkinnedMeshRenderer>().bounds.size;
                Debug.Log(boundSize);
                capsuleCollider.height = boundSize.y;
                capsuleCollider.radius = Mathf.Max(boundSize.x, boundSize.z) / 2f;
                capsuleCollider.center = new Vector3(0, boundSize.y / 2f, 0);
            }
        }
    }

    /// <summary>
    /// Payload of ChangeAvatarFlightModeReq; minPosY and maxPosY are read only when
    /// IsStartFlightMode is true.
    /// </summary>
    class FlightInfo
    {
        public bool IsStartFlightMode;
        public float minPosY;
        public float maxPosY;

        public FlightInfo()
        {

        }
    }
}
