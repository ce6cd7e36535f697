/*
 * Plain data shapes for a schedule response: Scheduleinfo holds a status code, a message and a
 * list of ScheduleItemInfo entries, each with times, title, intro, cover and space id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

using MELTAVIA;
using MELTAVIA.Net;
using FrameWork;
using LitJson;

namespace Main_UI
{
    /// <summary>
    /// Every member is a public property named as the JSON key it holds, which is what LitJson's
    /// JsonMapper matches on.
    /// </summary>
    public class ScheduleItemInfo
    {
        public string createTime { get; set; }
        public string updateTime { get; set; }
        public int createUser { get; set; }
        public bool isDel { get; set; }
        public string scheduleId { get; set; }
        public string scheduleTitle { get; set; }
        public string scheduleIntro { get; set; }
        public string cover { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public string spaceId { get; set; }
    }
    public class Scheduleinfo
    {
        public int code { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Starts as an empty list, so code reading it before any data is set sees zero items.
        /// </summary>
        public List<ScheduleItemInfo> data = new List<ScheduleItemInfo>();
    }

}
