/*
 * Runs the scene as a frame-by-frame state machine in which Update switches on the static
 * GameLoopState. Setup states arrange the UI and camera for one frame, and waiting states keep a
 * button enabled only while its text box has text. Transition states advance a timer and blend the
 * camera rig and its child camera between poses. Button handlers store answers on the current
 * SoulInfo, fill the start and target poses, then change the state for Update to act on. Each soul
 * goes through a new-soul prompt, three journey questions, a destination choice, three destination
 * questions and naming. It then ends with a saved file or is forgotten, the coin count in
 * PlayerPrefs is adjusted, and the loop returns to NewSoulSetup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.IO;

/// <summary>
/// The array fields are read at fixed indices, so they need enough entries. JourneyWaypoints needs
/// at least six, each destination waypoint array four, CameraPositions three, and each question
/// array three.
/// </summary>
public class GameState : MonoBehaviour
{
    /// <summary>
    /// Index into JourneyWaypoints of the point the rig moves toward in the next journey
    /// transition. Each setup sets it to currentQuestion + 1; for example it is 4 after
    /// Question3Setup, so Question3ToDest ends at JourneyWaypoints[4].
    /// </summary>
    int nextQuestion = 1;

    /// <summary>
    /// Static, so other scripts can read or set it. Update reads it every frame, and the click
    /// handlers write it to start the next phase.
    /// </summary>
    public static State GameLoopState;

    public GameObject UINewSoul;
    public GameObject UITextInput;
    public GameObject UIQuestion;
    public Text TextPrompt;
    public InputField InputAnswer;
    public Button ButtonAnswer;
    public GameObject UIName;
    public InputField InputName;
    public Button ButtonSave;
    public GameObject UIDestination;
    public Button ButtonElysium;
    public GameObject SoulCorpse;

    /// <summary>
    /// Fraction of a transition completed per second, since timer grows by deltaTime *
    /// TransitionSpeed. At 0.3 a normal move takes about 1 / 0.3 ≈ 3.3 seconds.
    /// </summary>
    public float TransitionSpeed = 0.3f;

    public GameObject FadePanel;

    /// <summary>
    /// True until the first new-soul click after FreshStart; decides whether ClickedNewSoul skips
    /// the trip back to shore.
    /// </summary>
    private bool firstTime = true;

    /// <summary>
    /// Question order for the current stage. Question1Setup fills it from JourneyQs and
    /// Question4Setup refills it from the destination's pool; each stage reads indices 0 to 2.
    /// </summary>
    List<string> shuffledQuestions;

    public Text TextCoins;
    /// <summary>
    /// Coin count, mirrored in PlayerPrefs under "Coins" and shown in TextCoins; each change below
    /// updates the field, the key and the text together.
    /// </summary>
    private int playerCoins;

    /// <summary>
    /// The rig moves between world waypoints while CameraTransform, its child, blends its local
    /// pose among CameraPositions. Index 2 is the new-soul view, 1 the question view and 0 the
    /// destination view.
    /// </summary>
    public Transform CameraRig;
    public Transform CameraTransform;
    public Transform[] CameraPositions;
    /// <summary>
    /// Callback handed to the fade panel through SendMessage, so that finishing the fade moves the
    /// loop to Initialized.
    /// </summary>
    UnityEngine.Events.UnityAction ActionFinishedInitialFadeIn;

    /// <summary>
    /// Record of the soul being judged; replaced in NewSoulSetup and written to disk by
    /// ClickedSave.
    /// </summary>
    private SoulInfo currentSoul;

    /// <summary>
    /// Which question is on screen, 1 to 6, or 7 while naming; ClickedQuestion uses it to choose
    /// the handler for the answer button.
    /// </summary>
    private int currentQuestion;
    public Transform[] JourneyWaypoints;
    public Transform[] TartarusWaypoints;
    public Transform[] AsphodelWaypoints;
    public Transform[] ElysiumWaypoints;

    public string[] JourneyQs;
    public string[] TartarusQs;
    public string[] AsphodelQs;
    public string[] ElysiumQs;

    /// <summary>
    /// Setup states run for one frame and jump to their waiting state. Waiting states hold until a
    /// click handler changes the state, and moving states advance timer each frame and move on once
    /// it reaches 1.
    /// </summary>
    public enum State
    {
        FreshStart,
        Initialized,
        NewSoulSetup,
        NewSoul,
        NewSoulTransition,
        Question1Setup,
        Question1,
        Question1To2,
        Question2Setup,
        Question2,
        Question2To3,
        Question3Setup,
        Question3,
        Question3ToDest,
        DestinationSetup,
        Destination,
        DestToQuestion4,
        Question4Setup,
        Question4,
        Question4To5,
        Question5Setup,
        Question5,
        Question5To6,
        Question6Setup,
        Question6,
        Question6ToName,
        NamingSetup,
        Naming,
        ReturnToShore,
        TurnAround
    };

    /// <summary>
    /// Progress of the current blend, counting up from 0; setups, handlers and completed moves
    /// reset it to 0.
    /// </summary>
    private float timer;

    /// <summary>
    /// Start and end poses for blends: cur fields hold where a move begins and next fields where it
    /// ends. Handlers fill them before switching to a moving state, because Update only reads them.
    /// </summary>
    private Vector3 curCameraPos;
    private Quaternion curCameraRot;

    private Vector3 nextPos;
    private Vector3 curPos;

    private Quaternion nextRot;
    private Quaternion curRot;

    private Vector3 mNextPos;
    private Vector3 mCurPos;

    private Quaternion mNextRot;
    private Quaternion mCurRot;

    /// <summary>
    /// NewSoul and Destination blend the camera only while this is false and set it true on
    /// arrival, so the blend stops at the target.
    /// </summary>
    private bool finished;

    private float lastPercent;

    /// <summary>
    /// Progress bar for one soul's run. Whole numbers mark the stops: 0 at shore, 1 to 3 for
    /// journey questions, 4 for the destination choice, 5 to 7 for destination questions and 8 for
    /// naming. Moves add timer between stops.
    /// </summary>
    public Slider DistanceTrack;

    void Start()
    {
        // Only sets the state; the first Update does the actual setup.
        GameLoopState = State.FreshStart;
    }

    void Update()
    {
        switch (GameLoopState)
        {
            case State.FreshStart:
                // Nothing here changes the state, so this branch repeats every frame, sending
                // FadeIn each time, until the fade panel calls FinishedInitialFadeIn.
                ActionFinishedInitialFadeIn = FinishedInitialFadeIn;

                // A missing key means no count was ever stored, so it starts at 0 and is saved at
                // once so that later reads find it.
                if(PlayerPrefs.HasKey("Coins"))
                {
                    playerCoins = PlayerPrefs.GetInt("Coins");
                }
                else
                {
                    playerCoins = 0;
                    PlayerPrefs.SetInt("Coins", playerCoins);
                    PlayerPrefs.Save();
                }

                TextCoins.text = playerCoins.ToString();

                shuffledQuestions = new List<string>();
                firstTime = true;

                // Places the rig at the shore waypoint so the fade reveals it there.
                CameraRig.position = JourneyWaypoints[0].position;
                CameraRig.rotation = JourneyWaypoints[0].rotation;

                FadePanel.SendMessage("FadeIn", ActionFinishedInitialFadeIn);

                DistanceTrack.value = 0.0f;
                break;
            case State.Initialized:
                // The fade has finished, so the panel is hidden and no longer covers the UI.
                FadePanel.SetActive(false);
                GameLoopState = State.NewSoulSetup;

                break;
            case State.NewSoulSetup:
                //All of the other canvases must be inactive
                UIDestination.SetActive(false);
                UIQuestion.SetActive(false);
                UITextInput.SetActive(false);
                UIName.SetActive(false);

                //But the NewSoul one is, so that we can click a button
                UINewSoul.SetActive(true);

                //Initialize before transitions
                currentSoul = new SoulInfo();

                timer = 0;

                // currentQuestion 0 means no question is showing; nextQuestion 1 makes
                // NewSoulTransition end at the first question's waypoint.
                currentQuestion = 0;
                nextQuestion = currentQuestion + 1;

                // Captures the rig and camera poses as blend starts for NewSoul and for the move
                // that follows a new-soul click.
                curPos = CameraRig.position;
                curRot = CameraRig.rotation;

                curCameraPos = CameraTransform.localPosition;
                curCameraRot = CameraTransform.localRotation;

                finished = false;
                GameLoopState = State.NewSoul;

                break;
            case State.NewSoul:
                // Swings the child camera into CameraPositions[2] while the new-soul button waits.
                // Lerp and Slerp clamp t at 1, and the arrival pose is snapped and stored as the
                // next blend's start.
                if (!finished)
                {
                    timer += Time.deltaTime * TransitionSpeed;

                    CameraTransform.localPosition = Vector3.Lerp(curCameraPos, CameraPositions[2].localPosition, timer);
                    CameraTransform.localRotation = Quaternion.Slerp(curCameraRot, CameraPositions[2].localRotation, timer);

                    if (timer >= 1.0f)
                    {
                        CameraTransform.localPosition = CameraPositions[2].localPosition;
                        CameraTransform.localRotation = CameraPositions[2].localRotation;

                        curCameraPos = CameraTransform.localPosition;
                        curCameraRot = CameraTransform.localRotation;

                        finished = true;
                    }
                }
                break;
            case State.NewSoulTransition:
                // Moves the rig from curPos to the first question waypoint while the camera turns
                // to the question view, with the bar going from 0 to 1. curPos is the shore pose
                // from NewSoulSetup, or waypoint 0 again after TurnAround.
                timer += Time.deltaTime * TransitionSpeed;

                CameraRig.position = Vector3.Lerp(curPos, JourneyWaypoints[nextQuestion].position, timer);
                CameraRig.rotation = Quaternion.Slerp(curRot, JourneyWaypoints[nextQuestion].rotation, timer);

                CameraTransform.localPosition = Vector3.Lerp(curCameraPos, CameraPositions[1].localPosition, timer);
                CameraTransform.localRotation = Quaternion.Slerp(curCameraRot, CameraPositions[1].localRotation, timer);

                DistanceTrack.value = timer;

                // On arrival the exact target pose is set, because timer can pass 1 on the last
                // frame; each move below ends the same way.
                if (timer >= 1.0f)
                {
                    finished = false;
                    timer = 0.0f;

                    CameraRig.position = JourneyWaypoints[nextQuestion].position;
                    CameraRig.rotation = JourneyWaypoints[nextQuestion].rotation;

                    CameraTransform.localPosition = CameraPositions[1].localPosition;
                    CameraTransform.localRotation = CameraPositions[1].localRotation;

                    GameLoopState = State.Question1Setup;
                }
                break;
            case State.Question1Setup:
                // Clearing is needed because the same list is reused for every soul and for both
                // stages.
                shuffledQuestions.Clear();
                // Each later question is inserted at a random index from 0 to Count inclusive,
                // since Range's int maximum is exclusive, which gives every order equal odds.
                // Example with A, B, C: B goes before or after A, then C into one of three gaps,
                // for six orders in all.
                shuffledQuestions.Add(JourneyQs[0]);

                for (int i = 1; i < JourneyQs.Length; i++)
                {
                    shuffledQuestions.Insert(UnityEngine.Random.Range(0, shuffledQuestions.Count + 1), JourneyQs[i]);
                }

                // Only the first three shuffled entries are shown, one per journey question. The
                // prompt is stored on the soul so the saved record keeps what was asked.
                TextPrompt.text = shuffledQuestions[0];

                currentSoul.Question1 = TextPrompt.text;

                //Clear answer box
                InputAnswer.text = "";

                UIDestination.SetActive(false);
                UIQuestion.SetActive(true);
                UITextInput.SetActive(true);
                UIName.SetActive(false);
                UINewSoul.SetActive(false);

                // Select gives the answer box keyboard focus so the player can type at once.
                InputAnswer.Select();

                finished = false;
                timer = 0;

                currentQuestion = 1;
                nextQuestion = currentQuestion + 1;

                // Snaps the rig to the current waypoint, which repeats the end of the last move,
                // and stores the camera pose as the start for later blends.
                CameraRig.position = JourneyWaypoints[currentQuestion].position;
                CameraRig.rotation = JourneyWaypoints[currentQuestion].rotation;

                curCameraPos = CameraTransform.localPosition;
                curCameraRot = CameraTransform.localRotation;

                DistanceTrack.value = 1.0f;

                GameLoopState = State.Question1;
                break;
            case State.Question1:
                // The answer button is enabled only while the box has text, so an empty answer
                // cannot be submitted. Each check writes only when the button disagrees with the
                // text, and every question's waiting state runs the same pair.
                if (ButtonAnswer.interactable == false && InputAnswer.text != "")
                {
                    ButtonAnswer.interactable = true;
                }

                if (ButtonAnswer.interactable == true && InputAnswer.text == "")
                {
                    ButtonAnswer.interactable = false;
                }
                break;
            case State.Question1To2:
                timer += Time.deltaTime * TransitionSpeed;

                // Blends from waypoint to waypoint by index and leaves the child camera in the
                // question view; the bar goes from 1 to 2.
                CameraRig.position = Vector3.Lerp(JourneyWaypoints[currentQuestion].position, JourneyWaypoints[nextQuestion].position, timer);
                CameraRig.rotation = Quaternion.Slerp(JourneyWaypoints[currentQuestion].rotation, JourneyWaypoints[nextQuestion].rotation, timer);

                DistanceTrack.value = 1.0f + timer;

                if (timer >= 1.0f)
                {
                    finished = false;
                    timer = 0;

                    CameraRig.position = JourneyWaypoints[nextQuestion].position;
                    CameraRig.rotation = JourneyWaypoints[nextQuestion].rotation;

                    GameLoopState = State.Question2Setup;
                }
                break;
            case State.Question2Setup:
                // Reads the next entry of the list shuffled in Question1Setup; there is no
                // reshuffle between journey questions.
                TextPrompt.text = shuffledQuestions[1];

                currentSoul.Question2 = TextPrompt.text;

                InputAnswer.text = "";

                UIDestination.SetActive(false);
                UIQuestion.SetActive(true);
                UITextInput.SetActive(true);
                UIName.SetActive(false);
                UINewSoul.SetActive(false);

                InputAnswer.Select();

                finished = false;
                timer = 0;

                currentQuestion = 2;
                nextQuestion = currentQuestion + 1;

                CameraRig.position = JourneyWaypoints[currentQuestion].position;
                CameraRig.rotation = JourneyWaypoints[currentQuestion].rotation;

                curCameraPos = CameraTransform.localPosition;
                curCameraRot = CameraTransform.localRotation;

                DistanceTrack.value = 2.0f;

                GameLoopState = State.Question2;
                break;
            case State.Question2:
                if (ButtonAnswer.interactable == false && InputAnswer.text != "")
                {
                    ButtonAnswer.interactable = true;
                }

                if (ButtonAnswer.interactable == true && InputAnswer.text == "")
                {
                    ButtonAnswer.interactable = false;
                }
                break;
            case State.Question2To3:
                timer += Time.deltaTime * TransitionSpeed;

                CameraRig.position = Vector3.Lerp(JourneyWaypoints[currentQuestion].position, JourneyWaypoints[nextQuestion].position, timer);
                CameraRig.rotation = Quaternion.Slerp(JourneyWaypoints[currentQuestion].rotation, JourneyWaypoints[nextQuestion].rotation, timer);

                DistanceTrack.value = 2.0f + timer;

                if (timer >= 1.0f)
                {
                    finished = false;
                    timer = 0;

                    CameraRig.position = JourneyWaypoints[nextQuestion].position;
                    CameraRig.rotation = JourneyWaypoints[nextQuestion].rotation;

                    GameLoopState = State.Question3Setup;
                }
                break;
            case State.Question3Setup:
                // Third and last journey question, taken from index 2.
                TextPrompt.text = shuffledQuestions[2];

                currentSoul.Question3 = TextPrompt.text;

                InputAnswer.text = "";

                UIDestination.SetActive(false);
                UIQuestion.SetActive(true);
                UITextInput.SetActive(true);
                UIName.SetActive(false);
                UINewSoul.SetActive(false);

                InputAnswer.Select();

                finished = false;
                timer = 0;

                currentQuestion = 3;
                nextQuestion = currentQuestion + 1;

                CameraRig.position = JourneyWaypoints[currentQuestion].position;
                CameraRig.rotation = JourneyWaypoints[currentQuestion].rotation;

                curCameraPos = CameraTransform.localPosition;
                curCameraRot = CameraTransform.localRotation;

                DistanceTrack.value = 3.0f;

                GameLoopState = State.Question3;
                break;
            case State.Question3:
                if (ButtonAnswer.interactable == false && InputAnswer.text != "")
                {
                    ButtonAnswer.interactable = true;
                }

                if (ButtonAnswer.interactable == true && InputAnswer.text == "")
                {
                    ButtonAnswer.interactable = false;
                }
                break;
            case State.Question3ToDest:
                timer += Time.deltaTime * TransitionSpeed;

                // Ends at JourneyWaypoints[4], where the destination is chosen; the bar goes from
                // 3 to 4.
                CameraRig.position = Vector3.Lerp(JourneyWaypoints[currentQuestion].position, JourneyWaypoints[nextQuestion].position, timer);
                CameraRig.rotation = Quaternion.Slerp(JourneyWaypoints[currentQuestion].rotation, JourneyWaypoints[nextQuestion].rotation, timer);

                DistanceTrack.value = 3.0f + timer;

                if (timer >= 1.0f)
                {
                    finished = false;
                    timer = 0;

                    CameraRig.position = JourneyWaypoints[nextQuestion].position;
                    CameraRig.rotation = JourneyWaypoints[nextQuestion].rotation;

                    GameLoopState = State.DestinationSetup;
                }
                break;
            case State.DestinationSetup:
                InputAnswer.text = "";

                // Elysium needs at least 2 coins because saving or forgetting a soul sent there
                // costs 2; with fewer coins its button is disabled.
                if (playerCoins < 2)
                {
                    ButtonElysium.interactable = false;
                }
                else
                {
                    ButtonElysium.interactable = true;
                }

                UIDestination.SetActive(true);
                UIQuestion.SetActive(false);
                UITextInput.SetActive(false);
                UIName.SetActive(false);
                UINewSoul.SetActive(false);

                finished = false;
                timer = 0;

                // The value 4 is not routed by ClickedQuestion here, because the destination
                // buttons call ClickedDestination instead.
                currentQuestion = 4;
                nextQuestion = currentQuestion + 1;

                CameraRig.position = JourneyWaypoints[currentQuestion].position;
                CameraRig.rotation = JourneyWaypoints[currentQuestion].rotation;

                curCameraPos = CameraTransform.localPosition;
                curCameraRot = CameraTransform.localRotation;

                DistanceTrack.value = 4.0f;

                GameLoopState = State.Destination;
                break;
            case State.Destination:
                // Pulls the camera back to CameraPositions[0] for the choice; curCameraPos holds
                // the question view stored in DestinationSetup.
                if (!finished)
                {
                    timer += Time.deltaTime * TransitionSpeed;

                    CameraTransform.localPosition = Vector3.Lerp(curCameraPos, CameraPositions[0].localPosition, timer);
                    CameraTransform.localRotation = Quaternion.Slerp(curCameraRot, CameraPositions[0].localRotation, timer);

                    if (timer >= 1.0f)
                    {
                        CameraTransform.localPosition = CameraPositions[0].localPosition;
                        CameraTransform.localRotation = CameraPositions[0].localRotation;

                        curCameraPos = CameraTransform.localPosition;
                        curCameraRot = CameraTransform.localRotation;

                        finished = true;
                    }
                }

                break;
            case State.DestToQuestion4:
                // Blends from the poses captured in ClickedDestination to the realm's first
                // waypoint while the camera returns to the question view, with the bar going from
                // 4 to 5. curPos is then set to the arrival pose, which Question4Setup reapplies.
                timer += Time.deltaTime * TransitionSpeed;

                CameraRig.position = Vector3.Lerp(curPos, nextPos, timer);
                CameraRig.rotation = Quaternion.Slerp(curRot, nextRot, timer);

                CameraTransform.localPosition = Vector3.Lerp(curCameraPos, CameraPositions[1].localPosition, timer);
                CameraTransform.localRotation = Quaternion.Slerp(curCameraRot, CameraPositions[1].localRotation, timer);

                DistanceTrack.value = 4.0f + timer;

                if (timer >= 1.0f)
                {
                    finished = false;
                    timer = 0;

                    CameraRig.position = nextPos;
                    CameraRig.rotation = nextRot;

                    curPos = CameraRig.position;
                    curRot = CameraRig.rotation;

                    CameraTransform.localPosition = CameraPositions[1].localPosition;
                    CameraTransform.localRotation = CameraPositions[1].localRotation;

                    GameLoopState = State.Question4Setup;
                }
                break;
            case State.Question4Setup:
                // The destination's pool replaces the journey questions and is shuffled the same
                // way. A Destination other than 0, 1 or 2 falls back to the Tartarus pool.
                shuffledQuestions.Clear();

                string[] DestinationQs;

                switch (currentSoul.Destination)
                {
                    case 0:
                        DestinationQs = TartarusQs;
                        break;
                    case 1:
                        DestinationQs = AsphodelQs;
                        break;
                    case 2:
                        DestinationQs = ElysiumQs;
                        break;
                    default:
                        DestinationQs = TartarusQs;
                        break;
                }

                shuffledQuestions.Add(DestinationQs[0]);

                for (int i = 1; i < DestinationQs.Length; i++)
                {
                    shuffledQuestions.Insert(UnityEngine.Random.Range(0, shuffledQuestions.Count + 1), DestinationQs[i]);
                }

                TextPrompt.text = shuffledQuestions[0];

                currentSoul.Question4 = TextPrompt.text;

                InputAnswer.text = "";

                UIDestination.SetActive(false);
                UIQuestion.SetActive(true);
                UITextInput.SetActive(true);
                UIName.SetActive(false);
                UINewSoul.SetActive(false);

                InputAnswer.Select();

                finished = false;
                timer = 0;

                // currentQuestion 4 routes the answer button to ClickedQuestion4.
                currentQuestion = 4;
                nextQuestion = currentQuestion + 1;

                CameraRig.position = curPos;
                CameraRig.rotation = curRot;

                curCameraPos = CameraTransform.localPosition;
                curCameraRot = CameraTransform.localRotation;

                DistanceTrack.value = 5.0f;

                GameLoopState = State.Question4;
                break;
            case State.Question4:
                if (ButtonAnswer.interactable == false && InputAnswer.text != "")
                {
                    ButtonAnswer.interactable = true;
                }

                if (ButtonAnswer.interactable == true && InputAnswer.text == "")
                {
                    ButtonAnswer.interactable = false;
                }
                break;
            case State.Question4To5:
                timer += Time.deltaTime * TransitionSpeed;

                // From here on, moves use curPos and nextPos set by the click handlers, because
                // the waypoint array depends on the chosen realm and is not indexed by
                // nextQuestion. The bar goes from 5 to 6.
                CameraRig.position = Vector3.Lerp(curPos, nextPos, timer);
                CameraRig.rotation = Quaternion.Slerp(curRot, nextRot, timer);

                DistanceTrack.value = 5.0f + timer;

                if (timer >= 1.0f)
                {
                    finished = false;
                    timer = 0;

                    CameraRig.position = nextPos;
                    CameraRig.rotation = nextRot;

                    curPos = CameraRig.position;
                    curRot = CameraRig.rotation;

                    GameLoopState = State.Question5Setup;
                }
                break;
            case State.Question5Setup:
                // Second destination question, from the list shuffled in Question4Setup.
                TextPrompt.text = shuffledQuestions[1];

                currentSoul.Question5 = TextPrompt.text;

                InputAnswer.text = "";

                UIDestination.SetActive(false);
                UIQuestion.SetActive(true);
                UITextInput.SetActive(true);
                UIName.SetActive(false);
                UINewSoul.SetActive(false);

                InputAnswer.Select();

                finished = false;
                timer = 0;

                currentQuestion = 5;
                nextQuestion = currentQuestion + 1;

                CameraRig.position = curPos;
                CameraRig.rotation = curRot;

                curCameraPos = CameraTransform.localPosition;
                curCameraRot = CameraTransform.localRotation;

                DistanceTrack.value = 6.0f;

                GameLoopState = State.Question5;
                break;
            case State.Question5:
                if (ButtonAnswer.interactable == false && InputAnswer.text != "")
                {
                    ButtonAnswer.interactable = true;
                }

                if (ButtonAnswer.interactable == true && InputAnswer.text == "")
                {
                    ButtonAnswer.interactable = false;
                }
                break;
            case State.Question5To6:
                timer += Time.deltaTime * TransitionSpeed;

                // Moves to the realm's waypoint 2, chosen in ClickedQuestion5; the bar goes from 6
                // to 7.
                CameraRig.position = Vector3.Lerp(curPos, nextPos, timer);
                CameraRig.rotation = Quaternion.Slerp(curRot, nextRot, timer);

                DistanceTrack.value = 6.0f + timer;

                if (timer >= 1.0f)
                {
                    finished = false;
                    timer = 0;

                    CameraRig.position = nextPos;
                    CameraRig.rotation = nextRot;

                    curPos = CameraRig.position;
                    curRot = CameraRig.rotation;

                    GameLoopState = State.Question6Setup;
                }
                break;
            case State.Question6Setup:
                // Third destination question, from index 2 of the same list.
                TextPrompt.text = shuffledQuestions[2];

                currentSoul.Question6 = TextPrompt.text;

                InputAnswer.text = "";

                UIDestination.SetActive(false);
                UIQuestion.SetActive(true);
                UITextInput.SetActive(true);
                UIName.SetActive(false);
                UINewSoul.SetActive(false);

                InputAnswer.Select();

                finished = false;
                timer = 0;

                currentQuestion = 6;
                nextQuestion = currentQuestion + 1;

                CameraRig.position = curPos;
                CameraRig.rotation = curRot;

                DistanceTrack.value = 7.0f;

                GameLoopState = State.Question6;
                break;
            case State.Question6:
                if (ButtonAnswer.interactable == false && InputAnswer.text != "")
                {
                    ButtonAnswer.interactable = true;
                }

                if (ButtonAnswer.interactable == true && InputAnswer.text == "")
                {
                    ButtonAnswer.interactable = false;
                }
                break;
            case State.Question6ToName:
                timer += Time.deltaTime * TransitionSpeed;

                // Moves to the realm's waypoint 3, chosen in ClickedQuestion6; the bar goes from 7
                // to 8.
                CameraRig.position = Vector3.Lerp(curPos, nextPos, timer);
                CameraRig.rotation = Quaternion.Slerp(curRot, nextRot, timer);

                DistanceTrack.value = 7.0f + timer;

                if (timer >= 1.0f)
                {
                    finished = false;
                    timer = 0;

                    CameraRig.position = nextPos;
                    CameraRig.rotation = nextRot;

                    curPos = CameraRig.position;
                    curRot = CameraRig.rotation;

                    GameLoopState = State.NamingSetup;
                }
                break;
            case State.NamingSetup:
                //Clear answer boxes
                InputName.text = "";

                UIDestination.SetActive(false);
                UIQuestion.SetActive(false);
                UITextInput.SetActive(true);
                UIName.SetActive(true);
                UINewSoul.SetActive(false);

                // The name box takes focus instead of the answer box, and ButtonSave follows the
                // same enable rule in Naming.
                InputName.Select();

                TextPrompt.text = "And by what name shall we remember this soul?";

                finished = false;
                timer = 0;

                // ClickedQuestion has no case for 7; this stage ends through ClickedSave or
                // ClickedForget.
                currentQuestion = 7;
                nextQuestion = currentQuestion + 1;

                CameraRig.position = curPos;
                CameraRig.rotation = curRot;

                curCameraPos = CameraTransform.localPosition;
                curCameraRot = CameraTransform.localRotation;

                DistanceTrack.value = 8.0f;

                GameLoopState = State.Naming;
                break;
            case State.Naming:
                // The save button is enabled only while a name is typed.
                if (ButtonSave.interactable == false && InputName.text != "")
                {
                    ButtonSave.interactable = true;
                }

                if (ButtonSave.interactable == true && InputName.text == "")
                {
                    ButtonSave.interactable = false;
                }
                break;
            case State.ReturnToShore:
                // Runs at a fifth of the normal rate: with TransitionSpeed 0.3, timer grows 0.06
                // per second, so the trip takes about 16.7 seconds. The bar runs down from 8 to 0;
                // for example it shows 6 at timer 0.25.
                timer += Time.deltaTime * TransitionSpeed * 0.2f;

                // Starts from curPos, which was left at the last destination waypoint, and ends at
                // JourneyWaypoints[5].
                CameraRig.position = Vector3.Lerp(curPos, JourneyWaypoints[5].position, timer);
                CameraRig.rotation = Quaternion.Slerp(curRot, JourneyWaypoints[5].rotation, timer);

                DistanceTrack.value = 8.0f * (1.0f - timer);

                if (timer >= 1.0f)
                {
                    finished = false;
                    timer = 0;

                    CameraRig.position = JourneyWaypoints[5].position;
                    CameraRig.rotation = JourneyWaypoints[5].rotation;

                    curPos = CameraRig.position;
                    curRot = CameraRig.rotation;

                    // Shows the corpse again on arrival, since ClickedSave and ClickedForget hid
                    // it.
                    SoulCorpse.SetActive(true);

                    GameLoopState = State.TurnAround;

                    //Gain a coin from repentance
                    playerCoins++;
                    // No PlayerPrefs.Save follows here; the value reaches disk at the next Save
                    // call or when Unity writes PlayerPrefs on quit.
                    PlayerPrefs.SetInt("Coins", playerCoins);
                    TextCoins.text = playerCoins.ToString();
                }
                break;
            case State.TurnAround:
                // Returns the rig to the shore waypoint at normal speed without touching the bar,
                // then reuses NewSoulTransition to go to the first question.
                timer += Time.deltaTime * TransitionSpeed;

                CameraRig.position = Vector3.Lerp(curPos, JourneyWaypoints[0].position, timer);
                CameraRig.rotation = Quaternion.Slerp(curRot, JourneyWaypoints[0].rotation, timer);

                if (timer >= 1.0f)
                {
                    finished = false;
                    timer = 0;

                    CameraRig.position = JourneyWaypoints[0].position;
                    CameraRig.rotation = JourneyWaypoints[0].rotation;

                    curPos = CameraRig.position;
                    curRot = CameraRig.rotation;

                    GameLoopState = State.NewSoulTransition;
                }
                break;
        }
    }

    /// <summary>
    /// Called back by the fade panel when FadeIn completes, which ends the repeating FreshStart
    /// branch.
    /// </summary>
    public void FinishedInitialFadeIn()
    {
        GameLoopState = State.Initialized;
    }


    /// <summary>
    /// On the first click after FreshStart the rig is already at shore, so it heads straight to the
    /// questions and the coin is added now. Later clicks start ReturnToShore, which adds the coin
    /// on arrival, so each new soul earns one coin either way.
    /// </summary>
    public void ClickedNewSoul()
    {
        if (firstTime)
        {
            GameLoopState = State.NewSoulTransition;

            SoulCorpse.SetActive(true);

            playerCoins++;
            PlayerPrefs.SetInt("Coins", playerCoins);
            TextCoins.text = playerCoins.ToString();

            firstTime = false;
        }
        else
        {
            GameLoopState = State.ReturnToShore;
        }

        UINewSoul.SetActive(false);

        // Stores the camera pose as the start of the blend into the question view.
        curCameraPos = CameraTransform.localPosition;
        curCameraRot = CameraTransform.localRotation;

        timer = 0;
        finished = true;
    }


    /// <summary>
    /// Shared handler for the answer button: it hides the input, resets the blend and routes by
    /// currentQuestion to that stage's handler. Values outside 1 to 6 only hide the input and reset
    /// the blend.
    /// </summary>
    public void ClickedQuestion()
    {
        UITextInput.SetActive(false);

        timer = 0;
        finished = true;

        switch (currentQuestion)
        {
            case 1:
                ClickedQuestion1();
                break;
            case 2:
                ClickedQuestion2();
                break;
            case 3:
                ClickedQuestion3();
                break;
            case 4:
                ClickedQuestion4();
                break;
            case 5:
                ClickedQuestion5();
                break;
            case 6:
                ClickedQuestion6();
                break;
        }
    }

    public void ClickedClear()
    {
        InputAnswer.text = "";
    }

    /// <summary>
    /// Journey answers only need storing, because Update picks the next waypoint by index.
    /// </summary>
    void ClickedQuestion1()
    {
        currentSoul.Answer1 = InputAnswer.text;

        GameLoopState = State.Question1To2;
    }

    void ClickedQuestion2()
    {
        currentSoul.Answer2 = InputAnswer.text;

        GameLoopState = State.Question2To3;
    }

    void ClickedQuestion3()
    {
        currentSoul.Answer3 = InputAnswer.text;

        GameLoopState = State.Question3ToDest;
    }

    /// <summary>
    /// Aims the next move at the realm's waypoint 1 and starts it from the rig's current pose. A
    /// Destination outside 0 to 2 matches no case and leaves nextPos and nextRot unchanged.
    /// </summary>
    void ClickedQuestion4()
    {
        switch(currentSoul.Destination)
        {
            case 0:
                nextPos = TartarusWaypoints[1].position;
                nextRot = TartarusWaypoints[1].rotation;
                break;
            case 1:
                nextPos = AsphodelWaypoints[1].position;
                nextRot = AsphodelWaypoints[1].rotation;
                break;
            case 2:
                nextPos = ElysiumWaypoints[1].position;
                nextRot = ElysiumWaypoints[1].rotation;
                break;
        }

        curPos = CameraRig.position;
        curRot = CameraRig.rotation;

        currentSoul.Answer4 = InputAnswer.text;

        GameLoopState = State.Question4To5;
    }

    /// <summary>
    /// Same as ClickedQuestion4, using waypoint 2.
    /// </summary>
    void ClickedQuestion5()
    {
        switch (currentSoul.Destination)
        {
            case 0:
                nextPos = TartarusWaypoints[2].position;
                nextRot = TartarusWaypoints[2].rotation;
                break;
            case 1:
                nextPos = AsphodelWaypoints[2].position;
                nextRot = AsphodelWaypoints[2].rotation;
                break;
            case 2:
                nextPos = ElysiumWaypoints[2].position;
                nextRot = ElysiumWaypoints[2].rotation;
                break;
        }

        curPos = CameraRig.position;
        curRot = CameraRig.rotation;

        currentSoul.Answer5 = InputAnswer.text;

        GameLoopState = State.Question5To6;
    }

    /// <summary>
    /// Same again with waypoint 3, the last stop before naming.
    /// </summary>
    void ClickedQuestion6()
    {
        switch (currentSoul.Destination)
        {
            case 0:
                nextPos = TartarusWaypoints[3].position;
                nextRot = TartarusWaypoints[3].rotation;
                break;
            case 1:
                nextPos = AsphodelWaypoints[3].position;
                nextRot = AsphodelWaypoints[3].rotation;
                break;
            case 2:
                nextPos = ElysiumWaypoints[3].position;
                nextRot = ElysiumWaypoints[3].rotation;
                break;
        }

        curPos = CameraRig.position;
        curRot = CameraRig.rotation;

        currentSoul.Answer6 = InputAnswer.text;

        GameLoopState = State.Question6ToName;
    }

    /// <summary>
    /// Called by the destination buttons, where 0 selects Tartarus, 1 Asphodel and 2 Elysium.
    /// Stores the choice and its closing line on the soul, aims the move at that realm's waypoint
    /// 0, and captures the rig and camera start poses for DestToQuestion4.
    /// </summary>
    public void ClickedDestination(int Destination)
    {
        currentSoul.Destination = Destination;

        switch (currentSoul.Destination)
        {
            case 0:
                currentSoul.DestinationText = "This wicked soul now resides, forever punished, in Tartarus.";
                nextPos = TartarusWaypoints[0].position;
                nextRot = TartarusWaypoints[0].rotation;
                break;
            case 1:
                currentSoul.DestinationText = "This soul has embraced oblivion and frolics in Asphodel, unknowing.";
                nextPos = AsphodelWaypoints[0].position;
                nextRot = AsphodelWaypoints[0].rotation;
                break;
            case 2:
                currentSoul.DestinationText = "This great soul is celebrated in the wondrous fields of Elysium.";
                nextPos = ElysiumWaypoints[0].position;
                nextRot = ElysiumWaypoints[0].rotation;
                break;
        }

        curPos = CameraRig.position;
        curRot = CameraRig.rotation;

        curCameraPos = CameraTransform.localPosition;
        curCameraRot = CameraTransform.localRotation;

        GameLoopState = State.DestToQuestion4;

        UIDestination.SetActive(false);


        timer = 0;
        finished = true;
    }

    /// <summary>
    /// Stores the name and writes the whole SoulInfo to a file, then settles coins the same way as
    /// ClickedForget and starts the next soul.
    /// </summary>
    public void ClickedSave()
    {
        currentSoul.SoulName = InputName.text;

        // Spaces, and characters that a file name can't hold such as '/', become underscores, so
        // the file stays in the data folder and is named after the soul with a ".soul" extension.
        // Example: "Old Man" is saved as "Old_Man.soul". A soul with the same name overwrites the
        // earlier file because of FileMode.Create.
        string path = currentSoul.SoulName.Replace(' ', '_');
        foreach (char c in Path.GetInvalidFileNameChars()) path = path.Replace(c, '_');

        path = Path.Combine(Application.persistentDataPath, path + ".soul");

        try
        {
            // BinaryFormatter writes every field of SoulInfo, which relies on its Serializable
            // attribute. Only IOException is caught: the failure is logged, and the coin update
            // and state change still go ahead.
            Stream stream = File.Open(path, FileMode.Create);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, currentSoul);

            stream.Close();
        }
        catch (IOException)
        {
            Debug.LogError("Could not create file " + path);
        }
       
        UIName.SetActive(false);

        // Coins by realm: Tartarus adds 1, Asphodel leaves the count unchanged and Elysium takes
        // 2. Example: with 3 coins, Elysium leaves 1, and the next soul's new-soul coin brings it
        // back to 2, enough to choose Elysium again.
        if (currentSoul.Destination == 0)
        {
            playerCoins++;
        }
        else if (currentSoul.Destination == 2)
        {
            playerCoins = playerCoins - 2;
        }
        PlayerPrefs.SetInt("Coins", playerCoins);

        TextCoins.text = playerCoins.ToString();

        // Writes PlayerPrefs to disk so the coin count persists.
        PlayerPrefs.Save();

        // NewSoulSetup resets the UI and creates a fresh SoulInfo on the next frame.
        GameLoopState = State.NewSoulSetup;

        SoulCorpse.SetActive(false);
    }

    /// <summary>
    /// Same coin settlement and reset as ClickedSave, but no file is written.
    /// </summary>
    public void ClickedForget()
    {
        UIName.SetActive(false);

        if (currentSoul.Destination == 0)
        {
            playerCoins++;
        }
        else if (currentSoul.Destination == 2)
        {
            playerCoins = playerCoins - 2;
        }
        PlayerPrefs.SetInt("Coins", playerCoins);

        TextCoins.text = playerCoins.ToString();

        PlayerPrefs.Save();

        GameLoopState = State.NewSoulSetup;

        SoulCorpse.SetActive(false);
    }

    /// <summary>
    /// Shows the fade panel and asks it to fade out, passing BackToTitle as the callback for when
    /// it finishes.
    /// </summary>
    public void ClickedQuit()
    {
        UnityEngine.Events.UnityAction ActionFinishedFadeOut = BackToTitle;
        FadePanel.SetActive(true);
        FadePanel.SendMessage("FadeOut", ActionFinishedFadeOut);
    }

    /// <summary>
    /// Passes the name "Title" to the shared TransitionManager instance.
    /// </summary>
    public void BackToTitle()
    {
        TransitionManager.GetInstance().TransitionTo("Title");
    }
}
