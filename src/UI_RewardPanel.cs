using UnityEngine;

/// <summary>
/// The rewards of a mission: one label per currency, each hidden when the reward gives none of it.
/// </summary>
public class UI_RewardPanel : MonoBehaviour {
	public UILabel scrapLabel;
	public UILabel oilLabel;
	public UILabel cashMoneyLabel;
	public UILabel xpLabel;

	public void Set(ContractStaticProperties reward) {
		gameObject.SetActive(true);
		SetAmount(scrapLabel, reward.scrap);
		SetAmount(oilLabel, reward.oil);
		SetAmount(cashMoneyLabel, reward.cashMoney);
		SetAmount(xpLabel, reward.xp);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	private static void SetAmount(UILabel label, int amount) {
		label.gameObject.SetActive(amount > 0);
		label.text = amount.ToString();
	}
}
