/*
 * Drives the victory screen shown after a battle. On Start it sizes the header, plays the win
 * sound, picks which share panels to show, reads the score and level (with fallbacks when there is
 * no BattleManager), animates one gem per point scored and subscribes to the share-service events
 * that OnDestroy later removes. The button handlers move on, replay or leave; the share handlers
 * post to Facebook, Twitter or Everyplay. Any successful share path ends in UnlockSocialReward,
 * which grants unitToUnlockOnShare. Update keeps a sprite jumping at random intervals.
 */
using UnityEngine;

public class LevelCompleteMenu : MonoBehaviour
{
    /// <summary>
    /// Backing field for unlockedUnit; stays null unless something assigns the property.
    /// </summary>
    Unit mUnlockedUnit;
    public UILabel unlockedUnitNameLabel;
    public UILabel unlockedUnitDescLabel;
    public UI2DSprite unlockedUnitSprite;
    public UIPanel basicLayout;
    public UIPanel unitUnlockedLayout;
    public GameObject gem1;
    public GameObject gem2;
    public GameObject gem3;
    public Unit unitToUnlockOnShare;
    /// <summary>
    /// True only between a login this menu started and the login result, so results from logins
    /// started elsewhere are ignored.
    /// </summary>
    bool mWaitingForFacebookLogin; 
    public UISprite headerBackground;
    int mLevelScore;
    int mLevelNumber;
    public UIPanel headerContainer;
    public UIPanel backgroundContainer;
    public UIPanel shareContainer;
    public UIPanel basicButtonContainer;
    public UIPanel gemContainer;
    public UILabel headerLabel;
    public GameObject shareAnchor; 
    public GameObject shareSpecialContainer; 
    public GameObject shareSocialContainer;
    public GameObject shareSocialAndroidContainer; 
    public GameObject shareSocialAndroidNoEveryplayContainer; 

    public UI2DSprite leftSprite; 
    public UI2DSprite rightSprite;
 
    public Sprite hardGem;

    public UILabel nextLevelLabel;
    public GameObject replayButton;
    public GameObject addToSquadButton;

    public Unit unlockedUnit
    {
        get { return mUnlockedUnit; }
        // Assigning null only clears the field and leaves the layouts as they are; any other unit
        // fills the labels and swaps the basic layout for the unlocked-unit layout.
        set
        {
            mUnlockedUnit = value;
            if (mUnlockedUnit == null) { return; }
            unlockedUnitNameLabel.text = mUnlockedUnit.friendlyName;
            unlockedUnitDescLabel.text = mUnlockedUnit.description;
            // Needs the unit's first child to carry a SpriteRenderer, or this throws.
            unlockedUnitSprite.sprite2D = mUnlockedUnit.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;

            basicLayout.gameObject.SetActive(false);
            unitUnlockedLayout.gameObject.SetActive(true);

        }
    }

    /// <summary>
    /// Picks the share panels from the current game state.
    /// </summary>
    private void DetermineShareContainer()
    {
        // The special share panel stays visible only while the Ballistae unit is still locked.
        shareSpecialContainer.SetActive(!Game.instance.GetComponent<GameData>().IsUnitUnlocked(Unit.types.Ballistae));
        
        shareSocialContainer.SetActive(false);

        // Exactly one of the two Android panels ends up active, chosen by whether recording is
        // possible.
        if (Game.instance.GetComponent<EveryplayHelper>().CanRecord())
        {
            shareSocialAndroidContainer.SetActive(true);
            shareSocialAndroidNoEveryplayContainer.SetActive(false);
        }
        else
        {
            shareSocialAndroidContainer.SetActive(false);
            shareSocialAndroidNoEveryplayContainer.SetActive(true);
        }
    }

