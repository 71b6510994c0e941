/*
 * Declares two EventArgs callback delegates, one also taking the sender.
 */
using System;

namespace SMCommon.SystemEvents
{
    public delegate void EventsEngineDelegate(EventArgs e);

    public delegate void SystemEventHandler(object sender, EventArgs e);
}
