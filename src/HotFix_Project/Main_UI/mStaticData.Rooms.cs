using System;
using LitJson;
using Main_UI;
using MELTAVIA.Net;
using UnityEngine;

/// <summary>The space selector's shared parts: its hub, the tile last chosen and its room.</summary>
public static partial class mStaticData
{
    public static ChannelPanel channelPanel;
    public static RoomButtonItem RoomButtonItem;
    public static UI_RoomInfo RoomData;
}

/// <summary>Room tiles built from a space list, and a space's details.</summary>
public static partial class mStaticDataFunc
{
    /// <summary>One tile (RoomButtonItem) a room of msg["data"] under parent, reusing the tiles there and hiding the
    /// rest; onDone is called when the last tile has its icon (at once for an empty list).</summary>
    public static void CreatRoomList(JsonData msg, Transform parent, Action onDone, string itemKind = "")
    {
        var data = msg?["data"];
        int count = data == null || !data.IsArray ? 0 : data.Count;
        for (int i = 0; i < count; i++)
        {
            var tile = i < parent.childCount ? parent.GetChild(i).gameObject : NewTile(parent, i);
            tile.SetActive(true);
            var item = tile.GetILComponent<RoomButtonItem>();
            item.roominfo = data[i];
            item.initStart(i == count - 1 ? onDone : null, itemKind);
        }
        for (int i = count; i < parent.childCount; i++)
        {
            foreach (var host in parent.GetChild(i).GetComponents<GeneralScriptBehaviour>())
                if (host.script is RoomButtonItem item && item.roomInfo != null) item.ResetItem();
            parent.GetChild(i).gameObject.SetActive(false);
        }
        if (count == 0) onDone?.Invoke();
    }

    /// <summary>The scene's first tile, and for each further room a copy of it (a copy hosts a tile of its own).</summary>
    static GameObject NewTile(Transform parent, int i)
    {
        var go = parent.GetChild(0).gameObject;
        return i == 0 ? go : UnityEngine.Object.Instantiate(go, parent);
    }

    /// <summary>A space's details (group, share code, collect state and count, scene intro and builds):
    /// GET …/getroomdetail?roomid&amp;userid into mStaticData.SpaceDetailInfo, then done.</summary>
    public static void GetSpaceDetailInfo(UI_RoomInfo room, Action done)
    {
        WebRequest.GetTxt(Api("getroomdetail?roomid=" + room?.vr_rooms_id + "&userid=" + mStaticThings.I.mAvatarID + mStaticThings.urltokenfix), null, res =>
        {
            if (res.Error != null) return;
            try
            {
                var answer = JsonMapper.ToObject(res.txt);
                if (answer["info"].CheckJsonData() != "ok") return;
                mStaticData.SpaceDetailInfo = answer["data"];
            }
            catch { return; }
            done?.Invoke();
        });
    }
}
