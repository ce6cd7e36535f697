/*
 * Encodes and decodes the share announcement as a comma-separated string made of four parts: the
 * share flag as 1 or 0, the share type, the excluded player IDs joined by '-', and the panel name.
 */
namespace HotFix_Project
{
    using System;
    using System.Collections.Generic;
    using com.ootii.Messages;
    using UnityEngine;
    using UnityEngine.UI;
    using LitJson;
    using Agora.Rtc;

    public class AgoraShareParam
    {
        public bool bshare;
        public int type;
        public List<string> excludePlayerIds;
        public string sharepanel = "";
        public static string ParseToString(AgoraShareParam param)
        {
            // Example: bshare true, type 2, IDs a and b, panel P gives "1,2,a-b,P"; no IDs and an
            // empty panel give "1,2,,".
            string s = string.Format("{0},{1}", param.bshare ? 1:0, param.type);
            string actors = "";
            if (param.excludePlayerIds != null && param.excludePlayerIds.Count > 0)
            {
                for (int i = 0; i < param.excludePlayerIds.Count; i++)
                {
                    actors += string.Format("{0}", param.excludePlayerIds[i]);
                    if (i < param.excludePlayerIds.Count - 1)
                    {
                        actors += "-";
                    }
                }
            }
            s = s + "," + actors;
            s = s + "," + param.sharepanel;
            return s;
        }
        public static AgoraShareParam ParseToShareParam(string param)
        {
            var fields = param.Split(',');
            AgoraShareParam shareParam = null;
            // Fewer than three fields returns null; the first two fields must be integers or
            // int.Parse throws, and a flag above 0 means sharing.
            if(fields.Length >= 3)
            {
                int bshare = int.Parse(fields[0]);
                int type = int.Parse(fields[1]);
                List<string> excludePlayerIds = null;
                string sharePanel = "";
                // Empty ID entries are dropped and no IDs give a null list rather than an empty
                // one; IDs containing '-' or a panel containing ',' do not survive the round trip.
                var excludeIds = fields[2].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                if(excludeIds != null && excludeIds.Length>0)
                {
                    excludePlayerIds = new List<string>();
                    excludePlayerIds.AddRange(excludeIds);
                }
                if(fields.Length >= 4)
                {
                    sharePanel = fields[3];
                }
                shareParam = new AgoraShareParam { bshare = bshare > 0, type = type, sharepanel = sharePanel, excludePlayerIds = excludePlayerIds };
            }
            return shareParam;
        }
    };
}
