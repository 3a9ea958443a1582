using System.Collections.Generic;
using UnityEngine;

public class UI_UnitQueue : MonoBehaviour
{
	public UI_UnitQueueItem firstItem;
	public UIFilledSprite firstItemMeter;
	public UILabel firstItemTimeLeft;
	public List<UI_UnitQueueItem> queueItems;

	private ContractInstance firstItemContract;

	public void Refresh(Inspectable inspectable)
	{
		string[] items = inspectable.unitQueue.ToArray();
		
		// the first one is always for the first item in the queue.
		if (items.Length > 0)
		{
			// The head of the queue gets its own highlighted slot with a timer and meter.
			firstItem.Set(Model.dictionaryOfStaticProperties[items[0]], true);
			firstItemContract = inspectable.currentUnitQueueContract;
			firstItemTimeLeft.gameObject.SetActive(true);
		}
		else
		{
			firstItem.Set(null);
			firstItemContract = null;
			firstItemTimeLeft.gameObject.SetActive(false);
			firstItemMeter.fillAmount = 0;
		}
		
		// fill the item with the rest of the queue.
		for (int i = 0; i < queueItems.Count; i++)
		{
			// the first one is just the first item in the queue so far, i+1 so that it's the second item in the UI queue.
			int idx = i+1;
			
			ItemStaticProperties itemProps;
			if (idx < items.Length && Model.dictionaryOfStaticProperties.TryGetValue(items[idx], out itemProps))
			{
				queueItems[i].Set(itemProps);
			}
			else
			{
				queueItems[i].Set(null);
			}
		}
	}
	
	private void Update()
	{
		// The timer and meter only advance while the contract is running.
		if (firstItemContract != null && firstItemContract.status == ContractInstance.ContractUpdateStatus.RUNNING)
		{
			UpdateFirstItemTime(firstItemContract);
		}
	}

	private void UpdateFirstItemTime(ContractInstance contract)
	{
		long timeLeft = contract.millisecondsTotalToFinishContract - contract.millisecondsAcitve;
		firstItemTimeLeft.text = Util.MsToHumanReadable(timeLeft);
		
		// Example: 30000 ms active out of 120000 total gives a fill of 0.25.
		float meter = (float)contract.millisecondsAcitve / (float)contract.millisecondsTotalToFinishContract;
		firstItemMeter.fillAmount = meter;
	}
}
