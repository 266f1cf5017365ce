/*
 * Runs the menu shown after a lost battle: it plays the lose sound, sizes the header, picks which
 * share or skip panel to show, and wires social-login, tweet and video-upload events to one shared
 * reward path. Start subscribes those events and OnDestroy removes them. Sharing through any
 * channel funnels into UnlockSocialReward. Skipping marks the level beaten and moves on to the
 * next level, first showing a unit-unlock dialog when the battle grants a new unit.
 */
using UnityEngine;

public class LevelFailureMenu : MonoBehaviour {
	public UISprite headerBackground;
	
	public UIPanel headerContainer;
	public UIPanel backgroundContainer;
	public UIPanel shareContainer;
	public UIPanel basicButtonContainer;
	public UILabel headerLabel;
	public UIPanel basicLayout;	
	public GameObject shareAnchor;

	private float mJumpTimer = 1.0f;
	/// <summary>
	/// True only between this menu calling Login and the login result arriving. It stops repeated
	/// presses from starting a second login, and it makes the login callbacks ignore results this
	/// menu did not ask for.
	/// </summary>
	private bool mWaitingForFacebookLogin;
	private int mLevelNumber;
	/// <summary>
	/// Unit granted by UnlockSocialReward after a share.
	/// </summary>
	public Unit unitToUnlockOnShare;

	//----variable for new share buttons----
	public GameObject shareSpecialContainer;
	public UILabel skipLevelLabel;
	public GameObject shareSocialContainer;
	public GameObject shareSocialAndroidContainer;
	public GameObject shareSocialAndroidNoEveryplayContainer;
	//container for skipping stages
	public GameObject shareSkipContainer;

	public GameObject replayButton;
	
	/// <summary>
	/// Chooses exactly one share layout from game state; must run after mLevelNumber is set in
	/// Start, because the skip decision depends on it.
	/// </summary>
	private void DetermineShareContainer() {

		GameData gd = Game.instance.GetComponent<GameData>();
		// The special share panel is offered only while Ballistae is still locked, but the skip
		// branch below hides it regardless.
		if (gd.IsUnitUnlocked(Unit.types.Ballistae)) {
			shareSpecialContainer.SetActive(false);
		} else {
			shareSpecialContainer.SetActive(true);
		}

		//for skip button
		AdHelper adh = Game.instance.GetComponent<AdHelper>();
		// Skip is offered only for an unbeaten level when interstitials are supported, outside
		// rogue mode and skirmish; otherwise the platform social panel is shown, with or without
		// the recording option depending on EveryplayHelper.CanRecord.
		if (gd.LevelBeaten(mLevelNumber) || !adh.AreInterstitialsSupported() || Game.instance.rogueMode || (BattleManager.instance != null && BattleManager.instance.isSkirmish)) {
			shareSkipContainer.SetActive(false);
			shareSocialContainer.SetActive(false);
			if (Game.instance.GetComponent<EveryplayHelper>().CanRecord()) {
				shareSocialAndroidContainer.SetActive(true);
				shareSocialAndroidNoEveryplayContainer.SetActive(false);
			} else {
				shareSocialAndroidContainer.SetActive(false);
				shareSocialAndroidNoEveryplayContainer.SetActive(true);
			}
		} else {
			shareSkipContainer.SetActive(true);
			shareSocialContainer.SetActive(false);
			shareSocialAndroidContainer.SetActive(false);
			shareSocialAndroidNoEveryplayContainer.SetActive(false);
			shareSpecialContainer.SetActive(false);
		}
	}
	
	void Start() {
		Game.instance.GetComponent<SoundManager>().PlayEffect("lose");

		UIRoot root = UIRoot.list [0];
		// Matches the header to the screen width in UIRoot units; for example, if maximumHeight
		// were 640 on a 1920x1080 screen, w is about 1137.8 and the sprite width becomes 1187.
		float aspect = (float) Screen.width / (float) Screen.height;
		float w = root.maximumHeight * aspect;
		headerBackground.width = (int) (w + 50); //50 is to account for the layer behind the sprite

		// Stays 0 when no battle manager exists, which makes LevelBeaten, the next-level index and
		// the share metadata use level 0.
		mLevelNumber = 0;
		if (BattleManager.instance != null) {
			mLevelNumber = BattleManager.instance.LevelNumber();
		}

		DetermineShareContainer();

		// These subscriptions go to long-lived objects, so they are undone in OnDestroy; without
		// that, callbacks would keep reaching this destroyed menu.
		FacebookService.instance.loginSucceeded += OnFacebookLoginSucceeded;
		FacebookService.instance.loginFailed += OnFacebookLoginFailed;
		Game.instance.GetComponent<TwitterInterface>().tweetSucceeded += OnTweetSucceeded;
		Game.instance.GetComponent<TwitterInterface>().tweetFailed += OnTweetFailed;
		
		// A started video upload counts as a share and grants the reward.
		Everyplay.UploadDidStart += OnUploadStarted;

		if(PlayerPrefs.HasKey("no_ads") && PlayerPrefs.GetInt("no_ads") == 1)
		{
			skipLevelLabel.text = "Skip Level";
		}

		//change rogue menu text
		if (Game.instance.rogueMode) {
			replayButton.transform.FindChild("Label").GetComponent<UILabel>().text = "Try Again";
		}
	}
	
