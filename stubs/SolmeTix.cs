// Stand-in for the core of the SolmeTix app framework (namespace SolmeTix), the host program that
// loads this plug-in: its maker's own framework, which can't be had here. It holds what the module
// calls, and what a host (the example, the tests) needs to load the module and register services.
using System;
using System.Threading;
using System.Threading.Tasks;
using SolmeTix.Bind;

namespace SolmeTix
{
    public abstract class Module
    {
        public abstract void RegisterServices (ICompositionBatch batch);
    }

    public interface ICompositionBatch
    {
        void RegisterController (Func<BindingController> factory);
    }

    // The batch the host creates: each controller registered with it binds through FrameBinder.
    public class CompositionBatch : ICompositionBatch
    {
        public void RegisterController (Func<BindingController> factory) => FrameBinder.Register (factory);
    }

    public static class Service<T>
    {
        static T _instance;

        public static T GetInstance () => _instance;

        public static void Register (T instance) => _instance = instance;
    }

    public interface IViewFactory
    {
        object CreateView (string style, string kind);
    }

    // The host's plain factory: an empty view for every style and kind.
    public class ViewFactory : IViewFactory
    {
        public object CreateView (string style, string kind) => new UIKit.UIView (default (CoreGraphics.CGRect));
    }

    public static class FrameExtensions
    {
        public static T As<T> (this object frame) where T : class => frame as T;
    }

    public class Timer
    {
        public static readonly Timer Main = new Timer ();

        int _pending;

        // How many scheduled actions have not run yet, for the host to wait on.
        public int Pending => Volatile.Read (ref _pending);

        // There is no main loop here: the action runs once, on a pool thread, after the delay.
        public void SheduleAction (Action action, int milliseconds)
        {
            Interlocked.Increment (ref _pending);
            Task.Delay (milliseconds).ContinueWith (_ => {
                action ();
                Interlocked.Decrement (ref _pending);
            });
        }
    }
}
