/*
 * Writes the Reporter's collected logs to logs.txt under Application.persistentDataPath, replacing
 * any earlier file. The first entry holds the avatar id, the room channel id and the nickname.
 * After that, error entries are written with their stack traces and plain log entries without
 * them; exceptions and every other log type are left out.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public class Hotfixdebug {

    static Reporter SelfObj;
    /// <summary>
    /// The logs list is fetched by field name on every access, including each Count and index read
    /// inside the loop.
    /// </summary>
    static List<Reporter.Log> Log => ILReflectionTool.GetPrivateField(SelfObj, "logs") as List<Reporter.Log>;

    public static void SaveLogsToDevice(object self)
    {

        SelfObj = self as Reporter;

        string filename = Application.persistentDataPath + "/logs.txt";
        List<string> _log = new List<string>();
        Debug.Log("Saving logs to " + filename);
        // File.Delete does not throw when the file is absent, so a first save works without an
        // existing file.
        File.Delete(filename);
        _log.Add(mStaticThings.I.mAvatarID+"\n" + mStaticThings.I.nowRoomChID + "\n" + mStaticThings.I.mNickName + "\n");
        for (int i = 0; i < Log.Count; ++i)
        {
            if (Log[i].logType == Reporter._LogType.Exception)
                continue;
            if (Log[i].logType == Reporter._LogType.Error)
            {
                _log.Add(Log[i].logType + "\n" + Log[i].condition + "\n" + Log[i].stacktrace + "\n");
            }
            else if (Log[i].logType == Reporter._LogType.Log)
            {
                _log.Add(Log[i].logType + "\n" + Log[i].condition + "\n");
            }
        }
        File.WriteAllLines(filename, _log.ToArray());
        Debug.Log("保存成功" + filename);
    }
   
}