	void OnDestroy() {
		Game.instance.GetComponent<TwitterInterface>().tweetSucceeded -= OnTweetSucceeded;
		Game.instance.GetComponent<TwitterInterface>().tweetFailed -= OnTweetFailed;
		FacebookService.instance.loginSucceeded -= OnFacebookLoginSucceeded;
		FacebookService.instance.loginFailed -= OnFacebookLoginFailed;
		Everyplay.UploadDidStart -= OnUploadStarted;
	}
	
	void OnUploadStarted(int videoID) {
		UnlockSocialReward();
	}
	
	public void OnReplayPressed(){
		// Scene names of the form "Battle<n>" are replayed by parsing n, so "Battle12" re-enters
		// level 12; other scenes fall back to 28 in rogue mode (the index LevelSelectCell marks
		// with the rogue icon), or to 31 otherwise.
		if(Application.loadedLevelName.Contains("Battle"))
		{
			int levelNumber = int.Parse(Application.loadedLevelName.Replace("Battle", string.Empty));
			Game.instance.EnterBattle(levelNumber);
		}
		else if(Game.instance.rogueMode)
		{
			Game.instance.EnterBattle(28);
		}
		else
		{
			Game.instance.EnterBattle(31);
		}
	}

	public void OnLobbyPressed() {
		Game.instance.GetComponent<SceneTransitioner>().Transition ("Lobby");
	}

	private void PlayOpenAnimation() {
		headerContainer.transform.localScale = new Vector3(0f, 1f, 1f);
		TweenScale scaleHeader = TweenScale.Begin(headerContainer.gameObject, 0.35f, Vector3.one);
		
		backgroundContainer.alpha = 0f;
		backgroundContainer.transform.localScale = Vector3.zero;
		TweenAlpha tweenAlphaBackground = TweenAlpha.Begin(backgroundContainer.gameObject, 0.3f, 1f);
		tweenAlphaBackground.delay = 0.35f;
		TweenScale scaleBackground = TweenScale.Begin(backgroundContainer.gameObject, 0.3f, Vector3.one);
		scaleBackground.delay = 0.35f;
		
		basicLayout.alpha = 0f;
		TweenAlpha basicLayoutTween = TweenAlpha.Begin(basicLayout.gameObject, 0.25f, 1f);
		basicLayoutTween.delay = 0.6f;
		basicButtonContainer.alpha = 0f;
		TweenAlpha tweenAlphaBasicButton = TweenAlpha.Begin(basicButtonContainer.gameObject, 0.25f, 1f);
		tweenAlphaBasicButton.delay = 0.7f;
		
		shareContainer.alpha = 0;
		Vector3 pos = shareContainer.transform.position;
		shareContainer.transform.position = shareAnchor.transform.position;
		TweenAlpha tweenAlphaShare = TweenAlpha.Begin(shareContainer.gameObject, 0.01f, 1);
		tweenAlphaShare.delay = 0.8f;
		
		TweenPosition shareTween = TweenPosition.Begin(shareContainer.gameObject, 0.25f, pos, true);
		shareTween.delay = 0.9f;
		shareTween.to = pos;
		shareTween.from = shareAnchor.transform.position;
	}
	
	void Update() {
		// Every 0.3 to 1.5 seconds, chosen at random, replays the position tween of one random
		// child of basicLayout; this assumes basicLayout has at least one child and every child
		// carries a TweenPosition.
		mJumpTimer -= Time.deltaTime;
		if (mJumpTimer < 0) {
			mJumpTimer = Random.Range(0.3f, 1.5f);
			
			Transform button = basicLayout.transform.GetChild(Random.Range(0, basicLayout.transform.childCount));
			TweenPosition pos = button.GetComponent<TweenPosition>();
			pos.enabled = true;
			pos.ResetToBeginning();
			pos.Play();
		}
	}
	
	public void OnShareFacebookPressed() {
		// When already logged in, the feed opens at once; otherwise it opens later from
		// OnFacebookLoginSucceeded.
		if (FacebookService.instance.IsLoggedIn()) {
			ShowFacebookFeedRequest();
		} else if (!mWaitingForFacebookLogin) {
			mWaitingForFacebookLogin = true;
			FacebookService.instance.Login();
		}

		Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("share_facebook");
	}

