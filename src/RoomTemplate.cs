/*
 * Provides a room skeleton with the same lifecycle hooks as other rooms. Debug options run only in
 * test builds. An analytics helper reports troll-island outcomes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RoomTemplate : Room {
	
	protected override void Start() {
		base.Start();
    }
    
    protected override void OnEnter() {
    	base.OnEnter();
    	
    	if (burlyEngine.TestBuild) {
    		DebugOptions();
    	}
    }
    
    protected override void OnExit() {
    	base.OnExit();
    }
    
    private void DebugOptions() {
    }
    
    private void SendAnalyticsEvent(bool outwittedTroll = false) {
    	// The two this-cycle flags are always opposites; the previous-visit values are read from
    	// the "VisitedPaths" state.
    	analyticsEventData = new Dictionary<string, object> {
    		{"outwittedTrollThisCycle", outwittedTroll},
    		{"tossedByTrollThisCycle", !outwittedTroll},
    		{"previouslyOutwittedTroll", stateMan.GetValue("VisitedPaths", "outwittedTroll")},
    		{"previouslyTossedByTroll", stateMan.GetValue("VisitedPaths", "tossedByTroll")}
    	};
    	stateMan.AnalyticsEvent("finishedTrollIsland", analyticsEventData);
    }
    
    private void StartMusic() {
    }
    
    protected override IEnumerator EnterNarrative() {
    	// Waits for the base narrative to finish, so adding steps after this line runs them
    	// afterwards.
    	yield return StartCoroutine(base.EnterNarrative());
    }
    
    protected override IEnumerator ExitNarrative() {
    	yield return StartCoroutine(base.ExitNarrative());
    }
}
