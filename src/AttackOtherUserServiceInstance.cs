/*
 * Runs the client side of choosing another player to attack by starting three server calls at
 * once: saving the player's own data, fetching the target's game data, and asking the server for
 * permission to attack. It then reports one true or false to the caller's delegate. The wrapper
 * for each call is kept in a shared list. A callback that fails ends the whole request at once. A
 * callback that succeeds checks whether every wrapper is finished, so the last call to complete
 * triggers ReadyToAttack. After the delegate fires, the caller reads errorCode or
 * userObjectToReturn.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AttackOtherUserServiceInstance
{
	/// <summary>
	/// Set only when saving failed because the server holds newer data or local data must be reset;
	/// nothing here sets it back to false.
	/// </summary>
	public bool wasServerHadNewerDataError = false;
	public string errorCode;
	public ServerUserObject userObjectToReturn;

	#region local functions
	/// <summary>
	/// Wrappers for the calls started by RequestAttack; emptied at each new request, so only the
	/// latest request's calls are counted.
	/// </summary>
	List<ServerDelegateWrapper> listOfServicesWeAreWaitingFor = 	new List<ServerDelegateWrapper>();
	
	Action<bool> returnDelegate;
	
	float timeToWaitOnCall = 5f;
	long userIdWeAreTryingToGet;
	
	public void RequestAttack( long userID, Action<bool> returnDelegateIn, float timeoutIn )
	{
		// While a replay tape is being serialized no request is sent; the caller still gets false,
		// but from a delayed callback rather than synchronously.
		if( Replay.TapeIsSerializing() )
		{
			SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback( 
			()=>
			{
				returnDelegateIn(false);
			}, 1f );
			return;
		}
		
		returnDelegate = returnDelegateIn;
		timeToWaitOnCall = timeoutIn;
		userIdWeAreTryingToGet = userID;
		userObjectToReturn = null;
		
		
		//We might be here because we are trying to choose someone's battle
		//Which doesn't really happen until you send your data to the server....
		listOfServicesWeAreWaitingFor.Clear();
		
		// Pending attack results are sent first and are not added to the wait list, so their
		// outcome never affects this request.
		if( Model.model.currentPlayer.pendingAttackResultsData != null )
		{
			Services.SendAttackResults( null, Model.model.currentPlayer.pendingAttackResultsData);
			Model.model.currentPlayer.pendingAttackResultsData = null;
		}
		
		listOfServicesWeAreWaitingFor.Add( Services.SaveMyData( this.OnSaveGameDataToServer, timeToWaitOnCall ) );
		
		listOfServicesWeAreWaitingFor.Add( Services.GetPlayerGameData( this.OnGotPlayerRequestedData, userIdWeAreTryingToGet, timeToWaitOnCall ) );
		
		listOfServicesWeAreWaitingFor.Add( Services.RequestToAttackUser( this.OnAttackRequestSuccessful, userIdWeAreTryingToGet, timeToWaitOnCall) );
	}
	
	bool allServicesFinished()
	{
		// An empty list reads as not finished, so nothing counts as ready before at least one call
		// has been registered.
		return listOfServicesWeAreWaitingFor.Count > 0 
			&& listOfServicesWeAreWaitingFor.TrueForAll(wrapped => wrapped.isFinished() );
	}
	
	void OnGotPlayerRequestedData( bool wasSuccessful, ServerUserObject returnedUser )
	{
		if( returnedUser != null )
		{
			if( returnedUser.game_data != null )
			{
				// A reply whose user id differs from the target is dropped without notifying the
				// caller.
				if( returnedUser.game_data.userId != userIdWeAreTryingToGet )
				{
					//Sanity check, response hooked into wrong request
					return;
				}
			}
		}
		if( wasSuccessful == false  )
		{
			failedToGetMatchmaking("Couldn't get the other player's base.");
			return;
		}
		if( returnedUser != null )
		{
			// Attacking a member of one's own alliance fails the request.
			if ( Model.model.currentPlayer.IsInAlliance() )
			{
				if( returnedUser.alliance_id == Model.model.currentPlayer.allianceId )
				{
					failedToGetMatchmaking("They're in your alliance. No friendly fire!");
					return;
				}
			}
		}
		
		//Otherwise general success!
		userObjectToReturn = returnedUser;
		
		if( allServicesFinished() )
		{
			ReadyToAttack();
		}
	}
	
	void OnSaveGameDataToServer( bool wasSuccessful )
	{
		if( wasSuccessful == false )
		{
			//data is newer on the server
			if( GetSessionIdClass.dataOnServerIsNewerThanMyData() || SyncUserCall.shouldResetLocalData )
			{
				wasServerHadNewerDataError = true;
				
				clear();//shut off all local calls that are still going.
			}
			
			
			failedToGetMatchmaking("Saving failed.");
			return;
		}
		if( allServicesFinished() )
		{
			ReadyToAttack();
		}
	}
	
	void OnAttackRequestSuccessful(bool wasSuccessful)
	{
		if( wasSuccessful == false )
		{
			failedToGetMatchmaking("This player has taken too much of a beating today, so you can't attack them right now.");
			return;
		}
		if( allServicesFinished() )
		{
			ReadyToAttack();
		}
	}

	/// <summary>
	/// Shared failure path: records the message, cancels every tracked call, then reports false.
	/// </summary>
	void failedToGetMatchmaking( string toDisplayToUser )
	{
		errorCode = toDisplayToUser;
		clear();
		
		if( returnDelegate != null )
		{
			returnDelegate(false);
		}
	}
	
	/// <summary>
	/// Clears the last loaded replay tape before reporting success.
	/// </summary>
	public void ReadyToAttack()
	{
		Replay.ClearLastLoadedReplayTape();
		
		if( returnDelegate != null )
		{
			returnDelegate(true);
		}
	}
	
	public bool isFinished()
	{
		// Unlike allServicesFinished, this also requires the target's data to have arrived.
		if( userObjectToReturn == null )
		{
			return false;
		}
		foreach( ServerDelegateWrapper sd in listOfServicesWeAreWaitingFor )
		{
			if( sd.isFinished() == false )
			{
				return false;
			}
		}
		return true;
	}
	
	public void clear()
	{
		listOfServicesWeAreWaitingFor.ForEach(wrapped => wrapped.clear());
	}
	
	/// <summary>
	/// Joins each call's name and finished flag, e.g. name_True, with no separator between entries;
	/// a null entry shows as null_delegate.
	/// </summary>
	public string getStringOfActiveCallsAndStatus()
	{
		string toReturn = string.Empty;
		foreach( ServerDelegateWrapper sd in listOfServicesWeAreWaitingFor )
		{
			if( sd == null )
			{
				toReturn += "null_delegate";
			}
			else
			{
				toReturn += sd.nameOfWhatWeAreListeningFor() + "_" + sd.isFinished();
			}
		}
		return toReturn;
	}
	#endregion
}
