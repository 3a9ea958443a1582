/*
 * Fills one list row from either a player entry or an attack record. Both Init overloads end in
 * Display, which sets playerInfo, the labels and the ally icon. attackInfo is kept for attack rows
 * and cleared for player rows, so it tells which kind a row holds. OnClick passes the row to
 * Clicked when that is set.
 */
using System;
using UnityEngine;

/// <summary>
/// One row of a player list: a player to attack or invite, or a past attack with the opponent in it.
/// </summary>
public class UI_PlayerListItem : MonoBehaviour {
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel allianceLabel;
	public UILabel detailLabel;
	public GameObject allyIcon;
	public UIBasicButton button;

	public Action<UI_PlayerListItem> Clicked;

	public ServerUserListItem playerInfo { get; private set; }
	public ServerAttackObject attackInfo { get; private set; }

	public void Init(ServerUserListItem player, bool isFriendly) {
		attackInfo = null;
		// The ally icon shows when the caller says friendly or the player is flagged as an ally.
		// The detail reads Locked only for an NPC that is not unlocked.
		Display(player, isFriendly || player.isAlly, player.npcUnlocked || player.playerType != Player.Type.NPC ? string.Empty : "Locked");
	}

	public void Init(ServerAttackObject attack) {
		attackInfo = attack;
		bool weAttacked = Model.modelIsAvailable && attack.attacker == Model.model.currentPlayer.playerID;
		// The opponent is the other side of the attack. If its list item is missing, a bare entry
		// with only the user id is made, and Display then shows that id as the name.
		ServerUserListItem opponent = (weAttacked ? attack.targetPlayer : attack.attackerPlayer) ?? new ServerUserListItem { userId = weAttacked ? attack.target : attack.attacker };
		// We attacked and win is true, or we were attacked and win is false: both count as won.
		bool won = weAttacked == attack.win;
		Display(opponent, opponent.isAlly, (weAttacked ? "You attacked: " : "Attacked you: ") + (won ? "won" : "lost"));
	}

	private void Display(ServerUserListItem player, bool friendly, string detail) {
		playerInfo = player;
		nameLabel.text = string.IsNullOrEmpty(player.name) ? player.userId.ToString() : player.name;
		levelLabel.text = player.level.ToString();
		allianceLabel.text = player.allianceName ?? string.Empty;
		detailLabel.text = detail;
		allyIcon.SetActive(friendly);
	}

	public void Show(bool show) {
		gameObject.SetActive(show);
	}

	public void ResetList() {
		EnableBadge(false);
	}

	public void EnableBadge(bool enable) {
		button.EnableBadge(enable);
	}

	void OnClick() {
		if (Clicked != null) {
			Clicked(this);
		}
	}
}
