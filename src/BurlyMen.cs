using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The three brothers as one group. The first room that has them instantiates the group, which
/// then persists across rooms; each room's Start calls Reset. Brothers are indexed 0 steady, 1
/// brave and 2 hasty, which is also how the rooms index per-brother waypoint sets.
/// </summary>
public class BurlyMen : Prop {
	/// <summary> Brothers named from the first walker to the last. </summary>
	public enum Order {
		HastyBraveSteady,
		SteadyBraveHasty,
	}
	
	// Assignments in Inspector
	[SerializeField] private  Actor    steadyBeard;
	[SerializeField] private  Actor    braveBeard;
	[SerializeField] private  Actor    hastyBeard;
	[SerializeField] private  Prop[]   barrels;
	[SerializeField] private  float    defaultMoveSpeed      = 300.0f;
	[SerializeField] private  float    pauseBetweenBurlyMen  = 0.25f;
	[SerializeField] private  float    stackingDistance      = 60.0f;
	
	private          static   BurlyMen burlyMen;
	
	private          Actor[]           brothersBeard;
	private          Actor[]           standingOrder;
	private          int[]             burlyOrder            = { 0, 1, 2 };
	private          float             moveSpeed;
	private          bool              keepFromStacking      = true;
	private          bool              partialReset          = false;
	private          int               walkCount             = 0;
	private          List<IEnumerator> ieWalks               = new List<IEnumerator>();
	private          HashSet<string>   animatorBools         = new HashSet<string>();
	
	// Each brother's state when the group woke, restored by a full Reset
	private          Vector3[]         originalLocalPositions;
	private          Vector3[]         originalLocalScales;
	private          float[]           originalRotations;
	private          int[]             originalLayers;
	private          Color[]           originalColors;
	private          Actor.Facing[]    originalFacings;
	private          Color             originalGroupColor;
	
	protected override void Awake() {
		base.Awake();
		burlyMen = this;
		DontDestroyOnLoad(gameObject);
		
		brothersBeard          = new Actor[] { steadyBeard, braveBeard, hastyBeard };
		originalLocalPositions = new Vector3[3];
		originalLocalScales    = new Vector3[3];
		originalRotations      = new float[3];
		originalLayers         = new int[3];
		originalColors         = new Color[3];
		originalFacings        = new Actor.Facing[3];
		originalGroupColor     = RendererColor;
		for (int i = 0; i < 3; i++) {
			originalLocalPositions[i] = brothersBeard[i].LocalPosition;
			originalLocalScales[i]    = brothersBeard[i].LocalScale;
			originalRotations[i]      = brothersBeard[i].LocalRotation2D;
			originalLayers[i]         = brothersBeard[i].Layer;
			originalColors[i]         = brothersBeard[i].RendererColor;
			originalFacings[i]        = brothersBeard[i].CurrentFacing;
		}
		MoveSpeed = defaultMoveSpeed;
	}
	
	#region Reset
	/// <summary>
	/// Stops every walk and restores speed, order and stacking. A full reset also puts each
	/// brother back as he was when the group woke: parent, place, scale, rotation, layer, facing,
	/// colour, visibility and the animator bools set through the group. When PartialReset was set,
	/// the brothers keep their place and look into the next room, and the flag clears.
	/// </summary>
	public void Reset() {
		OnCancel = null;
		CancelWalk();
		StopAllCoroutines();
		
		MoveSpeed        = defaultMoveSpeed;
		keepFromStacking = true;
		SetBurlyOrder(Order.SteadyBraveHasty);
		
		if (!partialReset) {
			ResetParent(false);
			RendererColor   = originalGroupColor;
			LocalRotation2D = 0.0f;
			for (int i = 0; i < 3; i++) {
				Actor man = brothersBeard[i];
				man.StopFading();
				man.StopRotating();
				man.CancelScale();
				man.StopColorTransition();
				man.StopShaking();
				man.CancelIdle();
				if (man.Parent != transform) {
					man.SetParent(transform, false);
				}
				man.LocalPosition   = originalLocalPositions[i];
				man.LocalScale      = originalLocalScales[i];
				man.LocalRotation2D = originalRotations[i];
				man.Layer           = originalLayers[i];
				man.RendererColor   = originalColors[i];
				man.FaceDirection(originalFacings[i]);
				man.Show();
				foreach (string parameter in animatorBools) {
					man.SetAnimatorBool(parameter, false);
				}
				man.SetAnimatorBool("Walk", false);
				man.SetAnimatorSpeedMultiplier(1.0f);
			}
			animatorBools.Clear();
			isVisible = true;
			ShowBarrels(false);
		}
		partialReset = false;
	}
	
