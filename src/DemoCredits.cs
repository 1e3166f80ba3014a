/*
 * Runs the demo's closing credits room. On entry it covers the screen with the mask colour, starts
 * the swimming music, fades the mask out and enables input, then starts a per-frame loop that
 * brightens the prop under the input position and dims the previous one back to half alpha. Start
 * wires the three buttons: two open web pages and one runs a restart sequence ending in the main
 * menu. Update keeps the waves' Y at the negative of the UI camera's orthographic size.
 */
using UnityEngine;
using System.Collections;

public class DemoCredits : Room
{
    #region Variables
    [SerializeField]
    Prop preorderButton       = null;
    [SerializeField]
    Prop restartButton        = null;
    [SerializeField]
    Prop newsletterButton     = null;
    [SerializeField]
    BurlyObject waves         = null;

    [SerializeField]
    AudioClip mxSwimming      = null;

    float buttonFadeTime      = 0.1333f;

    string preorderURL        = "https://store.example/preorder";
    string newsletterURL      = "https://newsletter.example/signup";
    /// <summary>
    /// Last orthographic size seen, so Update repositions the waves only when the size actually
    /// changes.
    /// </summary>
    float currUICameraSize    = 0f;

    /// <summary>
    /// The prop currently brightened by the hover loop, or null; the loop compares it with the prop
    /// hit this frame.
    /// </summary>
    Prop prevButtonMouseOver  = null;
    Prop currButtonMouseOver  = null;

    Ray inputPosRay;
    RaycastHit2D hitInfo;
    #endregion

    #region Monobehaviour Functions
    protected override void Start()
    {
        base.Start();

        preorderButton.GetComponent<TouchListener>().OnTouch   = OnTouch_PreorderButton;
        restartButton.GetComponent<TouchListener>().OnTouch    = OnTouch_RestartButton;
        newsletterButton.GetComponent<TouchListener>().OnTouch = OnTouch_NewsletterButton;

        // Half alpha is the resting value the hover loop returns buttons to with FadeTo(0.5f).
        preorderButton.Alpha   = 0.5f;
        restartButton.Alpha    = 0.5f;
        newsletterButton.Alpha = 0.5f;

        waves.Y = -uiCamera.OrthographicSize;
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        // Caching the size here stops the next Update from repositioning the waves a second time.
        currUICameraSize = uiCamera.OrthographicSize;
        waves.Y          = -uiCamera.OrthographicSize;

        StartCoroutine(EnterRoom());
    }

    protected override void Update()
    {
        base.Update();

        if (!Mathf.Approximately(currUICameraSize, uiCamera.OrthographicSize))
        {
            currUICameraSize = uiCamera.OrthographicSize;       // Record new ortho size
            waves.Y = -currUICameraSize;                        // Reposition background 
        }
    }

    protected override void OnExit()
    {
        base.OnExit();

        // Shows the mask again if it is still hidden when the room is left.
        if(!burlyMask.IsVisible)
            burlyMask.Show();
    }
    #endregion

    #region Button Functions
    void OnTouch_PreorderButton(TouchInfo touch)
    {
        Application.OpenURL(preorderURL);
    }

    void OnTouch_RestartButton(TouchInfo touch)
    {
        StartCoroutine(RestartGame());
    }

    void OnTouch_NewsletterButton(TouchInfo touch)
    {
        Application.OpenURL(newsletterURL);
    }
    #endregion

    #region Coroutines
    IEnumerator EnterRoom()
    {
        burlyMask.Hide();
        // Fills the screen with the mask colour so the fade-out below starts from a fully covered
        // screen.
        burlyMask.FillScreenWithColor();

        // Play music
        mxMan.Play(mxSwimming, true);

        // Fade out the mask
        yield return StartCoroutine(burlyMask.FadeOutFullScreenColor());

        // Allow input
        inputMan.EnableInput();

        // Started only after EnableInput, because the loop exits as soon as input is inactive and
        // the pause menu is closed.
        StartCoroutine(FadeButtonOnMouseOver());
    }

    IEnumerator RestartGame()
    {
        // Disabling input also ends the hover loop at its next check, unless the pause menu is
        // active.
        inputMan.DisableInput();

        // Spin the button
        yield return StartCoroutine(restartButton.RotateBy(360f, 0.35f));

        // Fade out music
        StartCoroutine(mxMan.FadeOut(mxSwimming, 1f, true, true));        

        // Fade in the mask
        yield return StartCoroutine(burlyMask.FadeInFullScreenColor());

        // Reset the game
        stateMan.ResetGame(false);

        // Go to main menu
        yield return StartCoroutine(LoadRoom("Main Menu"));
    }

    IEnumerator FadeButtonOnMouseOver()
    {
        while (inputMan.InputActive || PauseMenu.Active)
        {
            inputPosRay = BurlyCamera.Manager.MainCamera.ScreenPointToRay(inputMan.InputPosition);
            hitInfo = Physics2D.Raycast(inputPosRay.origin, inputPosRay.direction, Mathf.Infinity, inputMan.RaycastLayerMask);

            if (hitInfo.collider != null)
            {
                currButtonMouseOver = hitInfo.collider.gameObject.GetComponent<Prop>();

                if (prevButtonMouseOver != null)
                {
                    // Example: moving from the restart button to the preorder button fades restart
                    // to 0.5, records preorder, then fades preorder in.
                    if (prevButtonMouseOver != currButtonMouseOver)
                    {
                        StartCoroutine(prevButtonMouseOver.FadeTo(0.5f, buttonFadeTime));
                        prevButtonMouseOver = currButtonMouseOver;
                    }
                }
                else
                {
                    prevButtonMouseOver = currButtonMouseOver;
                }

                StartCoroutine(currButtonMouseOver.FadeIn(buttonFadeTime));
            }
            else if (prevButtonMouseOver != null)
            {
                // Nothing is under the input position, so the last brightened prop dims and
                // tracking resets.
                StartCoroutine(prevButtonMouseOver.FadeTo(0.5f, buttonFadeTime));
                prevButtonMouseOver = null;
            }

            yield return null;
        }
    }
    #endregion
}
