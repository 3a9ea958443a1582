/*
 * Named log channels built on one base class. Each subclass creates a single private instance in a
 * static field, chooses the UnityEngine.Debug method it forwards to and whether it starts enabled,
 * and exposes static Log and LogCtx delegates. The base constructor records every instance in a
 * static dictionary keyed by type name, so channels can be toggled at runtime through AllLoggers.
 * D also offers formatted logging and assertions, which the Conditional attribute removes unless
 * the listed symbols are defined. A small extension class wraps JsonFx serialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class D : Logger
{
	private D()
	{
		LogMethod = Debug.Log;
		LogContextMethod = Debug.Log;
		EnabledByDefault = true;
	}
	
	/// <summary>
	/// The base constructor that runs here is what adds D to AllLoggers.
	/// </summary>
	private static Logger instance = new D();
	/// <summary>
	/// Returns a delegate instead of logging, so D.Log(x) reads the enabled flag on every call;
	/// toggling Enabled affects later calls without any rebinding.
	/// </summary>
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
	
	/// <summary>
	/// Calls to slog survive only where the caller defines DEBUG_LEVEL_LOG, DEBUG_LEVEL_WARN or
	/// DEBUG_LEVEL_ERROR, and otherwise vanish along with their argument evaluation. glog and hlog
	/// have the same body.
	/// </summary>
	[Conditional("DEBUG_LEVEL_LOG")]
	[Conditional("DEBUG_LEVEL_WARN")]
	[Conditional("DEBUG_LEVEL_ERROR")]
	public static void slog(object format, params object[] paramList)
	{
		// format must be a non-null string: other types fail at the cast, and null fails in
		// String.Format. For example, slog("{0} of {1}", 3, 5) logs "3 of 5" through D.Log.
		Log(String.Format((string)format, paramList));
	}

	[Conditional("DEBUG_LEVEL_LOG")]
	[Conditional("DEBUG_LEVEL_WARN")]
	[Conditional("DEBUG_LEVEL_ERROR")]
	public static void glog(object format, params object[] paramList)
	{
		Log(String.Format((string)format, paramList));
	}

	[Conditional("DEBUG_LEVEL_LOG")]
	[Conditional("DEBUG_LEVEL_WARN")]	
	[Conditional("DEBUG_LEVEL_ERROR")]
	public static void hlog(object format, params object[] paramList)
	{
		Log(String.Format((string)format, paramList));
	}

    /// <summary>
    /// Assertions exist only with DEBUG_LEVEL_LOG or in the editor. This overload pauses on failure
    /// and has an empty message, while the two-argument overload does not pause.
    /// </summary>
    [Conditional("DEBUG_LEVEL_LOG")]
    [Conditional("UNITY_EDITOR")]
	public static void assert(bool condition)
	{
		assert(condition, String.Empty, true);
	}
	
	[Conditional("DEBUG_LEVEL_LOG")]
	[Conditional("UNITY_EDITOR")]
	public static void assert(bool condition, string assertString)
	{
		assert(condition, assertString, false);
	}
	
	[Conditional("DEBUG_LEVEL_LOG")]
	[Conditional("UNITY_EDITOR")]
	public static void assert(bool condition, string assertString, bool pauseOnFail)
	{
		// On failure the message goes through the Error channel with an "assert failed! " prefix,
		// so disabling Error silences it too. It is then passed to FlurryEvent.LogAssertFailure,
		// and Debug.Break pauses the editor only when pauseOnFail is set.
		if (!condition)
		{
			Error.Log("assert failed! " + assertString);

            FlurryEvent.LogAssertFailure(assertString);
			
			if (pauseOnFail)
			{
				Debug.Break();
			}
		}
	}
}

/// <summary>
/// Same settings as D, but with its own instance and enabled flag, so the two can be toggled
/// separately.
/// </summary>
public class DBehavior : Logger
{
	private DBehavior()
	{
		LogMethod = Debug.Log;
		LogContextMethod = Debug.Log;
		EnabledByDefault = true;
	}
	
	private static Logger instance = new DBehavior();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

public class Logger
{
	public delegate void BasicLog(object contents);
	public delegate void ContextLog(object contents, UnityEngine.Object context);
	
	private BasicLog m_logMethod;
	private ContextLog m_logMethodCtx;
	private bool m_enabled;
	
	/// <summary>
	/// GetType() yields the concrete subclass even inside the base constructor, so each channel
	/// registers under its own name. A second instance of the same type would replace the first
	/// entry.
	/// </summary>
	protected Logger()
	{
		loggers[GetType().ToString()] = this;
	}
	
	/// <summary>
	/// Shared by all channels; AllLoggers returns this live dictionary itself, not a copy.
	/// </summary>
	private static Dictionary<string, Logger> loggers = new Dictionary<string, Logger>();
	public static Dictionary<string, Logger> AllLoggers
	{
		get { return loggers; }
	}
	
	private static void NullLog(object contents) { }
	
	private static void NullLogContext(object contents, UnityEngine.Object context) { }
	
	public BasicLog LogMethod
	{
		get { return m_logMethod; }
		set { m_logMethod = value; }
	}

	public ContextLog LogContextMethod
	{
		get { return m_logMethodCtx; }
		set { m_logMethodCtx = value; }
	}
	
	/// <summary>
	/// Enabled and EnabledByDefault read and write the same m_enabled. The protected one is just
	/// the name subclass constructors use to set the starting state.
	/// </summary>
	public bool Enabled
	{
		get { return m_enabled; }
		set { m_enabled = value; }
	}
	protected bool EnabledByDefault
	{
		get { return m_enabled; }
		set { m_enabled = value; }
	}
	
	/// <summary>
	/// When disabled, it wraps the empty NullLog in a new delegate so callers can always invoke the
	/// result. When enabled, it returns whatever LogMethod currently holds.
	/// </summary>
	public BasicLog LogInternal
	{
		get { return m_enabled ? m_logMethod : new BasicLog(NullLog); }
	}

    public ContextLog LogCtxInternal
	{
		get { return m_enabled ? m_logMethodCtx : new ContextLog(NullLogContext); }
	}
}

public class Warning : Logger
{
	private Warning()
	{
		LogMethod = Debug.LogWarning;
		LogContextMethod = Debug.LogWarning;
		EnabledByDefault = true;
	}
	
	private static Logger instance = new Warning();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

public class Error : Logger
{
	private Error()
	{
		LogMethod = Debug.LogError;
		LogContextMethod = Debug.LogError;
		EnabledByDefault = true;
	}
	
	private static Logger instance = new Error();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

/// <summary>
/// Spam, Perf, ServerSpam, DependencySpam and UILog start disabled and stay silent until Enabled is
/// set to true. All other channels start enabled.
/// </summary>
public class Spam : Logger
{
	private Spam()
	{
		LogMethod = Debug.Log;
		LogContextMethod = Debug.Log;
		EnabledByDefault = false;
	}
	
	private static Logger instance = new Spam();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

public class Perf : Logger
{
	private Perf()
	{
		LogMethod = Debug.Log;
		LogContextMethod = Debug.Log;
		EnabledByDefault = false;
	}
	
	private static Logger instance = new Perf();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

public class ServerSpam : Logger
{
	private ServerSpam()
	{
		LogMethod = Debug.Log;
		LogContextMethod = Debug.Log;
		EnabledByDefault = false;
	}
	
	private static Logger instance = new ServerSpam();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

public class ContractSpam : Logger
{
	private ContractSpam()
	{
		LogMethod = Debug.Log;
		LogContextMethod = Debug.Log;
		EnabledByDefault = true;
	}
	
	private static Logger instance = new ContractSpam();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

public class DependencySpam : Logger
{
	private DependencySpam()
	{
		LogMethod = Debug.Log;
		LogContextMethod = Debug.Log;
		EnabledByDefault = false;
	}
	
	private static Logger instance = new DependencySpam();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

/// <summary>
/// Forwards to Debug.LogError like Error, but has a flag of its own.
/// </summary>
public class SyncError : Logger
{
	private SyncError()
	{
		LogMethod = Debug.LogError;
		LogContextMethod = Debug.LogError;
		EnabledByDefault = true;
	}
	
	private static Logger instance = new SyncError();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

public class SyncInfo : Logger
{
	private SyncInfo()
	{
		LogMethod = Debug.Log;
		LogContextMethod = Debug.Log;
		EnabledByDefault = true;
	}
	
	private static Logger instance = new SyncInfo();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

public class UILog : Logger
{
	private UILog()
	{
		LogMethod = Debug.Log;
		LogContextMethod = Debug.Log;
		EnabledByDefault = false;
	}
	
	private static Logger instance = new UILog();
	public static BasicLog Log
	{
		get { return instance.LogInternal; }
	}
	
	public static ContextLog LogCtx
	{
		get { return instance.LogCtxInternal; }
	}
}

/// <summary>
/// Lets any object call JsonSerialize() and any string call JsonDeserialize&lt;T&gt;(), delegating
/// to JsonFx's JsonWriter and JsonReader.
/// </summary>
internal static class SerializationObjectExtension
{
    public static string JsonSerialize(this object obj)
    {
        return JsonFx.Json.JsonWriter.Serialize(obj);
    }

    public static T JsonDeserialize<T>(this string input)
    {
        return JsonFx.Json.JsonReader.Deserialize<T>(input);
    }
}
