/*
 * Tracks one timed contract's progress. The total duration in milliseconds comes from a
 * ContractStaticProperties definition, millisecondsAcitve holds the elapsed time, and status moves
 * through the ContractUpdateStatus values. FinishNow sets elapsed time to the total, asks
 * SimpleContractInstanceHandler to stop the owner's contract, and then marks the contract
 * FINISHED.
 */
using UnityEngine;
#pragma warning disable 0414
using System.ComponentModel;
using System;

[Serializable]
public class ContractInstance
{
	public enum ContractUpdateStatus
	{
		NOT_STARTED,
		STARTED,
		RUNNING,
		FINISHED
	}
	
	public enum Type
	{
		INSTANT,
		CONSTRUCTION,
		UPGRADING,
		TRAINING,
		REPAIRING,
		GENERATION
	}
	
    public long millisecondsAcitve;

	[JsonFx.Json.JsonIgnore]
	public string name;
	
	[JsonFx.Json.JsonIgnore]
	public Type type;	
	
	[DefaultValue(null)]
	public DateTime? modifiedAtGMT;
	public long millisecondsTotalToFinishContract;
	
	public ContractUpdateStatus status;
	
	[DefaultValue(0)]
	public int stored = 0;
	
	public ContractInstance(ContractStaticProperties staticPropertiesForThisContract)
	{
		setDefinition(staticPropertiesForThisContract);
	}
	
	public void setDefinition(ContractStaticProperties contractDefinition)
	{
		// Converts seconds to milliseconds; for example, 90 seconds gives 90000.
		millisecondsTotalToFinishContract = contractDefinition.secondsToComplete * 1000;
		
		if(ItemStaticProperties.overrideRequirements)
		{
			millisecondsTotalToFinishContract = 300; //test hack to make everything complete faster
		}
	}
	
	 /// <summary>
	 /// Leaves every field at its default value, so the total duration stays zero until
	 /// setDefinition is called.
	 /// </summary>
	 public ContractInstance()
    {
    }
	
    public bool isFinished()
    {
        return status == ContractUpdateStatus.FINISHED;
    }
	
	public override string ToString ()
	{
		string modifiedAtString = "null";
		
		if(modifiedAtGMT != null)
		{
			modifiedAtString = modifiedAtGMT.Value.ToString();	
		}
		
		return "modifiedAt: " + modifiedAtString + " status: " + status.ToString() + " active:" + millisecondsAcitve + " total in contract: " + millisecondsTotalToFinishContract;
	}
	
	public void FinishNow (MonoBehaviour owner)
	{
		// Elapsed time is marked complete first and FINISHED is set last, so isFinished still
		// returns false while the stop call runs.
		millisecondsAcitve = millisecondsTotalToFinishContract;
		bool cancelledContract = SimpleContractInstanceHandler.instance.stopContractFromMonobehaviour(owner, true);
		
		D.assert(cancelledContract, "did not finish a contract");
		
		status = ContractUpdateStatus.FINISHED;
	}
}
