// Stand-in for com.ootii MessageDispatcher, continued: the overload that sends a type with a filter (the recipient).
namespace com.ootii.Messages
{
    public static partial class MessageDispatcher
    {
        public static void SendMessage(string rType, string rFilter, float rDelay) =>
            SendMessage(new Message { Type = rType, Recipient = rFilter, Delay = rDelay });
    }
}
