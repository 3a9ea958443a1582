using System;

/// <summary>
/// How long a loading screen may wait, what to say when it gives up, and what to do once that is acknowledged.
/// </summary>
public class LoadingTimeout {
	public float time;
	public string timeoutMessage;
	public Action callback;

	public LoadingTimeout(float time, string timeoutMessage, Action callback = null) {
		this.time = time;
		this.timeoutMessage = timeoutMessage;
		this.callback = callback;
	}
}
