/*
 * Fills the post-attack summary panel and wires its two buttons. UpdateDefenseSummary stores the
 * attacker's name and sets the labels. Show(true) binds revenge to OnSelectRevengeButton, and
 * binds close to hiding the panel and passing the stored name to OnSummaryPopupClosed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The defense summary shown after the player's base was attacked, with revenge and close buttons.
/// </summary>
public class AttackResultsController : GUIController {
	public UILabel titleLabel;
	public UILabel attackerLabel;
	public UILabel unitsKilledLabel;
	public UILabel buildingsLostLabel;
	public UILabel smackTalkLabel;
	public UIBasicButton revengeButton;
	public UIBasicButton closeButton;

	public Action OnSelectRevengeButton;
	public Action<string> OnSummaryPopupClosed;

	private string attackerName;

	public override void Show(bool show) {
		base.Show(show);
		if (show) {
			// The handlers are reassigned on every show, replacing earlier ones rather than adding
			// to them.
			revengeButton.Clicked = delegate {
				if (OnSelectRevengeButton != null) {
					OnSelectRevengeButton();
				}
			};
			closeButton.Clicked = delegate {
				// The callback is read before hiding, so the handler called is the one present at
				// the click.
				Action<string> closed = OnSummaryPopupClosed;
				Show(false);
				if (closed != null) {
					closed(attackerName);
				}
			};
		}
	}

	public void UpdateDefenseSummary(bool attackerWon, Dictionary<ItemStaticProperties, int> unitsKilled, List<Placeable> buildingsLost, string attackerName, string allianceName, string smackTalk) {
		this.attackerName = attackerName;
		titleLabel.text = attackerWon ? "DEFEAT" : "VICTORY";
		attackerLabel.text = string.IsNullOrEmpty(allianceName) ? attackerName : attackerName + "\n[" + allianceName + "]";
		int kills = 0;
		// Kills are summed over every unit type, e.g. 3 of one and 2 of another gives 5.
		foreach (int count in unitsKilled.Values) {
			kills += count;
		}
		unitsKilledLabel.text = kills.ToString();
		buildingsLostLabel.text = buildingsLost.Count.ToString();
		smackTalkLabel.text = smackTalk ?? string.Empty;
		// The revenge button is shown only when there is an attacker name.
		revengeButton.Show(!string.IsNullOrEmpty(attackerName));
	}
}
