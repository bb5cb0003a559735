// Stand-in for the phone's Microsoft.Phone.Shell.PhoneApplicationService: the app lifecycle
// that the phone OS drives. Here the host (src/Program.cs, or a test) raises the events.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        private bool _deactivated;

        public static PhoneApplicationService Current { get; private set; }

        static PhoneApplicationService()
        {
            Current = new PhoneApplicationService();
        }

        // What the game keeps while it is deactivated.
        public IDictionary<string, object> State { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ActivatedEventArgs> Activated;

        private PhoneApplicationService()
        {
            State = new Dictionary<string, object>();
        }

        public void RaiseLaunching()
        {
            if (Launching != null) Launching(this, new LaunchingEventArgs());
        }

        public void RaiseClosing()
        {
            if (Closing != null) Closing(this, new ClosingEventArgs());
        }

        public void RaiseDeactivated()
        {
            _deactivated = true;
            if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs());
        }

        // As on the phone, an app is activated only after it was deactivated.
        public void RaiseActivated()
        {
            if (!_deactivated) return;
            _deactivated = false;
            if (Activated != null) Activated(this, new ActivatedEventArgs());
        }
    }
}
