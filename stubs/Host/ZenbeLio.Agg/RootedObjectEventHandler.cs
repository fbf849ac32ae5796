// Plain stand-in for the host application's RootedObjectEventHandler (an event list whose registrations can be undone together).
using System;

namespace ZenbeLio.Agg
{
	public class RootedObjectEventHandler
	{
		private event EventHandler InternalEvent;

		public void RegisterEvent(EventHandler functionToCallOnEvent, ref EventHandler functionThatWillBeCalledToUnregisterEvent)
		{
			InternalEvent += functionToCallOnEvent;
			functionThatWillBeCalledToUnregisterEvent += (s, e) => InternalEvent -= functionToCallOnEvent;
		}

		public void CallEvents(object sender, EventArgs e)
		{
			InternalEvent?.Invoke(sender, e);
		}
	}
}
