/*
 * A root state with no parent that can always be entered; its setup only runs FlurryWrapper.init
 * and completes, and its cleanup does nothing.
 */
using System;

public class SetupManagersState : StateBase {
	public static int frameInitializedMobageOn;

	public static SetupManagersState instance = new SetupManagersState();

	protected override IState parent { get { return null; } }

	public override bool canEnter() {
		return true;
	}

	public override void setup(Action<bool> onCompleted) {
		FlurryWrapper.init();
		Complete(onCompleted);
	}

	public override bool cleanup() {
		return true;
	}
}