    void Start()
    {
        // Fix header being missing on ipad.
        float aspectRatio = (float)Screen.width / (float)Screen.height;
        // The header width follows the screen's aspect ratio: with a maximumHeight of 640 on a
        // 16:9 screen, 640 × 1.778 ≈ 1137.8, plus 50 gives 1187 after truncation.
        float containerWidth = UIRoot.list[0].maximumHeight * aspectRatio;
        headerBackground.width = (int)(containerWidth + 50.0f);

        Game.instance.GetComponent<SoundManager>().PlayEffect("win");

        DetermineShareContainer();

        // Without a BattleManager (for example when the scene is opened directly) the menu behaves
        // as a perfect score on level 1.
        if (BattleManager.instance != null)
        {
            mLevelScore = BattleManager.instance.LevelScore();
            mLevelNumber = BattleManager.instance.LevelNumber();
        }
        else
        {
            mLevelScore = 3;
            mLevelNumber = 1;
        }
        int levelScore = mLevelScore;
        // In hard mode all three gems get the hard sprite, including ones that were not earned.
        if (BattleManager.instance != null && BattleManager.instance.isHardMode)
        {
            gem1.GetComponent<UI2DSprite>().sprite2D = hardGem;
            gem2.GetComponent<UI2DSprite>().sprite2D = hardGem;
            gem3.GetComponent<UI2DSprite>().sprite2D = hardGem;
        }
        // One gem animates per point: a score of 2 animates gem1 and gem2, and a score of 0
        // animates none.
        if (levelScore >= 1) { EnableAnimations(gem1); }
        if (levelScore >= 2) { EnableAnimations(gem2); }
        if (levelScore >= 3) { EnableAnimations(gem3); }

        if (Game.instance.rogueMode)
        {
            nextLevelLabel.text = "Next Floor";
        }
        else if (BattleManager.instance != null && BattleManager.instance.isSkirmish)
        {
            nextLevelLabel.text = "New Skirmish";
        }

        // Replay and add-to-squad are unavailable in rogue mode.
        if (Game.instance.rogueMode)
        {
            replayButton.SetActive(false);
            addToSquadButton.SetActive(false);
        }

        // Every handler added here is removed in OnDestroy; removing a new delegate works because
        // delegates compare equal by target and method.
        FacebookService.instance.loginSucceeded += new FacebookService.FacebookLoginSucceeded(OnFacebookLoginSucceeded); 
        FacebookService.instance.loginFailed += new FacebookService.FacebookLoginFailed(OnFacebookLoginFailed); 
        Game.instance.GetComponent<TwitterInterface>().tweetSucceeded += new TwitterInterface.TwitterInterfaceTweetSucceeded(OnTweetSucceeded);
        Game.instance.GetComponent<TwitterInterface>().tweetFailed += new TwitterInterface.TwitterInterfaceTweetFailed(OnTweetFailed);

        // Starting an Everyplay upload counts as sharing and grants the reward through
        // OnUploadStarted.
        Everyplay.UploadDidStart += OnUploadStarted;
        
    }

    void OnUploadStarted(int videoId) 
    {
        UnlockSocialReward();
    }

    /// <summary>
    /// Unsubscribing matters because the services outlive this menu and would otherwise call into a
    /// destroyed object.
    /// </summary>
    void OnDestroy()
    {
        Game.instance.GetComponent<TwitterInterface>().tweetSucceeded -= new TwitterInterface.TwitterInterfaceTweetSucceeded(OnTweetSucceeded);
        Game.instance.GetComponent<TwitterInterface>().tweetFailed -= new TwitterInterface.TwitterInterfaceTweetFailed(OnTweetFailed);
        FacebookService.instance.loginSucceeded -= new FacebookService.FacebookLoginSucceeded(OnFacebookLoginSucceeded); 
        FacebookService.instance.loginFailed -= new FacebookService.FacebookLoginFailed(OnFacebookLoginFailed); 

        Everyplay.UploadDidStart -= OnUploadStarted;
    }

    /// <summary>
    /// Restarts every tweener on the object by enabling it.
    /// </summary>
    void EnableAnimations(GameObject obj)
    {
        UITweener [] tweeners = obj.GetComponents<UITweener>();
        for (int i = 0; i < tweeners.Length; ++i)
        {
            tweeners[i].enabled = true;
        }
    }

