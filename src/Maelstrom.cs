/*
 * Slides two halves sideways in opposite directions from drag input and clamps them at the
 * collapsed or wide limit. Each LateUpdate hides or shows trailing curves according to the left
 * half's X, and the mask halves follow the halves. Coroutines started here loop forever: paired
 * lines scroll in leapfrog fashion and the inner masks sway side to side.
 */
using UnityEngine;
using System.Collections;

public class Maelstrom : Prop {

	[SerializeField] private BurlyObject[] curvesLeft;
	public BurlyObject[] CurvesLeft { get { return curvesLeft; } }
	[SerializeField] private BurlyObject[] curvesRight;
	public BurlyObject[] CurvesRight { get { return curvesRight; } }
	[SerializeField] private BurlyObject[] lineEdgesLeft;
	public BurlyObject[] LineEdgesLeft { get { return lineEdgesLeft; } }
	[SerializeField] private BurlyObject[] lineEdgesRight;
	public BurlyObject[] LineEdgesRight { get { return lineEdgesRight; } }
	[SerializeField] private BurlyObject[] lines;
	[SerializeField] private BurlyObject[] fgLines;
	[SerializeField] private BurlyObject[] fgLines_02;
	[SerializeField] private BurlyObject[] bgLines;
	[SerializeField] private BurlyObject[] bgLines_02;
	[SerializeField] private Prop innerMaskLeft;
	[SerializeField] private Prop innerMaskRight;
	[SerializeField] private Prop leftHalf;
	public Prop LeftHalf { get { return leftHalf; } }
	[SerializeField] private Prop rightHalf;
	public Prop RightHalf { get { return rightHalf; } }
	[SerializeField] private BurlyObject[] colorChangingFills;
	private bool atMin;
	public bool AtMin { get { return atMin; } }
	private bool atMax;
	public bool AtMax { get { return atMax; } }
	private BurlyCurves burlyCurves;
	/// <summary>
	/// These are limits on the left half's X: 700 is collapsed and -666 is wide, and the right half
	/// takes the opposite sign.
	/// </summary>
	private const float minX = 700f;
	private const float maxX = -666f;
	private const float moveSpeed = 666f;
	private MaskHalf leftBurlyMask;
	private MaskHalf rightBurlyMask;
	private int lastCurveIndex;
	private int numCurves;
	private int numCurvesToDisable;
	private int numCurvesDisabled;
	private float openTime;

	private Vector2 leftInnerMaskNeutralPosition;
	private Vector2 rightInnerMaskNeutralPosition;
	private Vector2 leftHalfNeutralPosition;
	private Vector2 rightHalfNeutralPosition;

	/// <summary>
	/// Example: a left half at X -333 gives 0.5 toward wide.
	/// </summary>
	public float PercentageTraveledTowardWide {
		get {
			if (atMax) {
				return 1f;
			} else if (leftHalf.X < 0f) {
				return (leftHalf.X / maxX);
			}
			return 0f;
		}
	}

	public float PercentageTraveledTowardContracted {
		get {
			if (atMin) {
				return 1f;
			} else if (leftHalf.X > 0f) {
				return (leftHalf.X / minX);
			}
			return 0f;
		}
	}

	/// <summary>
	/// Scans from the end and returns the highest visible index, or 0 when none is visible; the
	/// right-side version returns -1 in that case.
	/// </summary>
	public int LowestVisibleCurveLeftIndex {
		get {
			for (int curveIndex = curvesLeft.Length - 1; curveIndex >= 0; curveIndex -= 1) {
				if (curvesLeft[curveIndex].IsVisible) {
					return curveIndex;
				}
			}
			return 0;
		}
	}

	public int LowestVisibleCurveRightIndex {
		get {
			for (int curveIndex = curvesRight.Length - 1; curveIndex >= 0; curveIndex -= 1) {
				if (curvesRight[curveIndex].IsVisible) {
					return curveIndex;
				}
			}
			return -1;
		}
	}

