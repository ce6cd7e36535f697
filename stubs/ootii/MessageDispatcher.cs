// Small working replacement for ootii's MessageDispatcher (com.ootii.Messages): listeners by message type,
// messages without delay delivered at once, delayed ones by the frame driver on simulated time.
using System.Collections.Generic;
using UnityEngine;

namespace com.ootii.Messages
{
    public delegate void MessageHandler(IMessage rMessage);

    public interface IMessage
    {
        string Type { get; set; }
        object Sender { get; set; }
        object Recipient { get; set; }
        object Data { get; set; }
        float Delay { get; set; }
        bool IsHandled { get; set; }
    }

    public partial class Message : IMessage
    {
        public string Type { get; set; }
        public object Sender { get; set; }
        public object Recipient { get; set; }
        public object Data { get; set; }
        public float Delay { get; set; }
        public bool IsHandled { get; set; }
    }

    public static partial class MessageDispatcher
    {
        static readonly Dictionary<string, List<MessageHandler>> listeners = new Dictionary<string, List<MessageHandler>>();
        static readonly List<(IMessage msg, float at)> delayed = new List<(IMessage, float)>();

        static MessageDispatcher()
        {
            Engine.AddFrameHook(Update);
            Engine.AddResetHook(() => { listeners.Clear(); delayed.Clear(); });
        }

        public static void AddListener(string rMessageType, MessageHandler rHandler, bool rImmediate = false)
        {
            if (!listeners.TryGetValue(rMessageType, out var list)) listeners[rMessageType] = list = new List<MessageHandler>();
            list.Add(rHandler);
        }

        public static void RemoveListener(string rMessageType, MessageHandler rHandler, bool rImmediate = false)
        {
            if (listeners.TryGetValue(rMessageType, out var list)) list.Remove(rHandler);
        }

        public static void SendMessage(string rType, float rDelay = 0f) => SendMessage(new Message { Type = rType, Delay = rDelay });
        public static void SendMessage(object rSender, string rType, object rData, float rDelay = 0f) =>
            SendMessage(new Message { Sender = rSender, Type = rType, Data = rData, Delay = rDelay });
        public static void SendMessage(object rSender, string rRecipient, string rType, object rData, float rDelay) =>
            SendMessage(new Message { Sender = rSender, Recipient = rRecipient, Type = rType, Data = rData, Delay = rDelay });
        public static void SendMessageData(string rType, object rData, float rDelay = 0f) =>
            SendMessage(new Message { Type = rType, Data = rData, Delay = rDelay });

        public static void SendMessage(IMessage rMessage)
        {
            if (rMessage.Delay > 0f) delayed.Add((rMessage, Time.time + rMessage.Delay));
            else Deliver(rMessage);
        }

        static void Deliver(IMessage m)
        {
            if (!listeners.TryGetValue(m.Type ?? "", out var list)) return;
            foreach (var handler in list.ToArray()) Engine.Guard(() => handler(m));
        }

        static void Update()
        {
            foreach (var d in delayed.ToArray())
                if (d.at <= Time.time) { delayed.Remove(d); Deliver(d.msg); }
        }
    }
}
