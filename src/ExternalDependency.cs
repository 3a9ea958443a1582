using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// A step of the dependency chain that the subclass fetches itself: hasDependency and
/// fetchDependency are its hasDependencyImpl and startToGetToken, and its resetTokenImpl or
/// clearDependencyImpl, if it has one, is what resetting the dependency runs.
/// </summary>
public abstract class ExternalDependency : RegularDependency
{
	static int unnamedCount;

	protected ExternalDependency(RegularDependencyName nameIn) : base(nameIn)
	{
		wire();
	}

	/// <summary>
	/// Registered under a placeholder name until DependencyChains.initializeAllDependencies
	/// registers it under its own.
	/// </summary>
	protected ExternalDependency() : base((RegularDependencyName)(-++unnamedCount))
	{
		wire();
	}

	void wire()
	{
		hasDependency = hasDependencyImpl;
		fetchDependency = startToGetToken;
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		MethodInfo reset = GetType().GetMethod("resetTokenImpl", flags, null, Type.EmptyTypes, null) ?? GetType().GetMethod("clearDependencyImpl", flags, null, Type.EmptyTypes, null);
		if (reset != null)
		{
			_clearDependencyOptional = (Action)Delegate.CreateDelegate(typeof(Action), this, reset);
		}
	}

	public abstract bool hasDependencyImpl();

	public abstract void startToGetToken();

	/// <summary>
	/// Moves this dependency to nameIn in the dependency map and sets the dependencies that must be
	/// retrieved before it is fetched.
	/// </summary>
	public void register(RegularDependencyName nameIn, params RegularDependencyName[] prerequisites)
	{
		if (name != nameIn)
		{
			dependencyMap.Remove(name);
			name = nameIn;
			dependencyMap.Add(name, this);
		}
		nameOfOtherDependencies = new List<RegularDependencyName>(prerequisites);
		_directDependencies = null;
	}
}
