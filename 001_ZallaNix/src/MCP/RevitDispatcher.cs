using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using ZallaNix.Utilities;

namespace ZallaNix.Utilities
{
    // Runs queued work in Revit's API context, where the external event calls it.
    public class DMExternalEventHandlerSingleton : IExternalEventHandler
    {
        private static DMExternalEventHandlerSingleton instance;
        private readonly ConcurrentQueue<Action<UIApplication>> queue = new ConcurrentQueue<Action<UIApplication>>();
        private ExternalEvent externalEvent;

        // The first call must come from Revit's API context (OnStartup).
        public static DMExternalEventHandlerSingleton Instance()
        {
            if (instance == null)
            {
                instance = new DMExternalEventHandlerSingleton();
                instance.externalEvent = ExternalEvent.Create(instance);
            }
            return instance;
        }

        public void Run(Action<UIApplication> work)
        {
            queue.Enqueue(work);
            externalEvent.Raise();
        }

        public void Execute(UIApplication app)
        {
            while (queue.TryDequeue(out Action<UIApplication> work)) work(app);
        }

        public string GetName() { return "AquaBIM"; }
    }
}

namespace ZallaNix.MCP
{
    internal static class RevitDispatcher
    {
        public static Task<JToken> RunAsync(Func<UIApplication, JToken> work)
        {
            var done = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            DMExternalEventHandlerSingleton.Instance().Run(app =>
            {
                try { done.SetResult(work(app)); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task;
        }
    }
}
