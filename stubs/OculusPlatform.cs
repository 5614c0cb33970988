// Stand-in for the store platform (Oculus.Platform). The entitlement check always answers
// "not entitled", on the next frame; only a test's own call to StoreStandIn.GrantForTest makes it
// answer entitled. No setting, argument or start of the player does.
using System;
using StandIn;

namespace Oculus.Platform
{
    public static class Core
    {
        public static bool IsInitialized { get; private set; }
        public static void Initialize() { IsInitialized = true; }
    }

    public class Message
    {
        public delegate void Callback(Message message);
        public bool IsError { get; internal set; }
    }

    public class Request
    {
        internal Message result;
        public Request OnComplete(Message.Callback callback)
        {
            Action once = null;
            once = () =>
            {
                Engine.tickers.Remove(once);
                result.IsError = !StoreStandIn.entitled;
                callback(result);
            };
            Engine.tickers.Add(once);
            return this;
        }
    }

    public static class Entitlements
    {
        public static Request IsUserEntitledToApplication()
        {
            if (!Core.IsInitialized) throw new UnityEngine.UnityException("Oculus Platform not initialized");
            return new Request { result = new Message() };
        }
    }

    /// <summary>Not the platform's: the store's answer, refused unless a test grants it.</summary>
    public static class StoreStandIn
    {
        internal static bool entitled;
        public static void GrantForTest() { entitled = true; }
        /// <summary>Back to refusing, for a new run of the host.</summary>
        public static void Reset() { entitled = false; }
    }
}
