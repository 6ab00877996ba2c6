// Stand-in for the vendor's control library (STHControls / VALLATECControlsR3X_1_0_0), which is not in the repository:
// an event whose handlers run on the given dispatcher's thread (the UI), whichever thread fires it.
using System;
using System.Windows.Threading;

namespace STHControls.util
{
    public class DispatcherEventHandler<T> where T : EventArgs
    {
        private readonly object sender;
        private readonly Dispatcher dispatcher;

        public EventHandler<T> Handler;

        public DispatcherEventHandler(object sender, Dispatcher dispatcher)
        {
            this.sender = sender;
            this.dispatcher = dispatcher;
        }

        public void fireEvent(T args)
        {
            EventHandler<T> handler = Handler;
            if (handler == null)
                return;
            if (dispatcher == null || dispatcher.CheckAccess())
                handler(sender, args);
            else
                dispatcher.BeginInvoke(handler, sender, args);
        }
    }
}
