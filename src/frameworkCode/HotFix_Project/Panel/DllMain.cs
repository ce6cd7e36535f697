namespace HotFix_Project
{
    /// <summary>State the hot-fix assembly keeps for the whole app.</summary>
    public static class DllMain
    {
        public static bool isguestlogin;
        public static bool LoadsceneLocked;
    }
}
