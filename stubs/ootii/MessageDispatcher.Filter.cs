// Addition to the ootii MessageDispatcher replacement: the (type, filter) overload, where the filter goes as the
// message's recipient and its data is null.
namespace com.ootii.Messages
{
    public static partial class MessageDispatcher
    {
        public static void SendMessage(string rType, string rFilter, float rDelay = 0f) =>
            SendMessage(new Message { Type = rType, Recipient = rFilter, Delay = rDelay });
    }
}