    public void OnNextLevelPressed()
    {
        // Both flags are cleared so the next battle shows its intro and outro again.
        Game.instance.sawIntroForCurrentLevel = false;
        Game.instance.sawOutroForCurrentLevel = false;

        if (Game.instance.rogueMode)
        {
            Game.instance.EnterBattle(32);
        }
        else if (BattleManager.instance.isSkirmish)
        {
            Game.instance.EnterBattle(27);
        }
        else
        {
            // The scene name must be "Battle" followed only by digits: "Battle12" becomes 12 and
            // the next battle is 13, while any other text makes int.Parse throw.
            int curLevel = int.Parse(Application.loadedLevelName.Replace("Battle", string.Empty));
            int nextLevel = curLevel + 1;
            Game.instance.EnterBattle(nextLevel);
        }
    }

    public void OnReplayPressed()
    {
        // A scene not named with "Battle" is replayed with battle 31.
        if (Application.loadedLevelName.Contains("Battle"))
        {
            int curLevel = int.Parse(Application.loadedLevelName.Replace("Battle", string.Empty));
            Game.instance.EnterBattle(curLevel);
        }
        else
        {
            Game.instance.EnterBattle(31);
        }
    }

    public void OnLobbyPressed()
    {
        Game.instance.GetComponent<SceneTransitioner>().Transition("Lobby");
    }

    public void OnSquadSelectionPressed()
    {
        GameObject squadSelectionMenu = Game.instance.GetComponent<MenuStack>().ShowMenu("SquadSelectionMenu", 0.0f);
        squadSelectionMenu.GetComponent<SquadSelectionMenu>().HideCloseButton();
    }

    /// <summary>
    /// Logged in: the feed dialog opens at once. Otherwise one login is started and
    /// OnFacebookLoginSucceeded opens the dialog; repeated presses while waiting do not start
    /// another login.
    /// </summary>
    public void OnShareFacebookPressed()
    {     
            if (FacebookService.instance.IsLoggedIn()) {
                ShowFacebookFeedRequest();
            }
            else if (!mWaitingForFacebookLogin) {
                mWaitingForFacebookLogin = true;
                FacebookService.instance.Login();
            }

        // The analytics event is logged on every press, whatever the login state.
        Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("share_facebook");
    }

    /// <summary>
    /// Builds a localization key from the mode and the outcome. A successful skirmish gives
    /// "[TWEET_SKIRMISH]", then "[TWEET_SKIRMISH_ANDROID]"; a failed normal level gives
    /// "[TWEET_FAIL_ANDROID]". Outside rogue mode BattleManager.instance must exist.
    /// </summary>
    public static string TwitterKey(bool success)
    {
        string key = "[TWEET_{succ}]";
        if (Game.instance.rogueMode)
        {
            key = "[TWEET_{succ}_GAUNTLET]";
        }
        else if (BattleManager.instance.isSkirmish)
        {
            key = "[TWEET_{succ}_SKIRMISH]";
        }

        if (success)
        {
            key = key.Replace("_{succ}", string.Empty);
        }
        else
        {
            key = key.Replace("_{succ}", "_FAIL");
        }

        // Every closing bracket gets the Android suffix; the key holds only one bracket, at its
        // end.
        key = key.Replace("]", "_ANDROID]");

        return key;

    }

    /// <summary>
    /// Works like TwitterKey but adds no platform suffix, so a successful gauntlet gives
    /// "[FACEBOOK_GAUNTLET]".
    /// </summary>
    public static string FacebookKey(bool success)
    {
        string key = "[FACEBOOK_{succ}]";
        if (Game.instance.rogueMode)
        {
            key = "[FACEBOOK_{succ}_GAUNTLET]";
        }
        else if (BattleManager.instance.isSkirmish)
        {
            key = "[FACEBOOK_{succ}_SKIRMISH]";
        }

        if (success)
        {
            key = key.Replace("_{succ}", string.Empty);
        }
        else
        {
            key = key.Replace("_{succ}", "_FAIL");
        }
        return key;
    }

