namespace Dll_Project
{
    /// <summary>The PPT progress the presenter shares with the room: the config file's url and sign, and the step index (as text).</summary>
    public class PPTStepInfo
    {
        public string url;
        public string md5;
        public string step;
    }
}
