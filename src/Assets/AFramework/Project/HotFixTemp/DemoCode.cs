/*
 * A hot-fix component whose lifecycle overrides do nothing, except Update, which calls the base
 * implementation.
 */
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Sockets;


namespace HotFix_Project
{
    public class DemoCode : HFGenerateBase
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

        public override void OnEnable()
        {

        }

        public override void OnDisable()
        {

        }

        public override void Update()
        {
            base.Update();
        }
    }
}