	protected override void Start () {
		base.Start();
		burlyCurves = BurlyEngine.Manager.Curves;
		leftBurlyMask = BurlyMask.Manager.MaskLeft;
		rightBurlyMask = BurlyMask.Manager.MaskRight;
		leftHalfNeutralPosition = leftHalf.Position2D;
		rightHalfNeutralPosition = rightHalf.Position2D;

		numCurves = curvesLeft.Length;
		lastCurveIndex = numCurves - 1;
	}

	void LateUpdate () {
		if (!atMin) {
			if (Mathf.Approximately(leftHalf.X, 0f)) {
				numCurvesToDisable = 1;
			} else if (leftHalf.X < 0f) {	
				// The cast happens before the division, which truncates toward zero: X -150 gives
				// 0 and X 250 gives 4. Below -200 the count turns negative, and then neither
				// branch runs.
				numCurvesToDisable = 1 + (int) leftHalf.X / 100;
			} else {
				numCurvesToDisable = 2 + (int) leftHalf.X / 100;
			}
			if (numCurvesToDisable < numCurvesDisabled && numCurvesToDisable >= 0) {
				// Shows curves until only the last numCurvesToDisable stay hidden: with 8 curves,
				// going from 4 hidden to 1 shows indices 4 to 6. curvesRight must be at least as
				// long as curvesLeft.
				for (int curveIndex = lastCurveIndex - (numCurvesDisabled - 1); curveIndex < numCurves - numCurvesToDisable; curveIndex += 1) {
					curvesLeft[curveIndex].Show();
					curvesRight[curveIndex].Show();
				}
				numCurvesDisabled = numCurvesToDisable;
			} else if (numCurvesToDisable > numCurvesDisabled && numCurvesToDisable <= numCurves) {
				for (int curveIndex = lastCurveIndex; curveIndex > lastCurveIndex - numCurvesToDisable; curveIndex -= 1) {
					curvesLeft[curveIndex].Hide();
					curvesRight[curveIndex].Hide();
				}
				numCurvesDisabled = numCurvesToDisable;
			}
		}
		leftBurlyMask.X = leftHalf.X;
		rightBurlyMask.X = rightHalf.X;
	}

	void OnEnable () 
	{
		// A stored zero vector counts as not yet captured, so neutral positions are taken on the
		// first enable, and again on later enables while the left mask sits at zero.
		if (leftInnerMaskNeutralPosition == Vector2.zero) {
			leftInnerMaskNeutralPosition = innerMaskLeft.LocalPosition2D;
			rightInnerMaskNeutralPosition = innerMaskRight.LocalPosition2D;
		}
		StartCoroutine(InnerMaskAnimation());
	}

	public void MoveLines () {
		for (int index = 0; index < fgLines.Length; index += 1) {
			// The _02 arrays are read with the same index, so they need at least as many entries;
			// background pairs scroll right.
			StartCoroutine(MoveLine(fgLines[index], fgLines_02[index]));
		}
		for (int index = 0; index < bgLines.Length; index += 1) {
			StartCoroutine(MoveLine(bgLines[index], bgLines_02[index], true));
		}
	}

	/// <summary>
	/// Each leg moves the outgoing line to ±2741 while the incoming line comes to 0, at 360 units
	/// per second or about 7.6 seconds. The outgoing line then jumps to the far side and the roles
	/// swap; only the outgoing line decides when a leg ends.
	/// </summary>
	IEnumerator MoveLine (BurlyObject lineOne, BurlyObject lineTwo, bool moveRight = false) {
		float moveAmount = -2741f;
		if (moveRight) {
			moveAmount *= -1f;
		}
		while (true) {
			while (!Mathf.Approximately(lineOne.X, moveAmount)) {
				lineOne.X = Mathf.MoveTowards(lineOne.X, moveAmount, 360f * DeltaTime);
				lineTwo.X = Mathf.MoveTowards(lineTwo.X, 0f, 360f * DeltaTime);
				yield return null;
			}
			lineOne.X = -moveAmount;
			while (!Mathf.Approximately(lineTwo.X, moveAmount)) {
				lineTwo.X = Mathf.MoveTowards(lineTwo.X, moveAmount, 360f * DeltaTime);
				lineOne.X = Mathf.MoveTowards(lineOne.X, 0f, 360f * DeltaTime);
				yield return null;
			}
			lineTwo.X = -moveAmount;
		}
	}

