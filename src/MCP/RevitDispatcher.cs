/*
 * Moves work from the MCP server's threads into Revit's API context. RunAsync wraps a function so
 * that it completes a task with its result or exception, queues it on the single handler and
 * raises that handler's ExternalEvent; when Revit calls Execute, every queued item runs with the
 * UIApplication.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using ZallaNix.Utilities;

namespace ZallaNix.Utilities
{
    // Runs the queued work in Revit's API context, where Revit calls the external event's handler.
    public class DMExternalEventHandlerSingleton : IExternalEventHandler
    {
        private static DMExternalEventHandlerSingleton instance;
        private readonly ConcurrentQueue<Action<UIApplication>> queue = new ConcurrentQueue<Action<UIApplication>>();
        private ExternalEvent externalEvent;

        // first called in Revit's API context (OnStartup), where an ExternalEvent can be made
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

        public string GetName() => "AquaBIM";
    }
}

namespace ZallaNix.MCP
{
    internal static class RevitDispatcher
    {
        public static Task<JToken> RunAsync(Func<UIApplication, JToken> work)
        {
            // Continuations run off Revit's thread, so the awaiting HTTP code does not resume
            // inside Execute.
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
