using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Is the primary class that controls the battle system.
/// 
/// All updates and such happen through this singleton.
/// </summary>
public class BattleManager : MonoBehaviour
{
    // The singleton that helps the Unit classes with their updating.
    static BattleManager mInstance;

    // The unit that is currently selected by the player.
    Unit mSelectedUnit;

    // Flag value stating whether a drag happened since the player
    // has selecting a unit. If a drag happened, don't recenter the
    // camera on the unit.
    bool mDragSinceSelection;

    // If the player has a unit selected, holds the spaces
    // the player can move to.
    List<Pathfinder.PathfinderNode> mSelectedUnitMoveableSpaces;

    // Flag value stating whose turn it is.
    int mCurrentTurn;

    // The amount of turns the player has used in the battle.
    int mNumTurnsElapsed;

    // Helper values used in conjunction with the Attacking/Moving and EnemyTurn states.
    // Attacking... stores the unit that is moving into an attacking location.
    // Moving... stores the unit that is moving to a new location.
    Unit mMovingUnit;
    Unit mAttackingUnit;
    bool mTurnSwitching;

    // Helper values used in conjunction with the CinematicIntro and OutroCineismatic states.
    bool mPlayingIntroCinematic;
    bool mPlayingOutroCinematic;

    // A helper object that can be used for various queries about the scene.
    SceneQueryHelper mSceneQueryHelper;

    // Which side should start the battles off.
    public int startingPlayer = 0;

    // The condition that needs to be met for the player to win the battle.
    public enum BattleWinCondition
    {
        KillEverything,
        KillLeader,
        ReachPosition,
        Survive
    };
    public BattleWinCondition winCondition = BattleWinCondition.KillEverything;

    // Extra data that might be used by some of the win conditions.
    // Ex: Survive n turns.
    public int winConditionExtraData = 0;

    // Display data for win conditions. Should be localization reference.
    public string winConditionDisplay;

    // If a unit is unlocked at the end of the match, this variable
    // stores who it should be.
    public Unit unlockedUnit;

    // If we're in rogue mode we unlock units at certain floors, this
    // is the collection of floor > unit pairings.
    public Unit[] rogueUnlockableUnits;

    // Helper variable to keep track what notices the UI should play.
    bool mUnlockingUnit;

    // The max amount of action points the player gets per turn.
    int mMaxActionPoints = 10;

    // The helper class that makes dragging the battle easier.
    DragHelper mDragHelper = new DragHelper();

    // Used to ensure that the squad hasn't changed mid-battle, which is not
    // fair to the player because it allows them to swap units they don't like.
    int[] mStartingSquad = new int[5];

    // The level number in the world for the battle.
    // Used for determining playing cinematics and such.
    int mLevelNumber = -1;

    // The distance from a player unit an enemy has to get before spotting it.
    public int distanceBeforeEnemyAlerted = 10;

    #region Getters/Setters

    /// <summary>
    /// Is hard mode being played right now?
    /// </summary>
    public bool isHardMode
    {
        get { return mIsHardMode; }
    }

    /// <summary>
    /// Is the current battle a skirmish?
    /// </summary>
    public bool isSkirmish
    {
        get { return mIsSkirmish; }
    }

    /// <summary>
    /// The max amount of action points to use before the
    /// turn switches.
    /// </summary>
    public int maxActionPoints
    {
        get { return mMaxActionPoints; }
    }

    /// <summary>
    /// Who's current turn it is.
    /// </summary>
    public int currentTurn
    {
        get { return mCurrentTurn; }
    }

    /// <summary>
    /// Has the first turn switch finished animating?
    /// </summary>
    public bool firstTurnSwitchFinished
    {
        get { return mFirstTurnSwitchFinished; }
    }

    /// <summary>
    /// Returns the current instance of this singleton.
    /// </summary>
    public static BattleManager instance
    {
        get { return mInstance; }
    }

    /// <summary>
    /// Returns the unit the player, or AI, has selected.
    /// </summary>
    public Unit selectedUnit
    {
        get { return mSelectedUnit; }
    }

    /// <summary>
    /// Determines if the battle manager is carrying out an
    /// operation like moving a unit. If busy is true no input
    /// should be accepted.
    /// </summary>
    bool busy
    {
        get
        {
            // A turn of -1 marks the finished battle, so every check that uses busy also blocks
            // input after a win or loss.
            return mMovingUnit != null || mAttackingUnit != null ||
                   mTurnSwitching || mCurrentTurn == -1 ||
                   mPlayingIntroCinematic || mPlayingOutroCinematic;
        }
    }

    public SceneQueryHelper sceneQueryHelper
    {
        get { return mSceneQueryHelper; }
    }

    #endregion

    #region Unity Events

    /// <summary>
    /// Called when the battlemanager is created.
    /// </summary>
    void Awake()
    {
        mInstance = this;

        mBoxCollider = GetComponent<BoxCollider>();

        mStarfieldCamera = GameObject.Find("StarfieldCamera");

        mSceneQueryHelper = new SceneQueryHelper(transform);

        mLevelUI = LevelUI.instance;
    }

    // Decides whether to run the small or wide screen camera.
    void DecideCamera()
    {
    }

    /// <summary>
    /// Called when the BattleManager is created.
    /// </summary>
    void Start()
    {
        mDragHelper.Setup(mBoxCollider);
        mDragHelper.isPinchingEnabled = false;
        mDragHelper.isDraggingEnabled = true;

        mLargestOrthoSize = Camera.main.orthographicSize;

        mCurrentTurn = startingPlayer;

        SetupSquad();
        SetupShadows();

        LevelUI.instance.turnSwitchFinished += OnTurnSwitchFinished;
        LevelUI.instance.cinematicChatFinished += OnCinematicChatFinished;

        Game.instance.GetComponent<SceneTransitioner>().fadeInForTransitionComplete += OnFadeInForTransitionComplete;

        SetupSmallScreenCamera();
        // StartMusic reads the skirmish flag, so it is set first.
        mIsSkirmish = Application.loadedLevelName.StartsWith("Skirmish");
        StartMusic();

        ResetActionPoints(mCurrentTurn);

        Game.instance.GetComponent<ScreenDimmer>().screenDimmerDestroyed += OnScreenDimmerDestroyed;

        GameData data = Game.instance.GetComponent<GameData>();
        for(int i = 0; i < 5; i++)
        {
            mStartingSquad[i] = data.UnitIDAtSquadPosition(i);
        }

        mIsHardMode = data.isHardMode;

        mMaxActionPoints = MaxActionPoints();

        if (!mIsSkirmish)
        {
            Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("level_started", "level", LevelNumber().ToString());
        }
    }

    private void OnScreenDimmerDestroyed()
    {
        bool isTransitioning = Game.instance.GetComponent<SceneTransitioner>().IsTransitioning();
        if (!isTransitioning)
        {
            bool squadChanged = false;
            GameData data = Game.instance.GetComponent<GameData>();
            // The squad is compared with the start on each dimmer close; the start is then
            // refreshed, so a declined change is not reported again.
            for (int i = 0; i < 5; i++)
            {
                if (mStartingSquad[i] != data.UnitIDAtSquadPosition(i))
                {
                    squadChanged = true;
                }
            }

            for (int i = 0; i < 5; i++)
            {
                mStartingSquad[i] = data.UnitIDAtSquadPosition(i);
            }

            if (squadChanged)
            {
                mChangeTeamDialog = Game.instance.GetComponent<DialogCreator>().CreateDialog("YesNoDialog", StringHelper.LocalizeWithFormat("[SQUAD_CHANGED]"));
                mChangeTeamDialog.buttonPressed += OnDialogButtonPressed;

                Game.instance.GetComponent<DialogQueue>().ShowDialog(mChangeTeamDialog);
            }
        }
    }

    void OnDialogButtonPressed(ModalDialog dialog, string button)
    {
        if (dialog == mChangeTeamDialog)
        {
            mChangeTeamDialog = null;

            // Accepting reloads the scene so the battle restarts with the new squad.
            if (button == "button_ok")
            {
                Game.instance.GetComponent<SceneTransitioner>().Transition(Application.loadedLevelName);

                Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("squad_changed_mid_battle");
            }
        }
        else if (dialog == mRateRequestDialog)
        {
            mRateRequestDialog = null;

            if (button == "button_ok")
            {
                Application.OpenURL("market://details?id=com.example.battlegame");

                Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("rate_accepted");
            }
        }
    }

    private void StartMusic()
    {
        // Campaign levels cycle through the three tracks (level 4 gets track 1); skirmishes choose
        // one at random, and the upper bound 3 of Random.Range is exclusive.
        int levelNumber = LevelNumber() % 3;
        if (mIsSkirmish)
        {
            levelNumber = UnityEngine.Random.Range(0, 3);
        }

        if (levelNumber == 0)
        {
            Game.instance.GetComponent<SoundManager>().PlayMusic("NeoWestern");
        }
        else if (levelNumber == 1)
        {
            Game.instance.GetComponent<SoundManager>().PlayMusic("Enter the Maze");
        }
        else if (levelNumber == 2)
        {
            Game.instance.GetComponent<SoundManager>().PlayMusic("Dama-May");
        }
    }