    /// <summary>
    /// Fills the level slot of the share text: the floor in rogue mode, the word "skirmish" in
    /// skirmishes, or the level number otherwise.
    /// </summary>
    public static string ShareLevelNumber()
    {
        if (Game.instance.rogueMode)
        {
            return Game.instance.rogueFloor.ToString();
        }
        else if (BattleManager.instance.isSkirmish)
        {
            return "skirmish";
        }
        else
        {
            return BattleManager.instance.LevelNumber().ToString();
        }
    }

    /// <summary>
    /// Exactly one metadata entry is written per call; its key and value depend on the mode, and
    /// levelNumber is used only for normal levels.
    /// </summary>
    public static void SetupEveryplayMetadata(int levelNumber)
    {
        if (Game.instance.rogueMode)
        {
            Game.instance.GetComponent<EveryplayHelper>().SetMetadata("Floor", Game.instance.rogueFloor);
        }
        else if (BattleManager.instance.isSkirmish)
        {
            Game.instance.GetComponent<EveryplayHelper>().SetMetadata("Skirmish", Game.instance.randomSeed);
        }
        else
        {
            Game.instance.GetComponent<EveryplayHelper>().SetMetadata("Level", levelNumber); 
        
        }
    }
        
    public void OnShareTwitterPressed()
    {
        string key = TwitterKey(true);
        // The localized text is formatted with the score and ShareLevelNumber; the reward waits
        // for OnTweetSucceeded.
        Game.instance.GetComponent<TwitterInterface>().ShowTwitterDialog(StringHelper.LocalizeWithFormat(key, BattleManager.instance.LevelScore(), ShareLevelNumber()));

        Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("share_twitter");
    }

    public void OnShareEveryPlayPressed()
    {
        // mLevelNumber may be the fallback of 1 set in Start.
        SetupEveryplayMetadata(mLevelNumber);
        Game.instance.GetComponent<EveryplayHelper>().ShowSharing(); 

        Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("share_everyplay");
    }

    void ShowFacebookFeedRequest()
    {
        string key = FacebookKey(true);

            string url = "http://itunes.apple.com/app/id961456777";
            url = "http://play.google.com/store/apps/details?id=com.example.pixelspacehorror";

            // The title string is used for both the name and the caption; the description is
            // formatted with the score and the level slot.
            FacebookService.instance.ShowFeedDialog(url, StringHelper.LocalizeWithFormat("[TITLE]"), StringHelper.LocalizeWithFormat("[TITLE]"), StringHelper.LocalizeWithFormat(key, BattleManager.instance.LevelScore(), ShareLevelNumber()), "http://i.imgur.com/4y2k1y0.png");

        // The reward is granted as soon as the dialog is requested, without waiting for the post
        // to finish.
        UnlockSocialReward();     
    }

    void OnFacebookLoginSucceeded()
    {
        // The flag is checked so only a login this menu started opens the feed dialog.
        if (mWaitingForFacebookLogin)
        {
            ShowFacebookFeedRequest();
            mWaitingForFacebookLogin = false;
        }
    }

    void OnFacebookLoginFailed()
    {
        if (mWaitingForFacebookLogin)
        {
            Game.instance.ShowError("Couldn't log into Facebook.");
            mWaitingForFacebookLogin = false;
        }
    }

    void OnTweetSucceeded()
    {
       // The success message goes through the same ShowError display as the failures.
       Game.instance.ShowError("Tweet Succeeded!");
       UnlockSocialReward();
    }

    void OnTweetFailed()
    {
        Game.instance.ShowError("Tweet Failed");
    }

    void UnlockSocialReward()
    {
        GameData gameData = Game.instance.GetComponent<GameData>();
        // The unit is granted and the dialog queued when the unit is still locked; on the OSX
        // editor or player this happens even if it is already unlocked.
        if (gameData.IsUnitUnlocked(unitToUnlockOnShare) == false || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Reward!
            gameData.UnlockUnit(unitToUnlockOnShare);
            ModalDialog dialog = Game.instance.GetComponent<DialogCreator>().CreateDialog("UnitUnlockedDialog");
            UnitUnlockedDialog unlockedDialog = dialog.GetComponent<UnitUnlockedDialog>();
            unlockedDialog.unit = unitToUnlockOnShare;
            Game.instance.GetComponent<DialogQueue>().ShowDialog(dialog, 0);
        }
    }