	public void OnShareTwitterPressed() {
		string key = LevelCompleteMenu.TwitterKey(false);
		// Uses the same localization key and level number as the completion menu, with false
		// selecting the failure variant of the key.
		Game.instance.GetComponent<TwitterInterface>().ShowTwitterDialog(StringHelper.LocalizeWithFormat(key, LevelCompleteMenu.ShareLevelNumber()));

		Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("share_twitter");
	}
	
	public void OnShareEveryPlayPressed() {
		LevelCompleteMenu.SetupEveryplayMetadata(mLevelNumber);
		Game.instance.GetComponent<EveryplayHelper>().ShowSharing();

		Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("share_everyplay");
	}
	
	private void ShowFacebookFeedRequest() {
		string key = LevelCompleteMenu.FacebookKey(false);
		
		string link = "http://store.example/app/id000000000";
		link = "http://store.example/apps/details?id=com.example.game";
		
		FacebookService.instance.ShowFeedDialog(link,
		                                        StringHelper.LocalizeWithFormat("[TITLE]"),
		                                        StringHelper.LocalizeWithFormat("[TITLE]"),
		                                        StringHelper.LocalizeWithFormat(key, LevelCompleteMenu.ShareLevelNumber()),
		                                        "http://images.example/share.png");
		// The reward is granted as soon as the feed dialog is requested, not when the post is
		// confirmed.
		UnlockSocialReward();
	}
	
	private void OnFacebookLoginSucceeded() {
		if (mWaitingForFacebookLogin) {
			ShowFacebookFeedRequest();
			// Cleared after showing the feed so that a later login event does not open it again.
			mWaitingForFacebookLogin = false;
		}
	}
	
	private void OnFacebookLoginFailed() {
		if (mWaitingForFacebookLogin) {
			Game.instance.ShowError("Couldn't log into Facebook.");
			mWaitingForFacebookLogin = false;
		}
	}
	
	private void OnTweetSucceeded() {
		Game.instance.ShowError("Tweet Succeeded!");
		UnlockSocialReward();
	}
	
	private void OnTweetFailed() {
		Game.instance.ShowError("Tweet Failed");
	}

	void UnlockSocialReward() {
		GameData gd = Game.instance.GetComponent<GameData>();
		// Unlocks the unit and queues the dialog when the unit is still locked; on macOS editor
		// and player builds this happens on every share.
		if (!gd.IsUnitUnlocked(unitToUnlockOnShare) ||
		    Application.platform == RuntimePlatform.OSXEditor ||
		    Application.platform == RuntimePlatform.OSXPlayer) {
			gd.UnlockUnit(unitToUnlockOnShare);
			
			ModalDialog dialog = Game.instance.GetComponent<DialogCreator>().CreateDialog("UnitUnlockedDialog");
			UnitUnlockedDialog ggDialog = dialog.GetComponent<UnitUnlockedDialog>();
			ggDialog.unit = unitToUnlockOnShare;
			
			Game.instance.GetComponent<DialogQueue>().ShowDialog(dialog);
		}
	}

	public void OnSquadPressed() {
		GameObject squadMenu = Game.instance.GetComponent<MenuStack>().ShowMenu("SquadSelectionMenu");
		squadMenu.GetComponent<SquadSelectionMenu>().HideCloseButton();
	}

	public void OnSkipPressed() {
		// Clearing both flags makes the next level play its intro and outro.
		Game.instance.sawIntroForCurrentLevel = false;
		Game.instance.sawOutroForCurrentLevel = false;
		GameData gd = Game.instance.GetComponent<GameData>();
		BattleManager.instance.AwardLevelCompleteAchievements();
		// Records the current level as complete, so the next level counts as reached.
		gd.RegisterLevelComplete(mLevelNumber, 0, false);
		Unit u = BattleManager.instance.unlockedUnit;
		if (u != null && !gd.IsUnitUnlocked(u)) {
			gd.UnlockUnit(u);

			ModalDialog dialog = Game.instance.GetComponent<DialogCreator>().CreateDialog("UnitUnlockedDialog");
			UnitUnlockedDialog ggDialog = dialog.GetComponent<UnitUnlockedDialog>();
			ggDialog.unit = u;
			
			// With an unlock dialog, moving on waits for its button through OnDialogButtonPressed;
			// the else branch moves on at once.
			dialog.buttonPressed += OnDialogButtonPressed;
			Game.instance.GetComponent<DialogQueue>().ShowDialog(dialog);
		}
		else
		{
			Game.instance.ForceAd();
			// Moves on to the level after the skipped one, after forcing an ad.
			Game.instance.EnterBattle(mLevelNumber+1);
		}
	}

	private void OnDialogButtonPressed(ModalDialog dialog, string button) {
		Game.instance.ForceAd();
		Game.instance.EnterBattle(mLevelNumber+1);
	}
}