    void OnDestroy()
    {
        Game.instance.GetComponent<ScreenDimmer>().screenDimmerDestroyed -= OnScreenDimmerDestroyed;

        Game.instance.GetComponent<SceneTransitioner>().fadeInForTransitionComplete -= OnFadeInForTransitionComplete;

        Game.instance.GetComponent<EveryplayHelper>().StopRecording();
    }

    private void OnCinematicChatFinished()
    {
        // After the intro, the turn banner is shown the same way it would be had there been no
        // cinematic; after the outro the win screen follows.
        if (mPlayingIntroCinematic)
        {
            mTurnSwitching = true;
            mLevelUI.ShowTurnSwitch(mCurrentTurn);
        }
        else if (mPlayingOutroCinematic)
        {
            ShowFinishedScreen(true);
        }

        mPlayingIntroCinematic = false;
        mPlayingOutroCinematic = false;
    }

    private void ShowLevelCompleteMenu()
    {
        GameObject level = Game.instance.GetComponent<MenuStack>().ShowMenu("LevelCompleteMenu");

        if (mUnlockingUnit)
        {
            level.GetComponent<LevelCompleteMenu>().unlockedUnit = unlockedUnit;
        }
    }

    void OnFadeInForTransitionComplete(string transitionTarget)
    {
        Game.instance.GetComponent<EveryplayHelper>().StartRecording();

        if (ShouldIntroCinematicPlay())
        {
            mPlayingIntroCinematic = true;

            // The cinematic id is left open ("…_INTRO_"); ShowChat receives the prefix, while the
            // check below tests for entry 1.
            string cinematicId = "[BATTLE_" + LevelNumber() + "_INTRO_";
            mLevelUI.ShowChat(cinematicId);
            Game.instance.sawIntroForCurrentLevel = true;
        }
        else
        {
            mTurnSwitching = true;
            mLevelUI.ShowTurnSwitch(mCurrentTurn);
        }
    }

    bool ShouldIntroCinematicPlay()
    {
        if (Game.instance.sawIntroForCurrentLevel)
        {
            return false;
        }

        // A cinematic exists only if the key has a localization; when the key comes back
        // unchanged, there is no text for it.
        string debugLocalization = "[BATTLE_" + LevelNumber() + "_INTRO_1]";
        string localized = StringHelper.LocalizeWithFormat(debugLocalization);
        if (debugLocalization != localized)
        {
            return true;
        }
        return false;
    }

