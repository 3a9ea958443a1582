using System;
using System.Collections.Generic;
using Name = RegularDependencyName;

/// <summary>
/// Fetches dependencies by name: asking for one first fetches its missing prerequisites, then the
/// dependency itself. Every result is announced through OnDependencyUpdated; a failure also fails
/// everything still waiting on it.
/// </summary>
public static class DependencyChains
{
	public static event Action<RegularDependency, bool> OnDependencyUpdated;

	/// <summary>
	/// Asked for and not yet reported, whether still waiting on prerequisites or already started.
	/// </summary>
	public static List<RegularDependency> dependenciesBeingFetched = new List<RegularDependency>();
	static List<RegularDependency> started = new List<RegularDependency>();
	static bool initialized;

	/// <summary>
	/// Names each call singleton and declares the prerequisite graph. Every call that sends the
	/// player's id or session waits for the session, which waits for the account id; both need the
	/// api version, the model and, in Mobage builds, the Mobage access token.
	/// </summary>
	public static void initializeAllDependencies()
	{
		if (initialized)
		{
			return;
		}
		initialized = true;

		bool mobage = ServerURLs.isConfiguredForMobage();
		Name[] auth = mobage ? new[] { Name.API_VERSION_IS_AVAILABLE, Name.MODEL_IS_AVAILABLE, Name.MOBAGE_ACCESS_TOKEN } : new[] { Name.API_VERSION_IS_AVAILABLE, Name.MODEL_IS_AVAILABLE };
		Name[] user = with(auth, Name.GET_SYDAZA_ID, Name.SESSION_ID_TOKEN);
		Name[] fb = { Name.LOGIN_TO_FACEBOOK_OR_EXTEND_ACCESS_TOKEN };

		// Loads the classes whose plain dependencies register themselves as they load.
		foreach (Type type in new[] { typeof(MobageInitialization), typeof(MobageLogin), typeof(ServerURLs) })
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
		}

		ApiVersionClass.instance.register(Name.API_VERSION_IS_AVAILABLE);
		ModelIsAvailableExternalProcess.instance.register(Name.MODEL_IS_AVAILABLE);
		GetMobageRequestToken.instance.register(Name.MOBAGE_REQUEST_TOKEN, Name.API_VERSION_IS_AVAILABLE, Name.MOBAGE_LOGIN);
		GetMobageVerifierToken.instance.register(Name.MOBAGE_VERIFIER_TOKEN, Name.MOBAGE_LOGIN, Name.MOBAGE_REQUEST_TOKEN);
		GetMobageAccessToken.instance.register(Name.MOBAGE_ACCESS_TOKEN, Name.API_VERSION_IS_AVAILABLE, Name.MOBAGE_REQUEST_TOKEN, Name.MOBAGE_VERIFIER_TOKEN);
		LoginToMobageCall.instance.register(Name.LOGIN_TO_MOBAGE, mobage ? new[] { Name.MOBAGE_LOGIN, Name.MOBAGE_ACCESS_TOKEN } : new Name[0]);
		SydazaID.instance.register(Name.GET_SYDAZA_ID, auth);
		GetSessionIdClass.instance.register(Name.SESSION_ID_TOKEN, with(auth, Name.GET_SYDAZA_ID));
		InitializeFacebook.instance.register(Name.INITIALIZE_FACEBOOK);
		LoginToFacebookOrExtendToken.instance.register(Name.LOGIN_TO_FACEBOOK_OR_EXTEND_ACCESS_TOKEN, Name.INITIALIZE_FACEBOOK, Name.API_VERSION_IS_AVAILABLE, Name.MODEL_IS_AVAILABLE);
		GetFacebookFriends.instance.register(Name.GET_FACEBOOK_FRIENDS, fb);
		SendFacebookRequestToUser.instance.register(Name.SEND_FACEBOOK_REQUEST_TO_USER, fb);
		FBLoginServerCall.instance.register(Name.FB_LOGIN_SERVER_CALL, with(user, fb));
		SaveMyGameDataCall.instance.register(Name.SAVE_MY_GAME_DATA, user);
		SyncUserCall.instance.register(Name.SYNC_USER, user);
		ActivateSpecialization.instance.register(Name.ACTIVATE_SPECIALIZATION, user);
		SetSpecializationCall.instance.register(Name.SET_SPECIALIZATION, with(user, Name.SPEICALIZATION_IS_VALID));
		GetMyGameDataServerCall.instance.register(Name.GET_MY_USER_DATA, user);
		GetOtherUserGameDataClass.instance.register(Name.GET_OTHER_USER_DATA, user);
		GetMatchMakingResultsCall.instance.register(Name.GET_MATCHMAKING_RESULTS, with(user, Name.TUTORIAL_FIGHT_COMPLETE));
		GetHitList.instance.register(Name.GET_HIT_LIST, user);
		AttackRequestCall.instance.register(Name.ATTACK_REQUEST, user);
		AttackResultsCall.instance.register(Name.SEND_ATTACK_RESULTS, user);
		RandomReplayCall.instance.register(Name.RANDOM_REPLAY, Name.API_VERSION_IS_AVAILABLE);
		GetAllyList.instance.register(Name.GET_ALLY_LIST, user);
		GetAllianceInfoCallClass.instance.register(Name.GET_ALLIANCE_INFO, user);
		CreateAllianceCall.instance.register(Name.CREATE_ALLIANCE, user);
		InviteToMyAlliance.instance.register(Name.INVITE_TO_MY_ALLIANCE, user);
		JoinAllianceCall.instance.register(Name.JOIN_ALLIANCE, user);
		LeaveAllianceCall.instance.register(Name.LEAVE_ALLIANCE, user);
		MobagePurchaseServerCall.instance.register(Name.MOBAGE_PURCHASE, user);

