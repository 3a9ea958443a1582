// Stands in for the TestFlight beta-testing plugin. Nothing is sent: the team token, checkpoints passed, log lines
// and feedback requests are kept in TestFlightUnity.sent, in order.
using System.Collections.Generic;

public static class TestFlightUnity
{
	public static readonly List<string> sent = new List<string>();

	public static void TakeOff(string token) { sent.Add("takeOff " + token); }

	public static void PassCheckpoint(string checkpoint) { sent.Add("checkpoint " + checkpoint); }

	public static void GetFeedback() { sent.Add("feedback"); }

	public static void Log_DO_NOT_USE(string message) { sent.Add("log " + message); }
}
