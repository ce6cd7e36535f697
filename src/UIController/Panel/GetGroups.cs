namespace Main_UI
{
    /// <summary>The group list the channel hub keeps a slot for (ChannelPanel.getGroups; nothing in src sets or reads it).</summary>
    public class GetGroups
    {
    }
}