	public bool PartialReset {
		get { return partialReset; }
		set { partialReset = value; }
	}
	#endregion
	
	#region Brothers and order
	public static BurlyMen Manager {
		get { return burlyMen; }
	}
	
	public Actor SteadyBeard {
		get { return steadyBeard; }
	}
	
	public Actor BraveBeard {
		get { return braveBeard; }
	}
	
	public Actor HastyBeard {
		get { return hastyBeard; }
	}
	
	/// <summary> Steady, brave and hasty, in that order. </summary>
	public Actor[] BrothersBeard {
		get { return brothersBeard; }
	}
	
	/// <summary> Brother indices from the first walker to the last. </summary>
	public int[] BurlyOrder {
		get { return burlyOrder; }
	}
	
	public void SetBurlyOrder(Order order) {
		if (order == Order.HastyBraveSteady) {
			burlyOrder = new int[] { 2, 1, 0 };
		} else {
			burlyOrder = new int[] { 0, 1, 2 };
		}
	}
	
	public void RandomizeBurlyOrder() {
		for (int i = burlyOrder.Length - 1; i > 0; i--) {
			int j         = UnityEngine.Random.Range(0, i + 1);
			int temp      = burlyOrder[i];
			burlyOrder[i] = burlyOrder[j];
			burlyOrder[j] = temp;
		}
	}
	
	public Actor GetInCurrentOrder(int index) {
		return brothersBeard[burlyOrder[index]];
	}
	
	/// <summary> The brothers by where they stood when the last walk began, from the rightmost. </summary>
	public Actor GetRightToLeft(int index) {
		return LeftToRight()[2 - index];
	}
	
	public Actor LeftBurlyMan {
		get { return LeftToRight()[0]; }
	}
	
	public Actor CenterBurlyMan {
		get { return LeftToRight()[1]; }
	}
	
	public Actor RightBurlyMan {
		get { return LeftToRight()[2]; }
	}
	
	/// <summary>
	/// The order is taken while all three stand, and kept while any walks, so brothers sent off one
	/// by one are each picked once. Ties on x keep the brothers' index order.
	/// </summary>
	private Actor[] LeftToRight() {
		if (standingOrder != null && AnyManMoving()) {
			return standingOrder;
		}
		Actor[] men = (Actor[])brothersBeard.Clone();
		Array.Sort(men, (a, b) => a.X != b.X ? a.X.CompareTo(b.X) : Array.IndexOf(brothersBeard, a).CompareTo(Array.IndexOf(brothersBeard, b)));
		standingOrder = men;
		return men;
	}
	
	/// <summary> Deals the places the brothers stand on among them at random; depths stay. </summary>
	public void MixUpCurrentPositions() {
		Vector2[] positions = new Vector2[3];
		int[]     order     = { 0, 1, 2 };
		for (int i = 0; i < 3; i++) {
			positions[i] = brothersBeard[i].Position2D;
		}
		for (int i = 2; i > 0; i--) {
			int j    = UnityEngine.Random.Range(0, i + 1);
			int temp = order[i];
			order[i] = order[j];
			order[j] = temp;
		}
		for (int i = 0; i < 3; i++) {
			brothersBeard[i].Position2D = positions[order[i]];
		}
	}
	#endregion
	
	#region Positions
	/// <summary>
	/// Places the brothers at once: positions[i] goes to brother i, or to the i-th in the current
	/// order. With resetFacing they face right afterwards.
	/// </summary>
	public void SetPositions(Vector2[] positions, bool inCurrentOrder, bool resetFacing = true) {
		CancelWalk();
		for (int i = 0; i < 3; i++) {
			Actor man = inCurrentOrder ? GetInCurrentOrder(i) : brothersBeard[i];
			man.Position2D = positions[i];
			if (resetFacing) {
				man.FaceDirection(Actor.Facing.Right);
			}
		}
	}
	
	/// <summary> True when each of the positions has a brother standing on it. </summary>
	public bool AtPositions(Vector2[] positions) {
		for (int i = 0; i < positions.Length; i++) {
			bool occupied = false;
			for (int j = 0; j < 3; j++) {
				if (brothersBeard[j].AtPosition(positions[i])) {
					occupied = true;
				}
			}
			if (!occupied) {
				return false;
			}
		}
		return true;
	}
	
	/// <summary> While set, group walks keep stackingDistance between the brothers' destinations. </summary>
	public bool KeepFromStacking {
		get { return keepFromStacking; }
		set { keepFromStacking = value; }
	}
	
