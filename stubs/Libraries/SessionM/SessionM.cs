// Stands in for the SessionM engagement plugin. Nothing is sent: logged actions are kept in SessionM.actions.
using System.Collections.Generic;

public class SessionM
{
	static readonly SessionM instance = new SessionM();
	public static readonly List<string> actions = new List<string>();

	public static SessionM GetInstance() { return instance; }

	public void LogAction(string action) { actions.Add(action); }
}