	public void MoveBy (float dragAmount, bool touchOriginatedOnLeft) {
		// Each half moves half the drag in opposite directions, so a drag of 100 moves each half
		// by 50, after any current move on the halves is cancelled.
		dragAmount *= .5f;
		leftHalf.CancelMove();
		rightHalf.CancelMove();
		leftHalf.X += dragAmount;
		rightHalf.X -= dragAmount;
		if (leftHalf.X > minX || Mathf.Approximately(leftHalf.X, minX)) {
			SetToCollapsed();
			return;
		} else if (leftHalf.X < maxX || Mathf.Approximately(leftHalf.X, maxX)) {
			SetToWide();
			return;
		}
		atMin = false;
		atMax = false;
	}

	public void SetToWide () {
		leftHalf.X = maxX;
		rightHalf.X = -maxX;
		atMax = true;
		atMin = false;
	}

	public void SetToCollapsed () {
		leftHalf.X = minX;
		rightHalf.X = -minX;
		atMin = true;
		atMax = false;
		// LateUpdate stops updating curves while collapsed, so these stay hidden until the
		// maelstrom leaves that state; counting them all hidden lets it show them again then.
		for (int curveIndex = 0; curveIndex < curvesLeft.Length; curveIndex += 1) {
			curvesLeft[curveIndex].Hide();
			curvesRight[curveIndex].Hide();
		}
		numCurvesDisabled = numCurves;
	}

	void SetFillColor (Color newColor) {
		for (int index = 0; index < colorChangingFills.Length; index += 1) {
			colorChangingFills[index].SetColor(newColor);
		}
	}

	void SetLineColor (Color newColor) {
		for (int index = 0; index < lines.Length; index += 1) {
			lines[index].SetColor(newColor);
		}
		for (int index = 0; index < curvesLeft.Length; index += 1) {
			curvesLeft[index].SetColor(newColor);
			curvesRight[index].SetColor(newColor);
		}
	}

	public IEnumerator ReturnToNeutral () {
		// Both halves use the left half's time, its distance divided by 666 units per second: 333
		// units takes 0.5 seconds. The flags clear only after the right half finishes.
		openTime = Vector2.Distance(leftHalf.Position2D, leftHalfNeutralPosition) / moveSpeed;
		StartCoroutine(leftHalf.MoveTo(leftHalfNeutralPosition, openTime, burlyCurves.EaseIn));
		yield return StartCoroutine(rightHalf.MoveTo(rightHalfNeutralPosition, openTime, burlyCurves.EaseIn));
		atMin = false;
		atMax = false;
	}

	public IEnumerator InnerMaskAnimation () {
		float innerMaskMoveSpeed = 50f;
		float xShift = -10f;
		while (true) {
			// The target alternates between 10 units left and 10 units right of the captured
			// neutral, moving at 50 units per second; the right mask gets the same step, so the
			// spacing between the masks holds.
			float destX = leftInnerMaskNeutralPosition.x + xShift;
			while (!Mathf.Approximately(innerMaskLeft.LocalX, destX)) {
				float newLocalX = Mathf.MoveTowards(innerMaskLeft.LocalX, destX, innerMaskMoveSpeed * Time.deltaTime);
				innerMaskRight.LocalX += newLocalX - innerMaskLeft.LocalX;
				innerMaskLeft.LocalX = newLocalX;
				yield return null;
			}
			xShift = -xShift;
		}
	}
}