	/// <summary> Pushes destinations right until each is stackingDistance from its left neighbour. </summary>
	private void SpreadDestinations(Vector2[] destinations) {
		int[] byX = { 0, 1, 2 };
		Array.Sort(byX, (a, b) => destinations[a].x.CompareTo(destinations[b].x));
		for (int i = 1; i < 3; i++) {
			float minX = destinations[byX[i - 1]].x + stackingDistance;
			if (destinations[byX[i]].x < minX) {
				destinations[byX[i]].x = minX;
			}
		}
	}
	#endregion
	
	#region Walking
	public IEnumerator WalkTo(Vector2[] positions, bool staggered, bool callRest, bool inCurrentOrder) {
		yield return StartCoroutine(WalkTo(positions, null, null, staggered, callRest, inCurrentOrder));
	}
	
	/// <summary>
	/// Walks each brother to his position: positions[i] is brother i's, or the i-th in the current
	/// order's. Brothers start in the current order, PauseBetweenBurlyMen apart when staggered.
	/// MoveTime is the time until the last one arrives and is known as soon as this starts.
	/// OnComplete runs once all have arrived; CancelWalk runs OnCancel instead. Without callRest
	/// the brothers keep their walk animation on arrival.
	/// </summary>
	public IEnumerator WalkTo(Vector2[] positions, IEnumerator OnComplete, IEnumerator NewOnCancel, bool staggered, bool callRest, bool inCurrentOrder) {
		CancelWalk();
		int walk = walkCount;
		
		Vector2[] destinations = new Vector2[3];
		for (int i = 0; i < 3; i++) {
			Actor man = inCurrentOrder ? GetInCurrentOrder(i) : brothersBeard[i];
			destinations[Array.IndexOf(brothersBeard, man)] = positions[i];
		}
		if (keepFromStacking) {
			SpreadDestinations(destinations);
		}
		
		float pause = staggered ? PauseBetweenBurlyMen() : 0.0f;
		moveTime    = 0.0f;
		for (int i = 0; i < 3; i++) {
			int index = burlyOrder[i];
			moveTime  = Mathf.Max(moveTime, i * pause + brothersBeard[index].ComputeMoveTime(destinations[index]));
		}
		remainingTime = moveTime;
		OnCancel      = NewOnCancel;
		isMoving      = true;
		
		for (int i = 0; i < 3; i++) {
			int         index  = burlyOrder[i];
			IEnumerator ieWalk = WalkMan(brothersBeard[index], destinations[index], callRest);
			ieWalks.Add(ieWalk);
			StartCoroutine(ieWalk);
			
			float elapsedTime = 0.0f;
			while (i < 2 && elapsedTime < pause) {
				yield return null;
				if (walk != walkCount) {
					yield break;
				}
				elapsedTime   += DeltaTime;
				remainingTime -= DeltaTime;
			}
		}
		
		while (AnyManMoving()) {
			yield return null;
			if (walk != walkCount) {
				yield break;
			}
			remainingTime -= DeltaTime;
		}
		
		ieWalks.Clear();
		isMoving      = false;
		remainingTime = 0.0f;
		MoveComplete(OnComplete);
	}
	
	private IEnumerator WalkMan(Actor man, Vector2 destination, bool callRest) {
		yield return StartCoroutine(man.WalkTo(destination));
		if (!callRest) {
			man.CancelIdle();
			man.SetAnimatorBool("Walk", true);
		}
	}
	
	/// <summary> Stops the group walk and every brother's move; a group walk's OnCancel runs. </summary>
	public void CancelWalk() {
		walkCount++;
		for (int i = 0; i < ieWalks.Count; i++) {
			StopCoroutine(ieWalks[i]);
		}
		ieWalks.Clear();
		for (int i = 0; i < 3; i++) {
			brothersBeard[i].CancelMove();
		}
		if (isMoving) {
			isMoving      = false;
			remainingTime = 0.0f;
			if (OnCancel != null) {
				StartCoroutine(OnCancel);
				OnCancel = null;
			}
		}
	}
	
	private bool AnyManMoving() {
		return brothersBeard[0].IsMoving || brothersBeard[1].IsMoving || brothersBeard[2].IsMoving;
	}
	
	/// <summary> True during a group walk or while any brother moves. </summary>
	public override bool IsMoving {
		get { return isMoving || AnyManMoving(); }
	}
	
	public bool AllMoving {
		get { return brothersBeard[0].IsMoving && brothersBeard[1].IsMoving && brothersBeard[2].IsMoving; }
	}
	
	/// <summary> Waits until neither the group nor any brother moves. </summary>
	public new IEnumerator WaitForMoveToFinish() {
		while (IsMoving) {
			yield return null;
		}
	}
	
