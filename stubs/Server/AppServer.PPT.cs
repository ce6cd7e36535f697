// PPT presentation files: the config JSON and the files its steps open, served by name (?name=/<file>) from
// State["pptfiles"]; "{url}" in a file stands for this server's own address.
using System.Text.Json.Nodes;

public partial class AppServer
{
    object pptfile(Request r)
    {
        var file = State["pptfiles"]?[r["name"]?.TrimStart('/') ?? ""];
        return file == null ? null : (file is JsonValue v ? (string)v : file.ToJsonString()).Replace("{url}", Url);
    }
}
