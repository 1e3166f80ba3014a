using System.Collections;
using UnityEngine;

/// <summary>
/// The shield held over the boat in the storm: two halves in UI space that spread apart from the
/// shield's x. The player pulls a half outward through the mask half of its side; released, the
/// shield springs back to neutral. Pulled past the reach of the mask halves, the drag carries the
/// view on; pushed in too far, the shield collapses for good.
/// </summary>
public class Shield : Prop {
	[SerializeField] private Prop        leftHalf;
	[SerializeField] private Prop        rightHalf;
	
	/// <summary> Distance of each half from the shield's x at rest. </summary>
	[SerializeField] private float       neutralSpread  = 400.0f;
	/// <summary> At or below this distance the shield collapses. </summary>
	[SerializeField] private float       collapseSpread = 100.0f;
	/// <summary> Reach of each half; Setup replaces it with the reach of the mask halves. </summary>
	[SerializeField] private float       maxSpread      = 550.0f;
	/// <summary> Seconds to close from max spread back to neutral. </summary>
	[SerializeField] private float       closeTime      = 0.5f;
	
	private                  MaskHalf    leftMask;
	private                  bool        isCollapsed, isCollapsing, isReturningToNeutral;
	private                  float       spread;
	private                  IEnumerator ieSpread;
	
	#region Properties
	public Prop LeftHalf {
		get { return leftHalf; }
	}
	
	public Prop RightHalf {
		get { return rightHalf; }
	}
	
	/// <summary> UI x of the left half. </summary>
	public new float LeftBound {
		get { return leftHalf.X; }
	}
	
	/// <summary> UI x of the right half. </summary>
	public new float RightBound {
		get { return rightHalf.X; }
	}
	
	public float CloseTime {
		get { return closeTime; }
	}
	
	public bool IsCollapsed {
		get { return isCollapsed; }
	}
	
	/// <summary> True while a timed move is closing the shield. </summary>
	public bool IsCollapsing {
		get { return isCollapsing; }
	}
	
	public bool IsReturningToNeutral {
		get { return isReturningToNeutral; }
	}
	#endregion
	
	/// <summary>
	/// Takes the mask halves that steer the shield, sets the halves' reach to theirs and puts the
	/// shield up at neutral. The left mask tells which side a drag pulls.
	/// </summary>
	public void Setup(MaskHalf leftMask, MaskHalf rightMask) {
		this.leftMask = leftMask;
		
		maxSpread   = Mathf.Max(neutralSpread, Mathf.Min(rightMask.MaxPosition.x - X, X - leftMask.MaxPosition.x));
		StopSpreading();
		isCollapsed = false;
		SetSpread(neutralSpread);
	}
	
	/// <summary>
	/// Spreads the shield by a drag on the touched mask half: outward opens, inward closes. What
	/// passes the halves' reach pans the camera the same way.
	/// </summary>
	public void MoveBy(float dragDistance) {
		if (isCollapsed) {
			return;
		}
		
		// A drag takes over from any spring back.
		StopSpreading();
		
		float outward = dragDistance;
		if (BurlyMask.Manager.TouchedMask == leftMask) {
			outward = -dragDistance;
		}
		
		float newSpread = spread + outward;
		if (newSpread > maxSpread) {
			PanCamera((newSpread - maxSpread) * Mathf.Sign(dragDistance));
			newSpread = maxSpread;
		}
		
		SetSpread(newSpread);
		
		if (spread <= collapseSpread) {
			Collapse();
		}
	}
	
	/// <summary> Springs back to neutral at the close rate. </summary>
	public void ReturnToNeutral() {
		if (isCollapsed) {
			return;
		}
		
		// CloseTime covers the distance from max to neutral; other distances take their share.
		float returnTime = closeTime * Mathf.Abs(spread - neutralSpread) / Mathf.Max(maxSpread - neutralSpread, 1.0f);
		StartSpreading(neutralSpread, returnTime, true);
	}
	
	public IEnumerator ReturnToNeutral(float returnTime) {
		if (!isCollapsed) {
			StartSpreading(neutralSpread, returnTime, true);
		}
		
		while (isReturningToNeutral) {
			yield return null;
		}
	}
	
	/// <summary> Opens the shield to its full reach at the close rate. </summary>
	public IEnumerator ExpandToMax() {
		float expandTime = closeTime * Mathf.Abs(maxSpread - spread) / Mathf.Max(maxSpread - neutralSpread, 1.0f);
		StartSpreading(maxSpread, expandTime, false);
		
		while (ieSpread != null) {
			yield return null;
		}
	}
	
	/// <summary> Folds both halves onto the centre; the shield stays down. </summary>
	private void Collapse() {
		isCollapsed = true;
		StartSpreading(0.0f, closeTime * spread / neutralSpread, false);
	}
	
	private void PanCamera(float uiDistance) {
		BurlyCamera camera = BurlyCamera.Manager;
		// UI units become world units at the ratio of the two cameras' sizes.
		float worldDistance = uiDistance * camera.OrthographicSize / UICamera.Manager.OrthographicSize;
		camera.SetPosition(new Vector2(camera.X + worldDistance, camera.Y));
	}
	
	private void SetSpread(float newSpread) {
		spread      = newSpread;
		leftHalf.X  = X - spread;
		rightHalf.X = X + spread;
	}
	
	private void StartSpreading(float destSpread, float moveTime, bool returning) {
		StopSpreading();
		
		isReturningToNeutral = returning;
		isCollapsing         = destSpread < spread;
		ieSpread             = CoSpreadTo(destSpread, moveTime);
		StartCoroutine(ieSpread);
	}
	
	private void StopSpreading() {
		if (ieSpread != null) {
			StopCoroutine(ieSpread);
			ieSpread = null;
		}
		isReturningToNeutral = false;
		isCollapsing         = false;
	}
	
	private IEnumerator CoSpreadTo(float destSpread, float moveTime) {
		float startSpread = spread;
		float elapsedTime = 0.0f;
		float pctMove     = 0.0f;
		
		while (pctMove < 1.0f) {
			elapsedTime += DeltaTime;
			pctMove      = moveTime > 0.0f ? elapsedTime / moveTime : 1.0f;
			SetSpread(Mathf.Lerp(startSpread, destSpread, pctMove));
			yield return null;
		}
		
		ieSpread             = null;
		isReturningToNeutral = false;
		isCollapsing         = false;
	}
}