	/// <summary> Setting it sets every brother's speed. </summary>
	public float MoveSpeed {
		get { return moveSpeed; }
		set {
			moveSpeed = value;
			for (int i = 0; i < 3; i++) {
				brothersBeard[i].MoveSpeed = value;
			}
		}
	}
	
	public float DefaultMoveSpeed {
		get { return defaultMoveSpeed; }
	}
	
	/// <summary>
	/// Seconds between one brother starting and the next. The pause is given for the default
	/// speed and grows as the group slows, so the gaps between them stay the same.
	/// </summary>
	public float PauseBetweenBurlyMen() {
		return PauseBetweenBurlyMen(pauseBetweenBurlyMen);
	}
	
	public float PauseBetweenBurlyMen(float pause) {
		return pause * defaultMoveSpeed / moveSpeed;
	}
	
	public void SetFootsteps(AudioClip[] newFootsteps) {
		for (int i = 0; i < 3; i++) {
			brothersBeard[i].SetFootsteps(newFootsteps);
		}
	}
	#endregion
	
	#region Facing
	/// <summary>
	/// Turns the brothers, in index order or in the current order; staggered, one at a time
	/// PauseBetweenBurlyMen apart, otherwise all at once.
	/// </summary>
	public IEnumerator FaceDirection(Actor.Facing facing, bool staggered, bool inCurrentOrder) {
		for (int i = 0; i < 3; i++) {
			Actor man = inCurrentOrder ? GetInCurrentOrder(i) : brothersBeard[i];
			man.FaceDirection(facing);
			if (staggered && i < 2) {
				yield return new WaitForSeconds(PauseBetweenBurlyMen());
			}
		}
	}
	
	public IEnumerator FaceLeft(bool staggered = false, bool inCurrentOrder = false) {
		yield return StartCoroutine(FaceDirection(Actor.Facing.Left, staggered, inCurrentOrder));
	}
	
	public IEnumerator FaceRight(bool staggered = false, bool inCurrentOrder = false) {
		yield return StartCoroutine(FaceDirection(Actor.Facing.Right, staggered, inCurrentOrder));
	}
	
	/// <summary> True when all three face right. </summary>
	public bool FacingRight {
		get {
			for (int i = 0; i < 3; i++) {
				if (brothersBeard[i].CurrentFacing != Actor.Facing.Right) {
					return false;
				}
			}
			return true;
		}
	}
	#endregion
	
	#region Look
	/// <summary> The group's colour is every brother's colour. </summary>
	public override Color RendererColor {
		get { return base.RendererColor; }
		set {
			base.RendererColor = value;
			for (int i = 0; i < 3; i++) {
				brothersBeard[i].RendererColor = value;
			}
		}
	}
	
	public override float Alpha {
		get { return base.Alpha; }
		set {
			base.Alpha = value;
			for (int i = 0; i < 3; i++) {
				brothersBeard[i].Alpha = value;
			}
		}
	}
	
	public override void Show() {
		base.Show();
		for (int i = 0; i < 3; i++) {
			brothersBeard[i].Show();
		}
	}
	
	public override void Hide() {
		base.Hide();
		for (int i = 0; i < 3; i++) {
			brothersBeard[i].Hide();
		}
	}
	
	public void ShowBarrels(bool show) {
		for (int i = 0; i < barrels.Length; i++) {
			barrels[i].gameObject.SetActive(show);
		}
	}
	#endregion
	
	#region Animator
	public void SetAnimatorBool(string parameter, bool value, bool updateNow = false) {
		TrackAnimatorBool(parameter, value);
		for (int i = 0; i < 3; i++) {
			brothersBeard[i].SetAnimatorBool(parameter, value, updateNow);
		}
	}
	
	/// <summary> Sets the bool on each brother in the current order, delay seconds apart. </summary>
	public IEnumerator SetAnimatorBoolStaggered(string parameter, bool value, float delay, bool updateNow = false) {
		TrackAnimatorBool(parameter, value);
		for (int i = 0; i < 3; i++) {
			GetInCurrentOrder(i).SetAnimatorBool(parameter, value, updateNow);
			if (i < 2) {
				yield return new WaitForSeconds(delay);
			}
		}
	}
	
	/// <summary> Bools turned on through the group are turned off again by a full Reset. </summary>
	private void TrackAnimatorBool(string parameter, bool value) {
		if (value) {
			animatorBools.Add(parameter);
		}
	}
	
	public void SetAnimatorSpeedMultiplier(float multiplier) {
		for (int i = 0; i < 3; i++) {
			brothersBeard[i].SetAnimatorSpeedMultiplier(multiplier);
		}
	}
	
	public void UpdateAnimator() {
		for (int i = 0; i < 3; i++) {
			brothersBeard[i].UpdateAnimator();
		}
	}
	#endregion
}
