/*
 * Drives one avatar entry in a selectable list. Start labels child 0 with the avatar's name, in
 * white when avatar.ae is true and red otherwise, and hooks up the click handler. Each click
 * toggles the marker in child 1 and adds or removes avatar.id in the avatar manager's
 * SelectwsAvatarFrames. SetMicImage switches which of children 2 and 3 is shown.
 */
using FrameWork;
using System;
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine.UI;
using UnityEngine;
using Main_UI;
using Debug = UnityEngine.Debug;

namespace Main_UI
{
    class UIAvatarButtonClick : HFGenerateBase
    {
        /// <summary>
        /// Must be assigned before Start runs, because Start reads its ae and name and the click
        /// handler reads its id.
        /// </summary>
        public WsAvatarFrame avatar;
        public override void Start()
        {
            if (avatar.ae)
            {
                BaseMono.transform.GetChild(0).GetComponent<Text>().color = Color.white;
                BaseMono.transform.GetChild(0).GetComponent<Text>().text = avatar.name;
            }
            else
            {
                BaseMono.transform.GetChild(0).GetComponent<Text>().color = Color.red;
                BaseMono.transform.GetChild(0).GetComponent<Text>().text = avatar.name;
            }
            BaseMono.GetComponent<Button>().onClick.AddListener(ButtonClick);
        }
        /// <summary>
        /// True hides child 2 and shows child 3, and false does the reverse, so exactly one of the
        /// two is active.
        /// </summary>
        public void SetMicImage(bool Open)
        {
            if (Open == true)
            {
                BaseMono.transform.GetChild(2).gameObject.SetActive(false);
                BaseMono.transform.GetChild(3).gameObject.SetActive(true);
            }
            else
            {
                BaseMono.transform.GetChild(2).gameObject.SetActive(true);
                BaseMono.transform.GetChild(3).gameObject.SetActive(false);
            }
        }
        void ButtonClick()
        {
            // The active state of child 1 is the selection flag itself, and no separate field
            // tracks it.
            if (BaseMono.transform.GetChild(1).gameObject.activeSelf == false)
            {
                BaseMono.transform.GetChild(1).gameObject.SetActive(true);
                GameManager.Instance.avatarManager.SelectwsAvatarFrames.Add(avatar.id);
            }
            else
            {
                BaseMono.transform.GetChild(1).gameObject.SetActive(false);
                if (GameManager.Instance.avatarManager.SelectwsAvatarFrames.Contains(avatar.id))
                {
                    GameManager.Instance.avatarManager.SelectwsAvatarFrames.Remove(avatar.id);
                }
                // Deselecting any one avatar raises CancelAllSelect. It also unticks the toggle at
                // parent child 0, child 1, and SetIsOnWithoutNotify keeps that toggle's
                // value-changed listeners from running.
                GameManager.Instance.avatarManager.CancelAllSelect = true;
                BaseMono.transform.parent.GetChild(0).GetChild(1).GetComponent<Toggle>().SetIsOnWithoutNotify(false);
            }
        }
    }
}
