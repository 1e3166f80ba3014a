/*
 * Runs the closing room: on entry it plays either a short demo ending that resets the game and
 * returns to the main menu, or a timed credits sequence. The credits coroutine fills in every
 * slide heading from dialogue lines, shows the slides one at a time on fixed waits over the sea
 * shanty, tosses a bottle off the screen, waits for music and sound to end, then loads the fishing
 * village.
 */
using UnityEngine;
using System.Collections;

public class Credits : Room {
  [SerializeField] CreditsSlide[] slides;
  [SerializeField] Bottle bottle;
  [SerializeField] Prop whiteFill;

  [SerializeField] AudioClip mxSeaShanty;
  [SerializeField] AudioClip sfxBottleToss;
  #region Life Cycle Methods
  protected override void Start() {
    base.Start();
    // The bottle stays hidden until the credits or the prompt scene enable it.
    bottle.Disable();

    burlyMask.Hide();
  }

  protected override void OnEnter() {
    base.OnEnter();
    // Festival builds get the demo ending instead of the credits.
    if (burlyEngine.FestivalBuild) {
      StartCoroutine(Scene_ToBeContinued());
    }
    else {
      StartCoroutine(Scene_Credits());
    }
  }

  protected override void OnExit() {
    base.OnExit();
  }
  #endregion

  IEnumerator Scene_ToBeContinued() {
    burlyMask.FillScreenWithColor();

    yield return StartCoroutine(dxMan.Say("DEMO_0001", false, true));

    yield return StartCoroutine(dxMan.Say("DEMO_0002", true, true));

    yield return StartCoroutine(mxMan.FadeOut(3f, true, true));

    // The game state is reset before the main menu loads.
    stateMan.ResetGame(true);

    StartCoroutine(LoadRoom("Main Menu"));
  }

  IEnumerator Scene_Credits() {
    for (int i = 0; i < slides.Length; i++) {

      if (i < 4) {
        // Slides 0 to 3 take keys built from their index, so i = 2 gives "CRED_0003"; the prefix
        // only works while i + 1 is a single digit.
        slides[i].SetHeading(dxMan.GetLine("CRED_000" + (i + 1)), dxMan.ItalicsFont);
      }
      else if (i == 4) {
        slides[i].SetHeading(dxMan.GetLine("CRED_0007"), dxMan.ItalicsFont);
      }
      else if (i == 5 || i == 6) {
        slides[i].SetHeading(dxMan.GetLine("CRED_0005"), dxMan.ItalicsFont);
      }
      else if (i == 7) {
        slides[i].SetHeading(dxMan.GetLine("CRED_0006"), dxMan.NormalFont);
      }

      // Slide 7 keeps its own font size; the other slides drop from 60 to 54 for the JP, CS and CT
      // language codes.
      if (i != 7) {
        // Need to scale down font size for long strings in other languages

        if (burlyEngine.LanguageCode == "JP" || burlyEngine.LanguageCode == "CS" || burlyEngine.LanguageCode == "CT") {
          slides[i].FontSize = 54f;
        } else {
          slides[i].FontSize = 60f;
        }
      }

      // All slides start hidden so the schedule below can reveal them one at a time.
      slides[i].Disable();
    }

    yield return new WaitForSeconds(0.25f);

    mxMan.Play(mxSeaShanty, false);

    yield return new WaitForSeconds(1.5f);

    // Each slide shows for about 4.5 seconds with a gap before the next, though the last few waits
    // differ.
    slides[0].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[0].Disable();
    yield return new WaitForSeconds(1.5f);

    slides[1].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[1].Disable();
    yield return new WaitForSeconds(1.5f);

    slides[2].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[2].Disable();
    yield return new WaitForSeconds(1.5f);

    slides[3].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[3].Disable();
    yield return new WaitForSeconds(1.5f);

    slides[4].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[4].Disable();
    yield return new WaitForSeconds(2.8333f);

    slides[5].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[5].Disable();
    yield return new WaitForSeconds(1.4333f);

    slides[6].Enable();
    yield return new WaitForSeconds(4.333f);
    slides[6].Disable();
    yield return new WaitForSeconds(0.9f);

    bottle.Enable();

    slides[7].Enable();
    yield return new WaitForSeconds(3.6333f);
    slides[7].Disable();
    yield return new WaitForSeconds(1f);

    // The bottle keeps its x position, and its target y is the camera's orthographic size plus the
    // bottle width.
    Vector2 bottleDestination = new Vector2(bottle.X, camera.OrthographicSize + bottle.BottleWidth);
    // Dividing by 1200 gives a fixed speed of 1200 units per second, so a 600-unit trip takes 0.5
    // seconds, and the spin runs over the same time.
    float bottleMoveTime = Vector2.Distance(bottle.Position2D, bottleDestination) / 1200f;

    PlayAudioClip(sfxBottleToss, false);

    StartCoroutine(bottle.RotateBy(960f, bottleMoveTime));
    yield return StartCoroutine(bottle.MoveTo(bottleDestination, bottleMoveTime, burlyCurves.EaseOut, false));

    // Wait until sea shanty is finished
    while (mxMan.IsPlayingClip(mxSeaShanty)) {
      yield return null;
    }

    mxMan.EmptyChannel(mxSeaShanty);

    // After the music ends, the wait also covers any room audio still playing, such as the toss
    // sound.
    while (IsPlayingAudio) {
      yield return null;
    }

    yield return StartCoroutine(LoadRoom("Fishing Village"));
  }

  IEnumerator Scene_TwitterPrompt() {
    bottle.Enable();

    yield return new WaitForSeconds(0.5f);

    Vector2 bottleDestination = new Vector2(bottle.X, camera.OrthographicSize + bottle.BottleWidth);
    float bottleMoveTime = Vector2.Distance(bottle.Position2D, bottleDestination) / 1200f;

    PlayAudioClip(sfxBottleToss, false);

    StartCoroutine(bottle.RotateBy(960f, bottleMoveTime));
    yield return StartCoroutine(bottle.MoveTo(bottleDestination, bottleMoveTime, burlyCurves.EaseOut, false));

    while (IsPlayingAudio) {
      yield return null;
    }

    yield return new WaitForSeconds(0.5f);
  }
}
