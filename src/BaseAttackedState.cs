/*
 * Presents the newest attack on the player's base since their last session. setup picks the attack
 * with the largest timestamp and hides the home screen. It rebuilds the lost buildings and
 * per-unit kill totals from that attack's metadata, starts loading its replay tape if one is
 * valid, and hands everything to a BaseAttackedResultsHandler whose close action returns home.
 * cleanup tears down that GUI, clears all stored attacks (not only the one shown) and restores the
 * home screen.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Shows the player what happened to their base while they were away: the latest attack's cinematic,
/// an offer to watch its replay, and the defense summary.
/// </summary>
public class BaseAttackedState : StateBase {
	public static BaseAttackedState instance = new BaseAttackedState();

	private BaseAttackedResultsHandler resultsHandler;

	protected override IState parent { get { return HomeState.instance; } }

	public override bool canEnter() {
		return Model.modelIsAvailable && Model.model.attacksSinceLastSession.Count > 0;
	}

	public override void setup(Action<bool> onCompleted) {
		List<ServerAttackObject> attacks = Model.model.attacksSinceLastSession;
		// With no attacks, setup still completes and switches to HomeState a frame later instead
		// of during setup.
		if (attacks.Count == 0) {
			Complete(onCompleted);
			SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() => State.setState(HomeState.instance));
			return;
		}
		ServerAttackObject attack = attacks[0];
		foreach (ServerAttackObject other in attacks) {
			// The strict comparison keeps the first in list order among attacks with equal
			// timestamps.
			if (other.timestamp > attack.timestamp) {
				attack = other;
			}
		}
		HomeState.instance.ShowHomeScreen(false);

		var unitsKilled = new Dictionary<ItemStaticProperties, int>();
		var buildingsLost = new List<Placeable>();
		AttackResultsCall.AttackResultsMetadataVO metadata = AttackResultsCall.AttackResultsMetadataVO.createAttackResultsMetadata(attack.metadata, attack.metadataVersion);
		if (metadata != null) {
			foreach (var destroyed in metadata.buildingsDestroyed) {
				// GetGridObject takes the column first. A building listed more than once is
				// counted once.
				Placeable building = GridSpace.Instance.GetGridObject(destroyed.gridColumnOfDamagedBuilding, destroyed.gridRowOfDamagedBuilding);
				if (building != null && !buildingsLost.Contains(building)) {
					buildingsLost.Add(building);
				}
			}
			foreach (var kills in metadata.unitsKilledByDefenderBuildings) {
				foreach (KeyValuePair<string, int> kill in kills.howManyOfTypesKilled) {
					ItemStaticProperties unit;
					// Unknown unit ids are skipped. Counts from several buildings are summed per
					// unit, e.g. 2 and 3 of one unit give 5.
					if (Model.dictionaryOfStaticProperties.TryGetValue(kill.Key, out unit)) {
						int count;
						unitsKilled.TryGetValue(unit, out count);
						unitsKilled[unit] = count + kill.Value;
					}
				}
			}
		}
		// The replay is loaded only when it has a URL and a version that Replay accepts.
		if (attack.replayDataUrl != null && Replay.VersionIsValid(attack.replayDataVersion)) {
			Replay.ResetLastLoadError();
			Replay.LoadTapeFromURL(attack.replayDataUrl, attack.replayDataVersion);
		}

		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.DefenseResults);
		resultsHandler = new BaseAttackedResultsHandler {
			unitsKilled = unitsKilled,
			buildingsLost = buildingsLost,
			smackTalk = metadata != null ? metadata.smackTalk : null,
			player = Model.model.currentPlayer,
			lastAttackObjectForReplays = attack,
			attackResultsController = GUIControllers.GetController<AttackResultsController>(),
			OnCloseClicked = delegate { State.setState(HomeState.instance); }
		};
		resultsHandler.ShowAttackResults();
		Model.model.save();
		Complete(onCompleted);
	}

	public override bool cleanup() {
		if (resultsHandler != null) {
			resultsHandler.cleanupGUI();
			resultsHandler = null;
		}
		Model.model.attacksSinceLastSession.Clear();
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.DefenseResults);
		HomeState.instance.ShowHomeScreen(true);
		return true;
	}
}
