// Stand-in for the media file storage the big screen opens files from (the cloud drive's download links):
// GET /media/file?name=<name> answers the file's bytes, kept in State["mediafiles"] (base64) by name.
using System;
using System.Text.Json.Nodes;

public partial class AppServer
{
    /// <summary>Stores a file and gives its download URL.</summary>
    public string AddMediaFile(string name, byte[] data)
    {
        lock (this)
        {
            if (State["mediafiles"] == null) State["mediafiles"] = new JsonObject();
            State["mediafiles"][name] = Convert.ToBase64String(data);
        }
        return Url + "/media/file?name=" + Uri.EscapeDataString(name);
    }

    object file(Request r) => State["mediafiles"]?[r["name"] ?? ""] is JsonNode n ? Convert.FromBase64String((string)n) : null;
}
