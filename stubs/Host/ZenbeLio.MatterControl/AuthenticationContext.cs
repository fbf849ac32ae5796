// Plain stand-in for the host application's AuthenticationContext: what waits on a sign-in started by the host.
using System;

namespace ZenbeLio.MatterControl
{
	public class AuthenticationContext
	{
		public event EventHandler SignInComplete;

		public void OnSignInComplete()
		{
			SignInComplete?.Invoke(this, EventArgs.Empty);
		}
	}
}