    bool ShouldOutroCinematicPlay()
    {
        if (Game.instance.sawOutroForCurrentLevel)
        {
            return false;
        }

        string debugLocalization = "[BATTLE_" + LevelNumber() + "_OUTRO_1]";
        string localized = StringHelper.LocalizeWithFormat(debugLocalization);
        if (debugLocalization != localized)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Setups the squad from the gamedata.
    /// </summary>
    void SetupSquad()
    {
        if (Application.loadedLevelName.StartsWith("Sandbox"))
        {
            return;
        }

        // Preview units named with the "Unit" prefix only mark squad slots: slot i takes the unit
        // at squad position i and the preview is always destroyed. The scene should not hold more
        // than 5 previews, since the rogue arrays are indexed by i.
        List<Unit> playerUnits = mSceneQueryHelper.UnitsWithPrefix("Unit");

        for (int i = 0; i < playerUnits.Count; i++)
        {
            bool shouldSpawnUnit = true;
            // In rogue mode, squad members whose stored health is 0 or less are not spawned, so
            // dead units stay dead between floors.
            if (Game.instance.rogueMode && Game.instance.rogueHealths[i] <= 0)
            {
                shouldSpawnUnit = false;
            }

            Unit previewUnit = playerUnits[i];

            if (shouldSpawnUnit)
            {
                GameData data = Game.instance.GetComponent<GameData>();
                Unit nextUnit = data.UnitAtSquadPosition(i);

                GameObject newUnit = (GameObject)Object.Instantiate(nextUnit.gameObject);
                newUnit.transform.parent = previewUnit.transform.parent;
                newUnit.transform.position = previewUnit.transform.position;
                newUnit.transform.localScale = previewUnit.transform.localScale;
                newUnit.tag = previewUnit.tag;
                newUnit.name = nextUnit.name;

                // squadIndex ties the spawned unit back to its slot; UpdateRogueModeHealth and the
                // Brute bonus rely on it to write rogue data.
                newUnit.GetComponent<Unit>().squadIndex = i;

                mLevelUI.UpdateHealthBarForUnit(newUnit.GetComponent<Unit>());

                if (Game.instance.rogueMode)
                {
                    // Rogue health carries over but is capped at the new unit's max health.
                    newUnit.GetComponent<Unit>().health = Mathf.Min(Game.instance.rogueHealths[i], newUnit.GetComponent<Unit>().maxHealth);
                    newUnit.GetComponent<AttackInfo>().power += Game.instance.rogueAttackModifiers[i];
                }
            }

            Destroy(previewUnit.gameObject);
        }
    }

    void SetupShadows()
    {
        List<Unit> allUnits = mSceneQueryHelper.Units();

        for (int i = 0; i < allUnits.Count; i++)
        {
            CreateShadowAndSetupDepth(allUnits[i].gameObject);
        }
    }

    void CreateShadowAndSetupDepth(GameObject unit)
    {
        // Have sprites be behind shadows
        unit.GetComponentInChildren<SpriteRenderer>().sortingOrder = 3;

        // Create shadows
        GameObject shadow = new GameObject();
        SpriteRenderer shadowRenderer = shadow.AddComponent<SpriteRenderer>();
        shadowRenderer.sprite = UniversalPrefabLinker.instance.shadowSprite;

        shadowRenderer.sortingOrder = 2;
        shadowRenderer.sortingLayerName = "Shadows";

        shadow.transform.parent = unit.transform;
        // Offset in local space; the unit's scale (including a flipped x) applies to it.
        shadow.transform.localPosition = new Vector3(0, 4, 0);

        SetUnitZBasedOnY(unit);
    }

    /// <summary>
    /// Determines if the targeted unit is a player unit.
    /// </summary>
    public bool IsUnitFriendly(Unit unit)
    {
        return unit.sideCode == 1;
    }

    /// <summary>
    /// Determines if the targeted unit is an enemy unit.
    /// </summary>
    public bool IsUnitEnemy(Unit unit)
    {
        return unit.sideCode == 2;
    }

    /// <summary>
    /// Determines if the targeted unit is a unit that can heal allies.
    /// </summary>
    public bool CanUnitTargetAllies(Unit unit)
    {
        return unit.name.Contains("Doctor");
    }

    public int LevelNumber()
    {
        if (Application.loadedLevelName.Contains("Battle"))
        {
            if (mLevelNumber == -1)
            {
                // The number is parsed from the scene name once and cached. Any scene name
                // containing "Battle" must leave only digits after "Battle" is removed, or
                // int.Parse throws.
                mLevelNumber = int.Parse(Application.loadedLevelName.Replace("Battle", string.Empty));
            }
            return mLevelNumber;
        }
        return 0;
    }

    /// <summary>
    /// Handles dragging the battle and reaccommodating for zoom level.
    /// </summary>
    void LateUpdate()
    {
        if (mDragHelper.isDragging)
        {
            mDragSinceSelection = true;
        }

        HandleSmallScreenCamera();

        mDragHelper.EnforceConstraints(mBoxCollider);

        if (mStarfieldCamera != null)
        {
            Transform mainCameraTransform = Camera.main.transform;
            Vector3 newStarfieldPosition = mStarfieldCamera.transform.position;
            Vector3 boxColliderOffset = mBoxCollider.center;

            // The starfield camera mirrors the main camera's x and y relative to the collider
            // centre, keeping its own z.
            newStarfieldPosition.x = mainCameraTransform.position.x - boxColliderOffset.x;
            newStarfieldPosition.y = mainCameraTransform.position.y - boxColliderOffset.y;

            mStarfieldCamera.transform.position = newStarfieldPosition;
        }
    }

    /// <summary>
    /// Checks to see if the device is a small device.
    /// </summary>
    bool IsSmallScreen()
    {
        return true;
    }

    /// <summary>
    /// Handles small screen camera panning.
    /// </summary>
    void HandleSmallScreenCamera()
    {
        if (!IsSmallScreen())
        {
            return;
        }

        mDragHelper.DetermineDraggability(mBoxCollider);

        // If the player drags the battle, reset the camera speed in
        // case panning is required.
        if (mDragSinceSelection)
        {
            // After any drag the cached speed is invalidated; recentring is skipped anyway until
            // the next selection clears the flag.
            mCameraSpeed = -1;
        }

        // If the player has a unit selected.
        if (mSelectedUnit != null || mMovingUnit != null || mAttackingUnit != null)
        {
            if (!mDragSinceSelection)
            {
                Unit whichUnit = mSelectedUnit;
                if (whichUnit == null)
                {
                    whichUnit = mMovingUnit;
                }
                if (whichUnit == null)
                {
                    whichUnit = mAttackingUnit;
                }

                // The camera moves only along axes the level can actually be dragged on; z is
                // cleared so the camera keeps its depth.
                Vector3 targetPositionDiff = whichUnit.transform.position - Camera.main.transform.position;
                if (!mDragHelper.canDragX)
                {
                    targetPositionDiff.x = 0;
                }
                if (!mDragHelper.canDragY)
                {
                    targetPositionDiff.y = 0;
                }
                targetPositionDiff.z = 0;

                Vector3 normalizedDirection = targetPositionDiff.normalized;
                normalizedDirection.z = 0;

                // A moving unit is followed frame by frame; other cases ease toward the unit at a
                // fixed speed.
                if (whichUnit != mMovingUnit)
                {
                    // Determine camera velocity the moment the player selects the unit.
                    if (mCameraSpeed < 0)
                    {
                        float distFromTarget = VectorHelper.DistanceWithoutZ(Camera.main.transform.position, whichUnit.transform.position);
                        // The speed is set once per selection: three times the starting distance
                        // per second, with a floor of 200. Example: 50 units away gives 150,
                        // raised to 200. The camera then snaps when the next step would overshoot.
                        float newSpeed = distFromTarget * 3.0f;
                        newSpeed = Mathf.Max(newSpeed, 200);
                        mCameraSpeed = newSpeed;
                    }

                    // HACK: RealTime.deltaTime is a custom way of doing Time.deltaTime so we can pause while we adjust time.
                    if (normalizedDirection.magnitude * mCameraSpeed * RealTime.deltaTime < targetPositionDiff.magnitude)
                    {
                        Camera.main.transform.position += normalizedDirection * mCameraSpeed * RealTime.deltaTime;
                    }
                    else
                    {
                        Camera.main.transform.position += targetPositionDiff;
                        mCameraSpeed = -1;
                    }
                }
                else
                {
                    // Don't animlate selection while a unit is moving.
                    // Singular unit camera is a toss-up.
                    Vector3 newPosition = whichUnit.transform.position;
                    newPosition.z = Camera.main.transform.position.z;
                    Camera.main.transform.position = newPosition;
                }
            }
        }
    }

    /// <summary>
    /// Sets up the camera to nicely fit the battle, and small screens.
    /// This might be pointless with the DragHelper fit to size nopw.
    /// </summary>
    void SetupSmallScreenCamera()
    {
        if (!IsSmallScreen())
        {
            return;
        }

        Camera.main.orthographicSize = 120;

        // Uses the component's collider, which is the same BoxCollider Awake caches in
        // mBoxCollider.
        Vector3 newCameraPosition = collider.bounds.center;
        newCameraPosition.z = Camera.main.transform.position.z;
        Camera.main.transform.position = newCameraPosition;

        Vector3 cameraCenter = Vector3.zero;
        List<Unit> playerUnits = mSceneQueryHelper.UnitsWithPrefix("Unit");
        for (int i = 0; i < playerUnits.Count; i++)
        {
            cameraCenter += playerUnits[i].transform.position;
        }
        // Centers on the average of the preview units; with none in the scene this divides by zero
        // and yields NaN coordinates.
        cameraCenter /= playerUnits.Count;

        mDragHelper.DetermineDraggability(mBoxCollider);
        if (mDragHelper.canDragX)
        {
            newCameraPosition.x = cameraCenter.x;
        }
        if (mDragHelper.canDragY)
        {
            newCameraPosition.y = cameraCenter.y;
        }

        Camera.main.transform.position = newCameraPosition;
    }

    /// <summary>
    /// Determines if mouse input for the scene should be ignored.
    /// </summary>
    bool IsMouseInputDisabled()
    {
        if (mCurrentTurn != 0 || mTurnSwitching)
        {
            return true;
        }
        if (Game.instance.GetComponent<MenuStack>().AnyMenusOpen() ||
            Game.instance.GetComponent<DialogQueue>().AnyDialogsOpen())
        {
            return true;
        }
        if (mLevelUI.chatContainer.activeSelf)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called when the mouse has been pressed.
    /// </summary>
    void OnMouseDown()
    {
        if (IsMouseInputDisabled())
        {
            return;
        }

        // On touch platforms dragging goes through HandleTouches, so the mouse path is skipped
        // there to avoid driving the drag twice.
        if (Application.platform != RuntimePlatform.IPhonePlayer &&
            Application.platform != RuntimePlatform.Android &&
            Application.platform != RuntimePlatform.OSXWebPlayer)
        {
            mDragHelper.Start(Input.mousePosition, 0);
        }
    }

    /// <summary>
    /// Called when the mouse is held down, and dragging has started.
    /// </summary>
    void OnMouseDrag()
    {
        if (IsMouseInputDisabled())
        {
            return;
        }

        if (Application.platform != RuntimePlatform.IPhonePlayer &&
            Application.platform != RuntimePlatform.Android &&
            Application.platform != RuntimePlatform.OSXWebPlayer)
        {
            mDragHelper.Drag(Input.mousePosition, 0);
        }
    }

    bool UITouched()
    {
        Ray cameraMouseRay = UICamera.mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        int UILayer = 1 << LayerMask.NameToLayer("UI");
        if (Physics.Raycast(cameraMouseRay.origin, cameraMouseRay.direction, out hit, Mathf.Infinity, UILayer))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Called when the mouse button is released, and dragging has stopped.
    /// </summary>
    void OnMouseUp()
    {
        // The drag state is read before End clears it, so releasing after a drag never counts as a
        // tap.
        bool wasDragging = mDragHelper.isDragging;

        if (Application.platform != RuntimePlatform.IPhonePlayer &&
            Application.platform != RuntimePlatform.Android &&
            Application.platform != RuntimePlatform.OSXWebPlayer)
        {
            mDragHelper.End(Input.mousePosition, 0);
        }

        if (mCurrentTurn != 0 || busy)
        {
            return;
        }
        if (Game.instance.GetComponent<MenuStack>().AnyMenusOpen() ||
            Game.instance.GetComponent<DialogQueue>().AnyDialogsOpen())
        {
            return;
        }

        if (wasDragging)
        {
            return;
        }

        if (UITouched())
        {
            return;
        }

        // Step 6 is the final tutorial prompt; the next valid tap marks the tutorial complete and
        // saves that to GameData.
        if (mTutorialProgress == 6)
        {
            mTutorialProgress = 7;
            Game.instance.GetComponent<GameData>().tutorialComplete = true;

            Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("tutorial_complete");
        }

        Vector3 cameraPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        Transform unit = mSceneQueryHelper.EntityAtPosition(cameraPosition, GameObject.Find("Units").transform);
        if (unit != null && mSelectedUnit == null)
        {
            Unit testUnit = unit.GetComponent<Unit>();
            if (testUnit != null)
            {
                SelectUnit(testUnit);
            }
        }
        else if (mSelectedUnit != null)
        {
            Transform groundUnit = mSceneQueryHelper.EntityAtPosition(cameraPosition, GameObject.Find("Ground").transform);
            if (groundUnit != null)
            {
                // Determine if the unit can move there.
                Pathfinder.PathfinderNode targetNode = PathNodeAtPosition(groundUnit.position);

                Transform unitAtNode = mSceneQueryHelper.EntityAtPosition(groundUnit.position, GameObject.Find("Units").transform);

                // A move takes priority over an attack when the tile is in the cached reachable
                // set. PathNodeAtPosition matches positions within 0.01.
                if (targetNode != null && mSelectedUnit.actionPoints > 0 && IsUnitFriendly(mSelectedUnit) && MovementPermitted(targetNode))
                {
                    HideSelectionUI();
                    MoveUnitUsingPath(mSelectedUnit, targetNode);
                    mSelectedUnit = null;
                }
                else if (unitAtNode != null)
                {
                    // Determine if the unit can be attacked.
                    Unit otherUnit = unitAtNode.GetComponent<Unit>();

                    // Friendly non-Doctor units can only target enemies; Doctors can also target
                    // allies. Failing the attack checks turns the tap into selecting that unit.
                    if (IsUnitFriendly(mSelectedUnit) && IsUnitEnemy(otherUnit) ||
                        (IsUnitFriendly(mSelectedUnit) && IsUnitFriendly(otherUnit) && CanUnitTargetAllies(mSelectedUnit)))
                    {
                        AttackEvaluator eval = new AttackEvaluator();

                        if (mSelectedUnit.actionPoints > 0 &&
                            eval.CanAttackPosition(mSelectedUnit.attackInfo, mSelectedUnit.transform.position, unitAtNode.position,
                                               this, true) && SelectionPermitted(otherUnit) && AttackPermitted())
                        {
                            HideSelectionUI();
                            Attack(mSelectedUnit, unitAtNode.GetComponent<Unit>());
                            mSelectedUnit = null;
                        }
                        else
                        {
                            SelectUnit(otherUnit);
                        }
                    }
                    else
                    {
                        SelectUnit(otherUnit);
                    }
                }
                else
                {
                    // Don't allow deselection unless tutorial is done. Or the player didn't select anything yet.
                    if (!DeselectionDisabled())
                    {
                        HideSelectionUI();
                        mSelectedUnit = null;
                    }
                }
            }
            else
            {
                // Don't allow deselection unless tutorial is done. Or the player didn't select anything yet.
                if (!DeselectionDisabled())
                {
                    HideSelectionUI();
                    mSelectedUnit = null;
                }
            }
        }
        else
        {
            // Don't allow deselection unless tutorial is done. Or the player didn't select anything yet.
            if (!DeselectionDisabled())
            {
                HideSelectionUI();
                mSelectedUnit = null;
            }
        }
    }

    private bool DeselectionDisabled()
    {
        GameData data = Game.instance.GetComponent<GameData>();
        return !data.tutorialComplete;
    }

    /// <summary>
    /// Determines if the player can select the passed unit.
    /// This can be limited to be able to force the tutorial in a specific direction.
    /// </summary>
    bool SelectionPermitted(Unit unit)
    {
        GameData data = Game.instance.GetComponent<GameData>();
        if (data.tutorialComplete)
            return true;

        // Each tutorial step allows one tagged unit; steps 1 and 6 have no entry, so no unit can
        // be selected there.
        if (mTutorialProgress == 0 && unit.CompareTag("Tutorial1"))
            return true;

        if (mTutorialProgress == 2 && unit.CompareTag("Tutorial1"))
            return true;

        if (mTutorialProgress == 3 && unit.CompareTag("Tutorial2"))
            return true;

        if (mTutorialProgress == 4 && unit.CompareTag("Tutorial3"))
            return true;

        if (mTutorialProgress == 5 && unit.CompareTag("Tutorial2"))
            return true;

        return false;
    }

    /// <summary>
    /// Determines if an attack action is permitted.
    /// </summary>
    bool AttackPermitted()
    {
        if (mLevelUI != null && mLevelUI.IsUnitStatPopupVisible())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Determines if a given node is a permitted move.
    /// This can be limited to be able to force the tutorial in a specific direction.
    /// </summary>
    bool MovementPermitted(Pathfinder.PathfinderNode targetNode)
    {
        if (mLevelUI != null && mLevelUI.IsUnitStatPopupVisible())
        {
            return false;
        }

        GameData data = Game.instance.GetComponent<GameData>();
        if (data.tutorialComplete)
            return true;

        // During tutorial step 1 the only allowed destination is the ground tile tagged Tutorial4.
        if (mTutorialProgress == 1 && mSceneQueryHelper.EntityAtPosition(targetNode.position, mSceneQueryHelper.groundContainer).CompareTag("Tutorial4"))
            return true;

        return false;
    }

    /// <summary>
    /// Selects the passed unit and shows the source UI.
    /// </summary>
    void SelectUnit(Unit unit, bool playSound = true)
    {
        if (!SelectionPermitted(unit))
        {
            return;
        }

        mCameraSpeed = -1;

        mSelectedUnit = unit;
        ShowSelectionUI(unit);

        mDragSinceSelection = false;

        if (playSound)
        {
            Game.instance.GetComponent<SoundManager>().PlayEffect("selection");
        }

        if (mLevelUI.IsUnitStatPopupVisible())
        {
            mLevelUI.UpdateUnitStats();
        }

        // Increment tutorial
        mTutorialProgress++;
    }

    /// <summary>
    /// Changes the player's turn.
    /// </summary>
    void SwitchTurns()
    {
        // Turns alternate between 0 (player) and 1 (computer); this only holds while mCurrentTurn
        // is 0 or 1, which ReduceActionPoints ensures by returning early on -1.
        mCurrentTurn = 1 - mCurrentTurn;

        // Both sides are reset because ResetActionPoints also restores full sprite colour and
        // clears aiWasUsedPreviously; resetting only the incoming side would leave the outgoing
        // side greyed out.
        ResetActionPoints(0);
        ResetActionPoints(1);

        mLevelUI.ShowTurnSwitch(mCurrentTurn);
        // Setting this makes busy true, blocking input and AI actions until OnTurnSwitchFinished
        // clears it.
        mTurnSwitching = true;

        mSelectedUnit = null;
        HideSelectionUI();
    }

    /// <summary>
    /// Forces the player to end their current turn, without
    /// exhausting action points.
    /// </summary>
    public void ForceSwitchTurnsEarly()
    {
        // Setting the budget to 0 makes the decrement that follows leave it at -1, which forces
        // the turn switch.
        mMaxActionPoints = 0;
        ReduceActionPoints(null);
    }

    /// <summary>
    /// Forces the player's turn to end.
    /// </summary>
    public void EndPlayerTurn()
    {
        // The player can end their turn only on their own turn and while nothing is animating.
        if (mCurrentTurn == 0 && !busy)
        {
            ForceSwitchTurnsEarly();
        }
    }

    /// <summary>
    /// Decrements action points and switches turns if necessary.
    /// </summary>
    void ReduceActionPoints(Unit unit)
    {
        // Decrements the per-turn budget first, then the unit's own points; a null unit (from
        // ForceSwitchTurnsEarly) only touches the budget, so setting the budget to 0 beforehand
        // drives it to -1 and forces the switch.
        mMaxActionPoints--;
        if (unit != null)
        {
            unit.actionPoints--;
            if (unit.actionPoints == 0 && mCurrentTurn == 0)
            {
                // Fade out the unit to show we're not going to use them again.
                unit.transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f, 1);
            }
        }

        // The turn ends when either the shared budget (10, or 12 in hard mode) runs out or every
        // unit on the current side has spent its 2 points. Example: 5 player units hold 10 points,
        // so the budget and the unit points run out together unless a unit dies.
        bool forceSwitch = (mMaxActionPoints <= 0 || TotalRemainingActionPoints(mCurrentTurn) <= 0);
        // A full round is counted only when the second side's turn ends, so with startingPlayer 0
        // the count rises after each computer turn; Survive compares against this count.
        if (mCurrentTurn == 1 - startingPlayer && forceSwitch)
        {
            mNumTurnsElapsed++;
        }

        // The win/loss check must run before the switch: LevelComplete and LevelFailed set
        // mCurrentTurn to -1, and switching afterwards would compute 1 - (-1) = 2 and show a turn
        // switch after the battle ended.
        CheckLevelComplete();
        // A turn of -1 means the battle is over; returning here keeps SwitchTurns from resetting
        // points and showing the turn banner.
        if (mCurrentTurn == -1)
        {
            return;
        }

        if (forceSwitch)
        {
            SwitchTurns();
        }
    }

    /// <summary>
    /// Creates a highlighted for attack/movement.
    /// </summary>
    void CreateHighlight(int type, Vector3 position)
    {
        Transform battleUIContainer = mSceneQueryHelper.battleUIContainer;

        GameObject highlight = null;
        if (type == 0)
        {
            highlight = (GameObject)Object.Instantiate(UniversalPrefabLinker.instance.moveHighlightPrefab);
        }
        else
        {
            highlight = (GameObject)Object.Instantiate(UniversalPrefabLinker.instance.attackHighlightPrefab);
        }

        highlight.transform.parent = battleUIContainer;
        highlight.transform.position = new Vector3(position.x, position.y, highlight.transform.position.z);
    }

    /// <summary>
    /// Attacks the target unit.
    /// </summary>
    void Attack(Unit sourceUnit, Unit targetUnit)
    {
        mAttackingUnit = sourceUnit;

        CreateHighlight(1, sourceUnit.transform.position);
        CreateHighlight(1, targetUnit.transform.position);

        AttackUsingEffectData(sourceUnit, targetUnit);

        UnitEffectData effect = sourceUnit.GetComponent<UnitEffectData>();
        if (effect.attackSound != null)
        {
            Game.instance.GetComponent<SoundManager>().PlayEffect(effect.attackSound);
        }
        mTutorialProgress++;
    }

    void AttackUsingEffectData(Unit sourceUnit, Unit targetUnit)
    {
        AttackEffect effect = sourceUnit.gameObject.AddComponent<AttackEffect>();
        effect.data = sourceUnit.GetComponent<AttackEffectData>();
        effect.attacker = sourceUnit;
        effect.target = targetUnit;
        effect.battleManager = this;

        effect.hit += OnProjectileAttackHit;
        effect.finished += OnProjectileAttackFinished;

        effect.Play();
    }

    /// <summary>
    /// Called when the projectile is done travelling.
    /// </summary>
    void OnProjectileAttackHit(AttackEffect effect, Unit sourceUnit, Unit targetUnit)
    {
        int damage = ModifiedAttackDamageForUnit(sourceUnit, targetUnit);
        targetUnit.health -= damage;
        // Health is clamped to 0..maxHealth; a negative damage value (a heal) cannot push health
        // above the maximum.
        targetUnit.health = Mathf.Max(0, Mathf.Min(targetUnit.health, targetUnit.maxHealth));
        mLevelUI.UpdateHealthBarForUnit(targetUnit);

        CreateNumberPopup(targetUnit, damage);

        if (targetUnit.health <= 0)
        {
            UnitEffectData effect2 = targetUnit.GetComponent<UnitEffectData>();
            if (effect2.dieSound != null)
            {
                Game.instance.GetComponent<SoundManager>().PlayEffect(effect2.dieSound);
            }

            // The unit is deactivated first so scene queries stop counting it immediately; Destroy
            // only takes effect at the end of the frame, and CheckLevelComplete below runs in this
            // same frame.
            targetUnit.gameObject.SetActive(false);

            CreateDeathAnimation(targetUnit);
            HandleSpecialDeathEffects(sourceUnit);

            DestroyUnitSafely(targetUnit);
        }

        // Checked on every hit, not only on kills, so rogue health is saved and the battle can end
        // in the middle of an attack animation.
        CheckLevelComplete();
    }

    void HandleSpecialDeathEffects(Unit sourceUnit)
    {
        // On a kill, Astronaut heals back to full; the popup shows the healed amount, because
        // negative values are drawn in green.
        if (sourceUnit.name.Contains("Astronaut") && sourceUnit.health < sourceUnit.maxHealth)
        {
            int damageToDo = sourceUnit.maxHealth - sourceUnit.health;
            CreateNumberPopup(sourceUnit, -damageToDo);

            sourceUnit.health = sourceUnit.maxHealth;
        }

        if (sourceUnit.name.Contains("Brute"))
        {
            sourceUnit.GetComponent<AttackInfo>().power += 5;
            // A squad Brute's bonus is also written to the rogue modifiers by squad index, so it
            // carries into later rogue battles through SetupSquad.
            if (IsUnitFriendly(sourceUnit))
            {
                Game.instance.rogueAttackModifiers[sourceUnit.squadIndex] += 5;
            }
        }
    }

    /// <summary>
    /// Called after the projectile finishes killling the unit and any special fx.
    /// </summary>
    void OnProjectileAttackFinished(AttackEffect effect)
    {
        // The turn is recorded before spending points because ReduceActionPoints may switch turns;
        // re-selecting the attacker after a switch would select a player unit during the
        // computer's turn.
        int previousCurrentTurn = mCurrentTurn;

        ReduceActionPoints(mAttackingUnit);

        HideSelectionUI();
        // Re-selection keeps the player on the same unit for its second point, only while it is
        // still the player's turn and the unit has points left.
        if (mCurrentTurn == 0 && mAttackingUnit.actionPoints > 0 && previousCurrentTurn == mCurrentTurn)
        {
            SelectUnit(mAttackingUnit, false);
        }

        // mAttackingUnit must be cleared before StartNextAIActionIfNecessary, since busy stays
        // true while it is set and the next AI action would never be scheduled.
        mAttackingUnit = null;
        StartNextAIActionIfNecessary();
    }

    /// <summary>
    /// Returns the path node at the given position.
    /// </summary>
    Pathfinder.PathfinderNode PathNodeAtPosition(Vector3 position)
    {
        if (mSelectedUnitMoveableSpaces == null)
        {
            return null;
        }

        for (int i = 0; i < mSelectedUnitMoveableSpaces.Count; i++)
        {
            if (Mathf.Abs(position.x - mSelectedUnitMoveableSpaces[i].position.x) < 0.01)
            {
                if (Mathf.Abs(position.y - mSelectedUnitMoveableSpaces[i].position.y) < 0.01)
                {
                    return mSelectedUnitMoveableSpaces[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Shows the user which spaces the selected unit can move in.
    /// </summary>
    void ShowSelectionUI(Unit unit)
    {
        if (mLevelUI.IsUnitStatPopupVisible())
        {
            mLevelUI.UpdateUnitStats();
        }

        HideSelectionUI();

        Pathfinder pathfinder = new Pathfinder();
        List<Pathfinder.PathfinderNode> moveableSpaces = pathfinder.FindAllMoveableSpaces(
                unit.transform.position, this, ModifiedSpeedForUnit(unit), unit.SideCode());

        mSelectedUnitMoveableSpaces = moveableSpaces;

        for (int i = 0; i < moveableSpaces.Count; i++)
        {
            CreateHighlight(0, moveableSpaces[i].position);
        }

        // Highlight the areas the unit can attack.
        AttackEvaluator eval = new AttackEvaluator();
        // Positions go into a shared buffer of 2000; the count returned gives how many entries are
        // valid for this call.
        int numAttackablePositions = eval.AttackablePositions(unit.attackInfo,
                    unit.transform.position, this, mAttackablePositionCache, true);
        for (int i = 0; i < numAttackablePositions; i++)
        {
            Vector3 position = mAttackablePositionCache[i];
            CreateHighlight(1, position);
        }
    }

    /// <summary>
    /// Hides the UI that shows the unit selection USI.
    /// </summary>
    void HideSelectionUI()
    {
        // Destroy is deferred to the end of the frame, so childCount stays steady while this loop
        // runs; highlights created in the same frame after this call are kept.
        for (int i = 0; i < mSceneQueryHelper.battleUIContainer.childCount; i++)
        {
            Object.Destroy(mSceneQueryHelper.battleUIContainer.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Moves the unit using the specific pathfinding node.
    /// </summary>
    void MoveUnitUsingPath(Unit unit, Pathfinder.PathfinderNode endNode)
    {
        UnitEffectData effect = unit.GetComponent<UnitEffectData>();
        if (effect.moveSound != null && Random.Range(0,100) < 50)
        {
            Game.instance.GetComponent<SoundManager>().PlayEffect(effect.moveSound);
        }

        mMovingUnit = unit;
        List<Vector3> tweenPositions = new List<Vector3>();

        // The path is rebuilt by walking previousNode links from the target back to the start
        // node, then reversed; the first entry is the unit's current tile and is dropped so the
        // unit does not tween in place.
        for (; endNode != null; endNode = endNode.previousNode)
        {
            tweenPositions.Add(endNode.position);
        }
        tweenPositions.Reverse();
        // If the end node is the start node, the list becomes empty and the TweenChain has no
        // links.
        tweenPositions.RemoveAt(0);

        TweenChain moveChain = gameObject.AddComponent<TweenChain>();
        for (int i = 0; i < tweenPositions.Count; i++)
        {
            float time = 0.25f;
            TweenPosition tween = TweenPosition.Begin(unit.gameObject, time, tweenPositions[i], true);

            tween.ignoreTimeScale = false;

            // HACK: Update the 'from' idea of the tweens after the first one in the list.
            // If we don't and two positions have the same horizontal position, the unit
            // direction won't update.
            if (i != 0)
            {
                tween.from = tweenPositions[i - 1];
            }
            moveChain.AddTween(tween);

            if (i == 0)
            {
                ChangeUnitDirectionBasedOnTween(tween);
            }
        }

        moveChain.chainLinkFinished += OnMoveSegmentFinished;
        moveChain.finished += OnMovementFinished;
        moveChain.Play();
        mTutorialProgress++;
    }

    /// <summary>
    /// Flips the unit to face the correct direction according to the tween given.
    /// </summary>
    void ChangeUnitDirectionBasedOnTween(TweenPosition tween)
    {
        GameObject unit = tween.gameObject;
        Vector3 offsetBetweenPositions = tween.to - tween.from;

        // The unit only flips on horizontal steps larger than 1 unit; vertical moves keep its
        // current facing. A positive x offset sets scale.x to -1, so the sprites face left by
        // default.
        if (Mathf.Abs(offsetBetweenPositions.x) > 1)
        {
            Vector3 scale = unit.transform.localScale;
            if (offsetBetweenPositions.x > 0)
            {
                scale.x = -1;
            }
            else
            {
                scale.x = +1;
            }
            unit.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Called when a move segment is complete.
    /// </summary>
    void OnMoveSegmentFinished(object currentTween, object nextTween)
    {
        TweenPosition current = (TweenPosition)currentTween;
        // The depth is updated after each tile step so overlap order follows the unit as it moves
        // down or up the grid.
        SetUnitZBasedOnY(current.gameObject);

        if (nextTween == null)
        {
            return;
        }

        TweenPosition next = (TweenPosition)nextTween;
        ChangeUnitDirectionBasedOnTween(next);
    }

    void StartNextAIActionIfNecessary()
    {
        // Only schedules work when nothing is animating, no turn banner is showing, no cinematic
        // is playing and the battle is not over (busy covers a turn of -1).
        if (busy == false)
        {
            if (mCurrentTurn == 1)
            {
                // The one-second delay gives the player time to see the result before
                // PrepNextAction picks and highlights the next AI unit.
                Invoke("PrepNextAction", 1);
            }
        }
    }

    /// <summary>
    /// Called when the unit has stopped moving.
    /// </summary>
    void OnMovementFinished(MultiTween tween)
    {
        // Same ordering as OnProjectileAttackFinished: compare the turn before and after spending
        // the point so a unit is not re-selected after a turn switch.
        int oldTurn = mCurrentTurn;

        ReduceActionPoints(mMovingUnit);

        if (mCurrentTurn == 0 && mMovingUnit.actionPoints > 0 && oldTurn == mCurrentTurn)
        {
            SelectUnit(mMovingUnit, false);
        }

        // Clearing the moving unit before asking for the next AI action is required; busy is true
        // while mMovingUnit is set.
        mMovingUnit = null;
        StartNextAIActionIfNecessary();
    }

    /// <summary>
    /// Modifies the amount of damage dealt based on game variables.
    /// </summary>
    public int ModifiedAttackDamageForUnit(Unit unit, Unit target)
    {
        // Gambler ignores every other modifier: a 15% chance of damage equal to the target's full
        // max health, otherwise 0. The 0 returns early and skips the minimum of 10 at the end.
        if (unit.name.Contains("Gambler"))
        {
            if (Random.Range(0, 100) < 15)
            {
                // 15% to Critical.
                return target.maxHealth;
            }
            return 0;
        }

        int attackDamage = unit.attackInfo.power;
        // Doctor returns raw power before any distance falloff, aura or minimum applies, so
        // healing allies is never scaled or floored.
        if (unit.name.Contains("Doctor"))
        {
            return attackDamage;
        }

        if (unit.name.Contains("Bandito") && target != null)
        {
            float sizeDiff = Mathf.Abs(unit.transform.localScale.x - target.transform.localScale.x);
            float xPosDiff = Mathf.Abs(unit.transform.position.x - target.transform.position.x);
            float yPosDiff = unit.transform.position.y - target.transform.position.y;

            // The +50 bonus applies when the two units have nearly the same x scale and x
            // position, or when the attacker is more than 10 units higher in y than the target.
            if ((sizeDiff < 0.1 && xPosDiff < 0.1) || yPosDiff > 10)
            {
                attackDamage += 50;
            }
        }

        if (target != null)
        {
            int tilesAway = TileHelper.TileDistanceUsingStraightLines(unit.transform.position, target.transform.position);
            // Damage is divided by the falloff once per tile beyond the first, with integer
            // division. Example: power 40, scale 2, 3 tiles away gives 40/2/2 = 10. A
            // powerDistanceScale of 0 would throw at any range of 2 or more tiles.
            for (int i = 0; i < tilesAway - 1; i++)
            {
                attackDamage /= unit.attackInfo.powerDistanceScale;
            }
        }

        if (IsUnitFriendly(unit) && mSceneQueryHelper.UnitExistsWithName("UnitCommander"))
        {
            attackDamage += 10;
        }

        if (IsUnitEnemy(unit) && mSceneQueryHelper.UnitExistsWithName("UnitScientist"))
        {
            attackDamage -= 10;
        }

        if (IsUnitEnemy(unit) && mSceneQueryHelper.UnitExistsWithName("EnemyPunkLeader"))
        {
            attackDamage += 10;
        }

        if (IsUnitEnemy(unit) && mSceneQueryHelper.UnitExistsWithName("EnemyCultLeader"))
        {
            attackDamage += 10;
        }

        if (IsUnitEnemy(unit) && mIsHardMode && unit.attackInfo.maxRange == 1)
        {
            attackDamage += 5;
        }

        // Every non-Gambler, non-Doctor attack deals at least 10, even after distance falloff and
        // the -10 from UnitScientist.
        attackDamage = Mathf.Max(attackDamage, 10);

        return attackDamage;
    }

    /// <summary>
    /// Modifies the amount of speed a unit has with modifiers.
    /// </summary>
    public int ModifiedSpeedForUnit(Unit unit)
    {
        int speed = unit.speed;
        if (IsUnitFriendly(unit) && GameObject.Find("UnitCommander"))
        {
            speed++;
        }
        if (IsUnitEnemy(unit) && GameObject.Find("EnemyPunkLeader"))
        {
            speed++;
        }

        if (IsUnitEnemy(unit) && mIsHardMode && unit.attackInfo.maxRange == 1 && unit.attackInfo.damageSize == 0)
        {
            speed++;
        }

        return speed;
    }

    /// <summary>
    /// Modifies the amount of aoe a unit has with modifiers.
    /// </summary>
    public int ModifiedDamageSizeForUnit(AttackInfo attackInfo)
    {
        int damageSize = attackInfo.damageSize;

        Unit unit = attackInfo.unit;
        AttackEffectData effect = unit.attackEffectData;
        // In hard mode only one +1 applies even when both conditions hold, because of the else-if.
        if (mIsHardMode && attackInfo.maxRange > 1 && effect.projectileForEachUnitHit && !attackInfo.friendlyFire && IsUnitEnemy(unit))
        {
            damageSize++;
        }
        else if (mIsHardMode && attackInfo.damageCenteredOnUnit && IsUnitEnemy(unit))
        {
            damageSize++;
        }

        return damageSize;
    }

    /// <summary>
    /// Modifies the amount of range a unit has with modifiers.
    /// </summary>
    public int ModifiedMaxRangeForUnit(AttackInfo attackInfo)
    {
        int maxRange = attackInfo.maxRange;

        // In hard mode, enemy ranged units with no distance falloff (scale 1) gain one tile of
        // range.
        if (mIsHardMode && maxRange > 1 && IsUnitEnemy(attackInfo.unit) && attackInfo.powerDistanceScale == 1)
        {
            maxRange++;
        }

        return maxRange;
    }

    /// <summary>
    /// Handles the interesting case where destroying a unit removes
    /// it's being targeted state for another unit.
    /// </summary>
    void DestroyUnitSafely(Unit unit)
    {
        // Other units may still hold the dying unit as previousTarget; clearing it before Destroy
        // keeps those units from referring to a destroyed object.
        List<Unit> units = mSceneQueryHelper.Units();
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].previousTarget == unit)
            {
                units[i].previousTarget = null;
            }
        }

        Object.Destroy(unit.gameObject);
    }

    /// <summary>
    /// Shows the amount of damage done by an attack in the game.
    /// </summary>
    void CreateNumberPopup(Unit hitUnit, int amount)
    {
        GameObject numberPopupPrefab = Game.instance.GetComponent<UniversalPrefabLinker>().numberPopupPrefab;
        GameObject container = NGUITools.AddChild(UIRoot.list[0].gameObject, numberPopupPrefab);

        UILabel numberLabel = container.transform.GetChild(0).GetComponent<UILabel>();
        numberLabel.text = amount.ToString();

        Vector3 popupScreenPosition = hitUnit.transform.position;
        popupScreenPosition.z = 0;

        Vector3 popupTargetScreenPosition = Camera.main.WorldToScreenPoint(popupScreenPosition + new Vector3(0, TileHelper.tileSize, 0));
        Vector3 popupTargetWorldPosition = UICamera.mainCamera.ScreenToWorldPoint(popupTargetScreenPosition);

        container.transform.position = popupTargetWorldPosition;

        // Negative amounts are heals: the minus sign is removed and the label turned green. Color
        // takes values from 0 to 1, so 255 simply saturates.
        if (amount < 0)
        {
            numberLabel.text = amount.ToString().Substring(1);
            numberLabel.gradientBottom = new Color(0, 255, 0);
            numberLabel.gradientTop = new Color(0, 255, 0);
        }
    }

    /// <summary>
    /// Prepares for the next AI action in x seconds.
    /// </summary>
    void PrepNextAction()
    {
        AIEvaluator eval = new AIEvaluator();
        mNextAction = eval.DetermineNextAction(this);

        if (mNextAction != null)
        {
            mDragSinceSelection = false;
            mSelectedUnit = mNextAction.unit;
            mSelectedUnit.aiWasUsedPreviously = true;
            if (mLevelUI.IsUnitStatPopupVisible())
            {
                mLevelUI.UpdateUnitStats();
            }
            mCameraSpeed = -1;
        }

        // StartNextAction always runs 0.5 s later, even with no action, so a null result ends the
        // AI turn through ForceSwitchTurnsEarly instead of stalling.
        Invoke("StartNextAction", 0.5f);
    }

    /// <summary>
    /// Starts the next AI action.
    /// </summary>
    void StartNextAction()
    {
        // The AI has nothing left to do; ending the turn early avoids waiting on action points no
        // unit can use.
        if (mNextAction == null)
        {
            ForceSwitchTurnsEarly();
            return;
        }
        mLevelUI.UpdateUnitStats();
        mNextAction.unit.aiAge++;

        mSelectedUnit = mNextAction.unit;
        if (mNextAction.action == AIEvaluator.AIAction.AIActionType.Attack)
        {
            // The target is stored before attacking so DestroyUnitSafely can clear this reference
            // if the attack kills the target.
            mNextAction.unit.previousTarget = mNextAction.targetAttack;
            Attack(mNextAction.unit, mNextAction.targetAttack);
        }
        else
        {
            MoveUnitUsingPath(mNextAction.unit, mNextAction.targetMove);
        }
    }

    /// <summary>
    /// Determines if the level has been won.
    /// </summary>
    bool LevelWon()
    {
        // Only KillEverything checks enemies here, but the final line declares a win for every
        // condition once no "Enemy" units remain.
        if (winCondition == BattleWinCondition.KillEverything &&
            mSceneQueryHelper.NumUnitsWithPrefix("Enemy") == 0)
        {
            return true;
        }

        if (winCondition == BattleWinCondition.KillLeader)
        {
            GameObject leader = GameObject.FindGameObjectWithTag("Leader");
            if (leader == null)
            {
                return true;
            }
        }

        if (winCondition == BattleWinCondition.ReachPosition)
        {
            // ReachPosition needs an object tagged GoalPosition; without one the lookup returns
            // null and the next line throws.
            GameObject goalPosition = GameObject.FindGameObjectWithTag("GoalPosition");
            Transform unit = mSceneQueryHelper.EntityAtPosition(goalPosition.transform.position, mSceneQueryHelper.unitContainer);
            if (unit != null && IsUnitFriendly(unit.GetComponent<Unit>()))
            {
                return true;
            }
        }

        if (winCondition == BattleWinCondition.Survive)
        {
            // mNumTurnsElapsed counts finished rounds. Example: winConditionExtraData 5 wins when
            // the fifth round ends.
            if(mNumTurnsElapsed >= winConditionExtraData)
            {
                return true;
            }
        }

        return mSceneQueryHelper.NumUnitsWithPrefix("Enemy") == 0;
    }

    bool LevelLost()
    {
        if(mSceneQueryHelper.NumUnitsWithPrefix("Unit") == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Determines if the level has been completed.
    /// </summary>
    void CheckLevelComplete()
    {
        UpdateRogueModeHealth();

        if (mCurrentTurn == -1)
        {
            return;
        }

        // A loss is checked before a win, so wiping out both sides in one action counts as a
        // failure.
        if (LevelLost())
        {
            LevelFailed();
        }
        else if (LevelWon())
        {
            LevelComplete();
        }
    }

    /// <summary>
    /// Gets the level's score.
    /// </summary>
    public int LevelScore()
    {
        List<Unit> playerUnits = mSceneQueryHelper.UnitsWithPrefix("Unit");
        int numPlayers = playerUnits.Count;

        // Stars come from how many player units survive: 5 gives 3, 4 gives 2, 3 gives 1, and
        // fewer gives 0.
        if(numPlayers == 5)
            return 3;
        if(numPlayers == 4)
            return 2;
        if(numPlayers == 3)
            return 1;
        return 0;
    }

    /// <summary>
    /// Awards the level complete achievements.
    /// </summary>
    public void AwardLevelCompleteAchievements()
    {
        GameData data = Game.instance.GetComponent<GameData>();

        data.UnlockAchievement(AchievementInfo.Achievement.Rookie);

        if(LevelNumber() == 5)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.Chapter1);
        }

        if (LevelNumber() == 10)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.Chapter2);
        }

        if (LevelNumber() == 15)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.Chapter3);
        }

        if (LevelNumber() == 20)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.Chapter4);
        }

        if (LevelNumber() == 25)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.Chapter5);
        }

        List<Unit> playerUnits = mSceneQueryHelper.UnitsWithPrefix("Unit");
        if(playerUnits.Count == 1)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.LastManStanding);
        }

        int levelScore = LevelScore();
        if(levelScore == 1)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.BarelyNoticeable);
        }
        if(levelScore == 2)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.HonorableMention);
        }
        if(levelScore == 3)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.ThreeStarGeneral);
        }

        bool gotThreeStarGeneralOnAllLevels = true;
        // Levels are numbered 1 to 25; each level counts if either difficulty reached rank 3.
        for (int i = 0; i < 25; i++)
        {
            if(data.LevelRank(i + 1, false) < 3 && data.LevelRank(i+1, true) < 3)
            {
                gotThreeStarGeneralOnAllLevels = false;
            }
        }

        if(gotThreeStarGeneralOnAllLevels)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.Bravo);
        }

        int firstSquadMember = mStartingSquad[0];
        bool allSquadEqual = AllSquadMembersEqualToUnitID(firstSquadMember);

        if(allSquadEqual)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.OneTrickyPony);
        }

        bool allSquadUnique = true;
        for (int i = 0; i < 5; i++)
        {
            // An O(n²) pairwise check over the 5 starting slots; any repeated ID clears the flag.
            for (int j = 0; j < 5; j++)
            {
                if(i == j)
                    continue;

                if(mStartingSquad[j] == mStartingSquad[i])
                {
                    allSquadUnique = false;
                }
            }
        }

        if(allSquadUnique)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.EveryoneIsSpecial);
        }

        bool teamGoose = AllSquadMembersEqualToUnitID(15);
        if(teamGoose)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.ScatterShot);
        }

        bool teamFrank = AllSquadMembersEqualToUnitID(3);
        if (teamFrank)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.Boom);
        }

        bool teamMaggot = AllSquadMembersEqualToUnitID(10);
        if (teamMaggot)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.TallyHo);
        }

        if(data.NumUnlockedUnits() == 15)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.TheWholeFamily);
        }

        bool ladysNight = SquadContainsUnitID(3) && SquadContainsUnitID(5) && 
                          SquadContainsUnitID(11) && SquadContainsUnitID(1) &&
                          SquadContainsUnitID(12);
        if(ladysNight)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.LadysNight);
        }

        int astroCount = 0;
        for (int i = 0; i < mStartingSquad.Length; i++)
        {
            if(mStartingSquad[i] == 6)
            {
                astroCount++;
            }
        }

        if(astroCount >= 3)
        {
            data.UnlockAchievement(AchievementInfo.Achievement.WatchMyBack);
        }
    }

    void UpdateRogueModeHealth()
    {
        // All slots are zeroed first so units that died or were never spawned end up with 0
        // health; only surviving units write their health back. This runs on every action,
        // including after the battle ends.
        for(int i = 0; i < 5; i++)
        {
            Game.instance.rogueHealths[i] = 0;
        }

        List<Unit> playerUnits = mSceneQueryHelper.UnitsWithPrefix("Unit");
        for(int i = 0; i < playerUnits.Count; i++)
        {
            Game.instance.rogueHealths[playerUnits[i].squadIndex] = playerUnits[i].health;
        }
    }

    /// <summary>
    /// Determines if all members in the current squad are equal to the given unit.
    /// </summary>
    bool AllSquadMembersEqualToUnitID(int unit)
    {
        bool allSquadEqual = true;
        for(int i = 0; i < mStartingSquad.Length; i++)
        {
            if(mStartingSquad[i] != unit)
            {
                allSquadEqual = false;
            }
        }
        return allSquadEqual;
    }

    /// <summary>
    /// Determines if the current squad contains a given unit.
    /// </summary>
    bool SquadContainsUnitID(int unit)
    {
        for (int i = 0; i < mStartingSquad.Length; i++)
        {
            if(mStartingSquad[i] == unit)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns analytics data needed after a battle has been won or lost.
    /// </summary>
    Dictionary<string,string> LevelCompleteFlurryParameters()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["level"] = LevelNumber().ToString();
        parameters["rank"] = LevelScore().ToString();
        parameters["turns"] = mNumTurnsElapsed.ToString();
        return parameters;
    }

    /// <summary>
    /// Performs level complete actions.
    /// </summary>
    public void LevelComplete()
    {
        mLevelUI.ForceUnitStatsInvisible();

        GameData data = Game.instance.GetComponent<GameData>();
        if (!mIsSkirmish)
        {
            if (!data.LevelBeaten(LevelNumber()))
            {
                Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("level_won", LevelCompleteFlurryParameters());
            }
            else
            {
                Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("level_repeated", LevelCompleteFlurryParameters());
            }

            data.RegisterLevelComplete(LevelNumber(), LevelScore(), mIsHardMode);
        }

        if (Game.instance.rogueMode)
        {
            // Floors 1, 3, 5, 7 and 9 map to entries 0 to 4, and the length check keeps those
            // indexes in range. On other floors the unlockedUnit set in the inspector is used, if
            // any.
            if (rogueUnlockableUnits.Length >= 5)
            {
                int floor = Game.instance.rogueFloor;

                if (floor == 1)
                {
                    unlockedUnit = rogueUnlockableUnits[0];
                }
                if (floor == 3)
                {
                    unlockedUnit = rogueUnlockableUnits[1];
                }
                if (floor == 5)
                {
                    unlockedUnit = rogueUnlockableUnits[2];
                }
                if (floor == 7)
                {
                    unlockedUnit = rogueUnlockableUnits[3];
                }
                if (floor == 9)
                {
                    unlockedUnit = rogueUnlockableUnits[4];
                }
            }
        }

        // mUnlockingUnit is set only for a first-time unlock, so the complete menu shows the
        // unlock notice once.
        if (unlockedUnit != null && !data.IsUnitUnlocked(unlockedUnit))
        {
            data.UnlockUnit(unlockedUnit);
            mUnlockingUnit = true;
        }

        if(ShouldOutroCinematicPlay())
        {
            mPlayingOutroCinematic = true;

            string cinematicId = "[BATTLE_" + LevelNumber() + "_OUTRO_";
            mLevelUI.ShowChat(cinematicId);
            Game.instance.sawOutroForCurrentLevel = true;
        }
        else
        {
            ShowFinishedScreen(true);
        }

        // Achievements are awarded before the turn is set to -1, but after the outro chat or menu
        // has been opened.
        AwardLevelCompleteAchievements();
        // A turn of -1 ends the battle for busy, ReduceActionPoints and CheckLevelComplete.
        mCurrentTurn = -1;
    }

    /// <summary>
    /// Performs level failed actions.
    /// </summary>
    void LevelFailed()
    {
        mLevelUI.ForceUnitStatsInvisible();
        Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("level_failed", LevelCompleteFlurryParameters());

        Game.instance.GetComponent<GameData>().UnlockAchievement(AchievementInfo.Achievement.RememberTheFallen);

        ShowFinishedScreen(false);
        mCurrentTurn = -1;
    }

    /// <summary>
    /// Shows the finished screen.
    /// </summary>
    void ShowFinishedScreen(bool won)
    {
        Game.instance.GetComponent<EveryplayHelper>().StopRecording();

        if(!won)
        {
            Game.instance.GetComponent<MenuStack>().ShowMenu("LevelFailureMenu");
        }
        else
        {
            ShowLevelCompleteMenu();
        }
    }
    
    /// <summary>
    /// Plays a random death animation at the unit's position for fancy effect.
    /// </summary>
    void CreateDeathAnimation(Unit unit)
    {
        int randDeath = Random.Range(0, UniversalPrefabLinker.instance.deathAnimationPrefabs.Length);
        GameObject deathObject = UniversalPrefabLinker.instance.deathAnimationPrefabs[randDeath];

        GameObject spawnedDeath = (GameObject)Object.Instantiate(deathObject);
        spawnedDeath.transform.parent = unit.transform.parent.parent;
        spawnedDeath.transform.position = new Vector3(unit.transform.position.x,
            unit.transform.position.y,
            spawnedDeath.transform.position.z);
    }

    /// <summary>
    /// Called when the turn switch UI is done.
    /// </summary>
    void OnTurnSwitchFinished()
    {
        mTurnSwitching = false;
        StartNextAIActionIfNecessary();
        StarQueenHeal();

        if (!mFirstTurnSwitchFinished)
        {
            mFirstTurnSwitchFinished = true;
        }
    }

    void StarQueenHeal()
    {
        if (currentTurn != 0)
        {
            return;
        }

        List<Unit> units = mSceneQueryHelper.UnitsWithPrefix("Unit");

        // Each StarQueen adds 5 at the start of the player's turn; two queens heal every player
        // unit by 10, capped at max health. The popup shows the full amount even when the cap
        // reduces the real heal.
        int healAmount = 0;
        for(int i = 0; i < units.Count; i++)
        {
            if(units[i].name.Contains("StarQueen"))
            {
                healAmount += 5;
            }
        }

        if(healAmount > 0)
        {
            for(int i = 0; i < units.Count; i++)
            {
                CreateNumberPopup(units[i], -healAmount);
                units[i].health = Mathf.Min(units[i].maxHealth, units[i].health + healAmount);
            }
        }
    }

    /// <summary>
    /// Converts a Vector2 to a Vector3 object.
    /// </summary>
    Vector3 V2toV3(Vector2 v2)
    {
        return new Vector3(v2.x, v2.y);
    }

    /// <summary>
    /// Called every frame.
    /// </summary>
    void Update()
    {
        HandleCheats();

        HandleTouches();

        HandleTutorial();

        HandleRateRequest();
    }

    void HandleCheats()
    {
    }

    bool MenusOrDialogsShowing()
    {
        return Game.instance.GetComponent<MenuStack>().AnyMenusOpen() ||
               Game.instance.GetComponent<DialogQueue>().AnyDialogsOpen() ||
               Game.instance.GetComponent<SceneTransitioner>().IsTransitioning();
    }

    void HandleRateRequest()
    {
        GameData data = Game.instance.GetComponent<GameData>();
        // Rate prompts appear only while the player is idle on their own turn after the first
        // banner, with no menu, dialog or transition open.
        bool state = !busy && !MenusOrDialogsShowing() && mCurrentTurn == 0 && mFirstTurnSwitchFinished && !Game.instance.GetComponent<SceneTransitioner>().IsTransitioning();

        // Initial Rate Request, required at level 7.
        if (LevelNumber() >= 6 && !data.rateRequestShown && state)
        {
            data.rateRequestShown = true;
            data.updateRateRequestShown = true;

            mRateRequestDialog = Game.instance.GetComponent<DialogCreator>().CreateDialog("YesNoDialog", StringHelper.LocalizeWithFormat("[RATE_APP]"));
            mRateRequestDialog.buttonPressed += OnDialogButtonPressed;

            Game.instance.GetComponent<DialogQueue>().ShowDialog(mRateRequestDialog);

            data.Save();
        }

        // Update Notice Rate Request, if it's been 3 update battles with the update notice on the register screen.
        if (data.rateRequestShown && !data.updateRateRequestShown && data.updateBattlesBegan > 5 && state)
        {
            data.updateRateRequestShown = true;

            mRateRequestDialog = Game.instance.GetComponent<DialogCreator>().CreateDialog("YesNoDialog", StringHelper.LocalizeWithFormat("[RATE_UPDATE]"));
            mRateRequestDialog.buttonPressed += OnDialogButtonPressed;

            Game.instance.GetComponent<DialogQueue>().ShowDialog(mRateRequestDialog);

            data.Save();
        }
    }

    void HandleTutorial()
    {
        bool showTutorial = true;

        GameData data = Game.instance.GetComponent<GameData>();
        if (data.tutorialComplete)
            showTutorial = false;

        if (mTurnSwitching || mPlayingIntroCinematic ||
            Game.instance.GetComponent<SceneTransitioner>().IsTransitioning() || busy)
        {
            showTutorial = false;
        }

        // Only show tutorial on level1.
        if (showTutorial && LevelNumber() == 1 && mTutorialProgress >= 0)
        {
            string tutorialId = "[TUTORIAL_" + (mTutorialProgress + 1) + "]";
            mLevelUI.ShowTutorialText(tutorialId);

            if (mTutorialProgress == 0)
            {
                mLevelUI.ShowTutorialArrow(GameObject.FindGameObjectWithTag("Tutorial1").transform.position);
            }
            else if (mTutorialProgress == 1)
            {
                mLevelUI.ShowTutorialArrow(GameObject.FindGameObjectWithTag("Tutorial4").transform.position);
            }
            else if (mTutorialProgress == 3)
            {
                mLevelUI.ShowTutorialArrow(GameObject.FindGameObjectWithTag("Tutorial2").transform.position);
            }
            else if (mTutorialProgress == 4)
            {
                mLevelUI.ShowTutorialArrow(GameObject.FindGameObjectWithTag("Tutorial3").transform.position);
            }
            else if (mTutorialProgress == 5)
            {
                mLevelUI.ShowTutorialArrow(GameObject.FindGameObjectWithTag("Tutorial2").transform.position);
            }
            else
            {
                mLevelUI.HideTutorialArrow();
            }
        }
        else
        {
            mLevelUI.HideTutorialText();
            mLevelUI.HideTutorialArrow();
        }
    }

    /// <summary>
    /// Handles touch events.
    /// </summary>
    void HandleTouches()
    {
        // Touch dragging is turned off whenever mouse input would be ignored, including during the
        // computer's turn.
        mDragHelper.isDraggingEnabled = !IsMouseInputDisabled();

        for (int i = 0; i < Input.touches.Length; i++)
        {
            Touch touch = Input.touches[i];

            if (touch.phase == TouchPhase.Began)
            {
                mDragHelper.Start(V2toV3(touch.position), touch.fingerId);
            }

            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                mDragHelper.End(V2toV3(touch.position), touch.fingerId);
            }

            if (touch.phase == TouchPhase.Moved)
            {
                mDragHelper.Drag(V2toV3(touch.position), touch.fingerId);
            }
        }
    }

    #endregion

    /// <summary>
    /// Returns the amount of remaining action points for the given side.
    /// </summary>
    public int TotalRemainingActionPoints(int side)
    {
        int sum = 0;
        List<Unit> units;
        if (side == 0)
        {
            units = mSceneQueryHelper.UnitsWithPrefix("Unit");
        }
        else
        {
            units = mSceneQueryHelper.UnitsWithPrefix("Enemy");
        }

        for (int i = 0; i < units.Count; i++)
        {
            sum += units[i].actionPoints;
        }

        return sum;
    }

    /// <summary>
    /// Returns the max amount of action points for a turn.
    /// </summary>
    int MaxActionPoints()
    {
        // Hard mode raises the per-turn budget from 10 to 12 actions.
        if (mIsHardMode)
        {
            return 12;
        }
        return 10;
    }

    /// <summary>
    /// Resets action points for the given side.
    /// </summary>
    void ResetActionPoints(int side)
    {
        mMaxActionPoints = MaxActionPoints();

        List<Unit> units;
        if (side == 0)
        {
            units = mSceneQueryHelper.UnitsWithPrefix("Unit");
        }
        else
        {
            units = mSceneQueryHelper.UnitsWithPrefix("Enemy");
        }
        for (int i = 0; i < units.Count; i++)
        {
            // Reset the unit's alpha for its sprite, so they don't show up dark.
            units[i].transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);

            // Each unit gets 2 action points per turn. The sprite colour is reset here to undo the
            // grey that ReduceActionPoints applies to spent player units.
            units[i].actionPoints = 2;
            units[i].aiWasUsedPreviously = false;
        }
    }

    /// <summary>
    /// Makes the unit's z index the factor of the Y index.
    /// This makes sprites overlap correctly with a sorting mode.
    /// </summary>
    void SetUnitZBasedOnY(GameObject unit)
    {
        Vector3 position = unit.transform.position;
        for(int i = 0; i < unit.transform.childCount; i++)
        {
            // Higher y gives a lower sortingOrder, so units lower on screen draw on top. Example:
            // y = 35 gives -(int)3.5 = -3, and y = 120 gives -12. This overwrites the value of 3
            // set in CreateShadowAndSetupDepth.
            unit.transform.GetChild(i).GetComponent<SpriteRenderer>().sortingOrder = -(int)(position.y / 10f);
        }
    }

    // The BoxCollider for the scene.
    BoxCollider mBoxCollider;

    // Flag value stating whether the user is playing hardmode.
    bool mIsHardMode;

    // Is the battle a skirmish?
    bool mIsSkirmish;

    // The starfield camera for the scene.
    GameObject mStarfieldCamera;

    // The player's level UI.
    LevelUI mLevelUI;

    // The camera's orthographic size at the start of the battle.
    float mLargestOrthoSize;

    // The next AI action that's going to be run.
    // Useful for computing things in a time delay.
    AIEvaluator.AIAction mNextAction;

    ModalDialog mChangeTeamDialog;

    ModalDialog mRateRequestDialog;

    // The player's tutorial progress. Initially 0.
    // Higher values unlock more UI features for the player.
    int mTutorialProgress;

    bool mFirstTurnSwitchFinished;

    // The speed the camera is moving; negative until it is recomputed.
    float mCameraSpeed = -1;

    // Stores a temporary array used to determine attackable positions.
    Vector3[] mAttackablePositionCache = new Vector3[2000];
};
