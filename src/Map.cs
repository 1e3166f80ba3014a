/*
 * Displays a map that a dedicated camera renders into a render texture shown on a quad, with icons
 * revealed from the state manager's visited-scene flags. Start derives the rolled and unrolled
 * poses from the camera's orthographic size, renders once, then snaps to the rolled pose. RollUp
 * and Unroll are per-frame coroutines that slide the camera and quad together between the two
 * poses while moving an edge prop and toggling its visibility against two X thresholds. SetRolled
 * and SetUnrolled jump straight to the same end poses. isRolled guards both coroutines, so asking
 * for the state already held only yields one frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Map : Prop {

    public bool IsRolled {
        get {
            return this.isRolled;
        }
    }

    [SerializeField]
    private BurlyObject draugIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject fossegrimIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject krakenIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject leviathanIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject maelstromIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject mermaidsIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject selkiesIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject sjoormAboveIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject sjoormBelowIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject trollIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject whaleIcon = default(BurlyObject);

    [SerializeField]
    private BurlyObject wispsIcon = default(BurlyObject);

    [SerializeField]
    private Transform mapQuad = default(Transform);

    [SerializeField]
    private Prop mapEdge = default(Prop);

    [SerializeField]
    private Camera mapCamera = default(Camera);

    [SerializeField]
    private Transform mapCameraTransform = default(Transform);

    [SerializeField]
    private RenderTexture renderTexture = default(RenderTexture);

    [SerializeField]
    private MeshRenderer mapRenderer = default(MeshRenderer);
    
    [SerializeField]
    private int unrollTime = 1;

    [SerializeField]
    private int rollUpTime = 1;

    [SerializeField]
    private AudioClip sfxMapRollUp;

    [SerializeField]
    private AudioClip sfxMapUnroll;
    
    /// <summary>
    /// Starts false, but Start ends with SetRolled, so the map is rolled once initialized; the
    /// coroutines flip it only after their slide finishes, so during an animation it still reports
    /// the previous state.
    /// </summary>
    private bool isRolled = false;
    /// <summary>
    /// X thresholds used only by the coroutines: the edge is shown while its X lies between these
    /// two values and is hidden once it passes beyond them in the direction of travel.
    /// </summary>
    private float mapEdgeHideX = -648.0f;
    private float mapEdgeShowX = 672.0f;
    /// <summary>
    /// Rest X of the edge when rolled (left) and unrolled (right), set in Start so the edge's
    /// centre sits half its width inside each side of the camera view.
    /// </summary>
    private float mapEdgeLeftX;
    private float mapEdgeRightX;
    private StateMan stateMan;
    private Vector3 cameraRolledPosition;
    private Vector3 cameraUnrolledPosition;
    private Vector3 mapRolledPosition;
    private Vector3 mapUnrolledPosition;
    
    protected override void Start () {
        base.Start();
        this.stateMan = BurlyEngine.Manager.StateManager;

        this.ShowIcons();

        // Example: orthographicSize 5 and edge width 2 give a left X of -4 and a right X of 4.
        this.mapEdgeLeftX = -this.mapCamera.orthographicSize + this.mapEdge.Width / 2.0f;
        this.mapEdgeRightX = this.mapCamera.orthographicSize - this.mapEdge.Width / 2.0f;

        // The rolled camera sits one full view width (2 × orthographicSize) to the left, e.g. x
        // -10 for size 5; the quad shares that X but keeps its own local Z, so only X changes
        // while rolling.
        this.cameraRolledPosition = new Vector3(-this.mapCamera.orthographicSize * 2.0f, 0.0f, 0.0f);
        this.cameraUnrolledPosition = new Vector3(0.0f, 0.0f, 0.0f);
        this.mapRolledPosition = new Vector3(this.cameraRolledPosition.x, 0.0f, this.mapQuad.localPosition.z);
        this.mapUnrolledPosition = new Vector3(0.0f, 0.0f, this.mapQuad.localPosition.z);

        // RenderTexture accepts 1, 2, 4 or 8 samples, so a quality setting of 0 (anti-aliasing
        // off) is mapped to 1.
        if (QualitySettings.antiAliasing != 0.0f) {
            this.renderTexture.antiAliasing = QualitySettings.antiAliasing;
        } else {
            this.renderTexture.antiAliasing = 1;
        }

        // The texture is assigned before the call so this one explicit Render draws into it.
        this.mapCamera.targetTexture = this.renderTexture;
        this.mapCamera.Render();

        // Snaps everything to the rolled pose, so it must run after the positions above are
        // computed.
        this.SetRolled();
    }

    /// <summary>
    /// Refreshes icons first, so scenes visited since the last showing appear whenever the map
    /// becomes visible; Hide only disables the renderer and leaves icon state alone.
    /// </summary>
    public override void Show() {
        this.ShowIcons();
        this.mapRenderer.enabled = true;
    }

    public override void Hide() {
        this.mapRenderer.enabled = false;
    }

    /// <summary>
    /// Reveals icons in four independent chains; within each else-if chain only the first visited
    /// scene in the listed order shows its icon. Nothing here hides an icon, so icons shown earlier
    /// stay shown.
    /// </summary>
    public void ShowIcons() {
        if (this.stateMan.VisitedScenes["Whale"]) {
            this.whaleIcon.Show();
        }

        if (this.stateMan.VisitedScenes["TheDraug"]) {
            this.draugIcon.Show();
        } else if (this.stateMan.VisitedScenes["TheKraken"]) {
            this.krakenIcon.Show();
        } else if (this.stateMan.VisitedScenes["TrollIsland"]) {
            this.trollIcon.Show();
        }

        if (this.stateMan.VisitedScenes["TheUdrost"]) {
            this.fossegrimIcon.Show();
        } else if (this.stateMan.VisitedScenes["LeviathanEncounter"]) {
            this.leviathanIcon.Show();
        } else if (this.stateMan.VisitedScenes["TheMaelstrom"]) {
            this.maelstromIcon.Show();
        } else if (this.stateMan.VisitedScenes["TheMermaids"]) {
            this.mermaidsIcon.Show();
        } else if (this.stateMan.VisitedScenes["TheSeals"]) {
            this.selkiesIcon.Show();
        } else if (this.stateMan.VisitedScenes["WispsCave"]) {
            this.wispsIcon.Show();
        }

        if (this.stateMan.VisitedScenes["SjoormAbove"]) {
            this.sjoormAboveIcon.Show();
        } else if (this.stateMan.VisitedScenes["SjoormBelow"]) {
            this.sjoormBelowIcon.Show();
        }
    }

    /// <summary>
    /// Instant counterpart of RollUp: places the camera, quad and edge at the rolled pose and hides
    /// the edge, with no animation or sound.
    /// </summary>
    public void SetRolled() {
        this.mapCameraTransform.localPosition = this.cameraRolledPosition;
        this.mapQuad.localPosition = this.mapRolledPosition;
        
        this.mapEdge.X = this.mapEdgeLeftX;
        this.mapEdge.Hide();
        
        this.isRolled = true;
    }

    /// <summary>
    /// Instant counterpart of Unroll; unlike SetRolled, it refreshes icons first.
    /// </summary>
    public void SetUnrolled() {
        this.ShowIcons();

        this.mapCameraTransform.localPosition = this.cameraUnrolledPosition;
        this.mapQuad.localPosition = this.mapUnrolledPosition;

        this.mapEdge.X = this.mapEdgeRightX;
        this.mapEdge.Hide();

        this.isRolled = false;
    }

    /// <summary>
    /// Slides from unrolled to rolled over rollUpTime seconds, one step per frame. Example with
    /// rollUpTime 1 and DeltaTime 0.4: pctMove goes 0.4, 0.8, 1.2, and Lerp clamps t to 1, so the
    /// last frame lands exactly on the rolled pose.
    /// </summary>
    public IEnumerator RollUp() {
        if (!this.isRolled) {
            float elapsedTime = 0.0f;
            float pctMove = 0.0f;
            this.PlayAudioClip(this.sfxMapRollUp);

            while (pctMove < 1.0f) {
                elapsedTime += this.DeltaTime;
                pctMove = elapsedTime / this.rollUpTime;
                this.mapCameraTransform.localPosition = Vector3.Lerp(this.cameraUnrolledPosition, this.cameraRolledPosition, pctMove);
                // The quad copies the camera's X and Y each frame, so the rendered image and its
                // quad move together.
                this.mapQuad.localPosition = new Vector3(this.mapCameraTransform.localPosition.x, this.mapCameraTransform.localPosition.y, this.mapQuad.localPosition.z);
                this.mapEdge.X = Mathf.Lerp(this.mapEdgeRightX, this.mapEdgeLeftX, pctMove);
                
                // The edge appears once it enters the show range and is hidden after it moves left
                // past mapEdgeHideX; Show and Hide are called only when IsVisible actually has to
                // change.
                if (!this.mapEdge.IsVisible && this.mapEdge.X >= this.mapEdgeHideX && this.mapEdge.X <= this.mapEdgeShowX) {
                    this.mapEdge.Show();
                } else if (this.mapEdge.IsVisible && this.mapEdge.X < this.mapEdgeHideX) {
                    this.mapEdge.Hide();
                }

                yield return null;
            }

            this.isRolled = true;
        } else {
            yield return null;
        }
    }

    /// <summary>
    /// Mirror of RollUp over unrollTime seconds. It first re-enables the renderer through Show
    /// (which also refreshes icons) if Hide had turned it off, and it hides the edge once the edge
    /// passes mapEdgeShowX to the right.
    /// </summary>
    public IEnumerator Unroll() {
        if (this.isRolled) {
            if (!this.mapRenderer.enabled) {
                this.Show();
            }

            float elapsedTime = 0.0f;
            float pctMove = 0.0f;
            this.PlayAudioClip(this.sfxMapUnroll);

            while (pctMove < 1.0f) {
                elapsedTime += this.DeltaTime;
                pctMove = elapsedTime / this.unrollTime;
                this.mapCameraTransform.localPosition = Vector3.Lerp(this.cameraRolledPosition, this.cameraUnrolledPosition, pctMove);
                this.mapQuad.localPosition = new Vector3(this.mapCameraTransform.localPosition.x, this.mapCameraTransform.localPosition.y, this.mapQuad.localPosition.z);
                this.mapEdge.X = Mathf.Lerp(this.mapEdgeLeftX, this.mapEdgeRightX, pctMove);
                
                if (!this.mapEdge.IsVisible && this.mapEdge.X >= this.mapEdgeHideX && this.mapEdge.X <= this.mapEdgeShowX) {
                    this.mapEdge.Show();
                } else if (this.mapEdge.IsVisible && this.mapEdge.X > this.mapEdgeShowX) {
                    this.mapEdge.Hide();
                }

                yield return null;
            }

            this.isRolled = false;
        } else {
            yield return null;
        }
    }
}
