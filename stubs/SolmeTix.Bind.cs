// Stand-in for SolmeTix.Bind, the SolmeTix framework's binding of frames (view models) to native
// views: its maker's own framework, which can't be had here. FrameBinder keeps each bound view's
// frame and starts, for it, every registered controller whose view and frame types fit.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SolmeTix.Bind
{
    public abstract class BindingController
    {
        Action _unsubscribe;

        public bool IsBinded { get; private set; }

        internal abstract bool Attach (object view, object frame);

        internal void Start ()
        {
            IsBinded = true;
            Bind ();
        }

        internal void Stop ()
        {
            Unbind ();
            IsBinded = false;
        }

        protected abstract void Bind ();

        protected virtual void Unbind ()
        {
            _unsubscribe?.Invoke ();
            _unsubscribe = null;
        }

        protected void SubscribeOnPropertyChanged (object frame, string propertyName, Action action)
        {
            var source = (INotifyPropertyChanged)frame;
            PropertyChangedEventHandler handler = (sender, args) => {
                if (args.PropertyName == propertyName) {
                    action ();
                }
            };
            source.PropertyChanged += handler;
            _unsubscribe += () => source.PropertyChanged -= handler;
        }
    }

    public abstract class BindingController<TView, TFrame> : BindingController
    {
        public TView View { get; private set; }
        public TFrame Frame { get; private set; }

        internal override bool Attach (object view, object frame)
        {
            if (!(view is TView) || !(frame is TFrame)) {
                return false;
            }
            View = (TView)view;
            Frame = (TFrame)frame;
            return true;
        }
    }

    public static class FrameBinder
    {
        static readonly Dictionary<Type, Func<BindingController>> _factories = new Dictionary<Type, Func<BindingController>> ();
        static readonly Dictionary<object, (object Frame, List<BindingController> Controllers)> _bindings =
            new Dictionary<object, (object, List<BindingController>)> (ReferenceEqualityComparer.Instance);

        // One factory a controller type: registering it again replaces it.
        internal static void Register (Func<BindingController> factory) => _factories [factory ().GetType ()] = factory;

        public static void Bind (object view, object frame)
        {
            Unbind (view);
            var controllers = new List<BindingController> ();
            _bindings [view] = (frame, controllers);
            foreach (var factory in _factories.Values) {
                var controller = factory ();
                if (controller.Attach (view, frame)) {
                    controllers.Add (controller);
                    controller.Start ();
                }
            }
        }

        public static void Unbind (object view)
        {
            if (!_bindings.Remove (view, out var binding)) {
                return;
            }
            foreach (var controller in binding.Controllers) {
                controller.Stop ();
            }
        }

        public static object GetBindedFrame (object view) => _bindings.TryGetValue (view, out var binding) ? binding.Frame : null;
    }
}
