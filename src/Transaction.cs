using UnityEngine;

/// <summary>
/// Logging channel reached through static accessors and enabled by default, writing through
/// Debug.Log.
/// </summary>
public class Transaction : Logger
{
	private Transaction()
	{
		LogMethod = Debug.Log;
		LogContextMethod = Debug.Log;
		EnabledByDefault = true;
	}
	
	/// <summary>
	/// One shared instance, built at type load, backs every static accessor.
	/// </summary>
	private static Logger instance = new Transaction();
	
	// The basic Log method, accessed via Transaction.Log(msg)
	public static BasicLog Log { get { return instance.LogInternal; } }
	
	// The specialized LogContext method, accessed via Transaction.LogCtx(msg, ctx)
	public static ContextLog LogCtx { get { return instance.LogCtxInternal; } }
}