    /// <summary>
    /// Seconds until the next sprite jump; the first jump comes one second after the menu appears.
    /// </summary>
    float mJumpTimer = 1.0f;

    void Update()
    {
        mJumpTimer -= Time.deltaTime;
        if (mJumpTimer < 0.0f)
        {
            // After each jump the next one comes 0.3 to 1.5 seconds later, and the left or right
            // sprite is picked with equal odds (the integer range excludes 2).
            mJumpTimer = Random.Range(0.3f, 1.5f);
            UI2DSprite sprite = Random.Range(0, 2) == 0 ? leftSprite : rightSprite;
            // While the unlocked-unit layout is showing, only the unlocked unit's sprite jumps.
            if (unitUnlockedLayout.gameObject.activeSelf)
            {
                sprite = unlockedUnitSprite;
            }
            TweenPosition tweener = sprite.GetComponent<TweenPosition>();
            tweener.enabled = true;
            // Resetting before playing makes a jump that is still running start again from its
            // first frame.
            tweener.ResetToBeginning();
            tweener.Play();
        }
    }

    /// <summary>
    /// Staggered reveal: the header widens over 0.35 s, gems fade in at 0.35 s, the background
    /// fades and grows at 1.0 s, both layouts fade at 1.2 s (only the active one is seen), buttons
    /// at 1.4 s, and the share panel appears at 1.4 s and slides in at 1.5 s.
    /// </summary>
    void PlayOpenAnimation()
    {
        headerContainer.transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);
        TweenScale tweenScale = TweenScale.Begin(headerContainer.gameObject, 0.35f, Vector3.one);

        gemContainer.alpha = 0.0f;
        TweenAlpha tweenAlpha = TweenAlpha.Begin(gemContainer.gameObject, 0.25f, 1.0f);
        tweenAlpha.delay = 0.35f;

        backgroundContainer.alpha = 0.0f; 
        backgroundContainer.transform.localScale = Vector3.zero;
        TweenAlpha tweenAlpha2 = TweenAlpha.Begin(backgroundContainer.gameObject, 0.3f, 1.0f);
        tweenAlpha2.delay = 1.0f;
        TweenScale tweenScale2 = TweenScale.Begin(backgroundContainer.gameObject, 0.3f, Vector3.one);
        tweenScale2.delay = 1.0f;

        basicLayout.alpha = 0.0f;
        unitUnlockedLayout.alpha = 0.0f;
        TweenAlpha tweenAlpha3 = TweenAlpha.Begin(basicLayout.gameObject, 0.25f, 1.0f);
        tweenAlpha3.delay = 1.2f;
        TweenAlpha tweenAlpha4 = TweenAlpha.Begin(unitUnlockedLayout.gameObject, 0.25f, 1.0f);
        tweenAlpha4.delay = 1.2f;

        basicButtonContainer.alpha = 0.0f;
        TweenAlpha tweenAlpha5 = TweenAlpha.Begin(basicButtonContainer.gameObject, 0.25f, 1.0f);
        tweenAlpha5.delay = 1.4f;

        shareContainer.alpha = 0.0f;

        // The share panel's real position is saved before it is moved to the anchor, so the slide
        // can end where the panel was laid out.
        Vector3 originalPos = shareContainer.transform.position;
        shareContainer.transform.position = shareAnchor.transform.position;
        TweenAlpha tweenAlpha6 = TweenAlpha.Begin(shareContainer.gameObject, 0.01f, 1.0f);
        tweenAlpha6.delay = 1.4f;
        TweenPosition tweenPosition = TweenPosition.Begin(shareContainer.gameObject, 0.25f, originalPos, true);
        tweenPosition.delay = 1.5f;

        // Both endpoints are set again so the slide runs from the anchor back to the saved
        // position.
        tweenPosition.to = originalPos;
        tweenPosition.from = shareAnchor.transform.position;

    }
}