		foreach (RegularDependency dependency in new List<RegularDependency>(RegularDependency.dependencyMap.Values))
		{
			dependency.getAllDependenciesFlattenedAndOrdered();
			dependency.sanityCheck();
		}
	}

	static Name[] with(Name[] names, params Name[] more)
	{
		List<Name> all = new List<Name>(names);
		all.AddRange(more);
		return all.ToArray();
	}

	static RegularDependency byName(Name name)
	{
		initializeAllDependencies();
		return RegularDependency.dependencyMap[name];
	}

	public static bool HasDependency(Name name)
	{
		return byName(name).hasDependency();
	}

	/// <summary>
	/// Starts fetching the dependency and its missing prerequisites; one already present is
	/// reported as retrieved at once.
	/// </summary>
	public static RegularDependency GetDependencyByName(Name name)
	{
		RegularDependency dependency = byName(name);
		fetch(dependency);
		return dependency;
	}

	static void fetch(RegularDependency dependency)
	{
		if (dependenciesBeingFetched.Contains(dependency))
		{
			return;
		}
		if (dependency.hasDependency())
		{
			DependencyRetrieved(dependency);
			return;
		}
		DependencySpam.Log("fetching dependency: " + dependency.name);
		dependenciesBeingFetched.Add(dependency);
		advance(dependency);
	}

	/// <summary>
	/// Fetches the missing prerequisites of a waiting dependency, or starts it once all are there.
	/// A fetch that leaves the dependency present without reporting counts as retrieved.
	/// </summary>
	static void advance(RegularDependency dependency)
	{
		foreach (RegularDependency prerequisite in dependency.directDependencies)
		{
			if (!dependenciesBeingFetched.Contains(dependency) || started.Contains(dependency))
			{
				return;
			}
			if (!prerequisite.hasDependency())
			{
				fetch(prerequisite);
			}
		}
		if (!dependenciesBeingFetched.Contains(dependency) || started.Contains(dependency) || !dependency.directDependencies.TrueForAll(prerequisite => prerequisite.hasDependency()))
		{
			return;
		}
		started.Add(dependency);
		dependency.fetchDependency();
		if (started.Contains(dependency) && dependency.hasDependency())
		{
			DependencyRetrieved(dependency);
		}
	}

	/// <summary>
	/// Reports success and moves on whatever waits on it. A non-persistent (one-shot) dependency is
	/// reset afterwards, so the next request runs it again.
	/// </summary>
	public static void DependencyRetrieved(RegularDependency dependency, bool persistent = true)
	{
		DependencySpam.Log("dependency retrieved: " + dependency.name);
		dependenciesBeingFetched.Remove(dependency);
		started.Remove(dependency);
		if (OnDependencyUpdated != null)
		{
			OnDependencyUpdated(dependency, true);
		}
		if (!persistent)
		{
			ResetDependency(dependency.name);
		}
		foreach (RegularDependency waiting in dependenciesBeingFetched.ToArray())
		{
			if (!started.Contains(waiting) && waiting.directDependencies.Contains(dependency))
			{
				advance(waiting);
			}
		}
	}

	/// <summary>
	/// Reports failure, then fails every dependency still waiting on this one.
	/// </summary>
	public static void DependencyFailed(RegularDependency dependency)
	{
		DependencySpam.Log("dependency failed: " + dependency.name);
		dependenciesBeingFetched.Remove(dependency);
		started.Remove(dependency);
		if (OnDependencyUpdated != null)
		{
			OnDependencyUpdated(dependency, false);
		}
		foreach (RegularDependency waiting in dependenciesBeingFetched.ToArray())
		{
			if (dependenciesBeingFetched.Contains(waiting) && !started.Contains(waiting) && waiting.getAllDependenciesFlattenedAndOrdered().Contains(dependency))
			{
				DependencyFailed(waiting);
			}
		}
	}

	/// <summary>
	/// Clears what the dependency holds, so the next request fetches it again.
	/// </summary>
	public static void ResetDependency(Name name)
	{
		RegularDependency dependency = byName(name);
		DependencySpam.Log("resetting dependency: " + name);
		if (dependency.clearDependency != null)
		{
			dependency.clearDependency();
		}
	}
}
