using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using Sfs2X.Entities.Data;
using UnityEngine;
using Button = TaldaRio.Button;

/// <summary>
/// Represents the Prefab with the Minigame of Roulette DoubleOrNothing.
/// 
/// We use the package of common sounds where is the roulette sound effect.
/// </summary>
public class PopupDoubleOrNothing : Popup
{

	/// <summary>
	/// The wheel body; it is kinematic while idle and dynamic while spinning.
	/// </summary>
	private Rigidbody2D roulette;
	// Prize won by the main game
	private tk2dTextMesh labelPrize;
	// Next prize if win the double.
	private tk2dTextMesh labelDouble;
	// Flipper that is active when you play the roulette
    private FlipperWidget flipper;
	// Update the results of the roulette when check update is true.
	private bool checkUpdate;
	// Change the sprite of the roulette depending if you win or not.
	private bool win;
	// Balance of the current prize.
	private long prize;
	// Balance of the next prize if you win the double.
	private long nextPrize;
	// Button to exit from the minigame.
	private Button buttonExit;
	// Close button to exit, same that Button Exit but exit from the Double. The player earns the previouse prize.
	private Button buttonClose;
	// Play the double.
	private Button buttonPlay;
	// Controls if the user is touching the roulette
	private CircleCollider2D flipperCollider;

	/// <summary>
	/// Attemps of the current minigame
	/// </summary>
	/// <remarks>
	/// Used for tracking that purpose.
	/// </remarks>
	private int attempts = 1;

	/// <summary>
	/// Awake event from MonoBehabiour
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		this.roulette = GetChildGameObject("Ruleta").GetComponent<Rigidbody2D>();
		this.labelPrize = GetChildLabel("LabelPrize");
		this.labelDouble = GetChildLabel("LabelDouble");
        this.flipper = GetChildWidget<FlipperWidget>("Flipper");
        this.flipperCollider = this.flipper.GetComponent<CircleCollider2D>();
        // The flipper only collides with the wheel once a play starts, so the wheel can idle past
        // it.
        this.flipperCollider.enabled = false;
		this.buttonExit = GetChildButton("ButtonExit");
		this.buttonPlay = GetChildButton("ButtonPlay");
		this.buttonClose = GetChildButton("ButtonClose");

        buttonExit.gameObject.SetActive(false);

		// Sparks are drawn two layers above the wheel so they stay visible over it.
		this.GetChildGameObject("Sparks").GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = this.roulette.GetComponent<Renderer>().sortingOrder + 2;

        //Disable local notifications in lobby
        gameClient.Player.DisableNotifications();
	}

	/// <summary>
	/// On dispose from MonoBehabiour if some popup override this class
	/// </summary>
	protected override void OnDie()
	{
		base.OnDie();

		//Enable local notifications back
		gameClient.Player.EnableNotifications(false, true);

		// Read before the music branch, because the theme path needs it to tell the game scene
		// from the lobby.
		Scene curScene = GameController.GetCurrentScene();

		// Are we using a theme with background music?
		if (!ThemeManager.ShouldThemeOverrideBackgroundMusic() && CurrentShouter != null) {
			// Stop the current mp3 from the lobby
			if (PersistentSingleton<AudioManager>.Instance.IsBackgroundPlaying()) {
				PersistentSingleton<AudioManager>.Instance.StopBackgroundMusic();
			}
			// Play the music from the theme or game
			CurrentShouter.EnableMusic (true);
			CurrentShouter.ShoutMusic (curScene.IsGame ? CommonShouterKeys.BackgroundMusicGame : CommonShouterKeys.BackgroundMusic);

		} else {
			string path = string.Empty;
			
			// Get the current scene settings
			ProjectSettings.SceneItemSettingsEntry curSceneSettings = ProjectSettings.GetSceneSettings (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			
			// Are we using a theme with background music?
			if (ThemeManager.ShouldThemeOverrideBackgroundMusic()) {
				
				// Stop the current mp3 from the lobby
				if (CurrentShouter != null && CurrentShouter.IsMusicPlaying ()) {
					PersistentSingleton<AudioManager>.Instance.StopBackgroundMusic();
				}
				
				// Play the music from the theme game or lobby
				
				path = Singleton<ThemeManager>.Instance.CurrentBackgroundMusic;
				
			} else if (curSceneSettings != null && !string.IsNullOrEmpty(curSceneSettings.BackgroundMusic)) {
				
				
				// If this scene has defined the music, play it!
				path = curSceneSettings.BackgroundMusic;
				
			} else {
				
				// Play the resource music defined on the general settings
				ProjectSettings.MusciSettingsEntry musicSettings = BaseSettings<ProjectSettings>.GetInstance().MusicSettings;
				
				// Falls back to the general settings, choosing lobby music or game music by the
				// scene type.
				path = !GameController.GetCurrentScene().IsGame ? musicSettings.BackgroundMusicPath : musicSettings.GameBackgroundMusicPath;
			}
			
			PersistentSingleton<AudioManager>.Instance.PlayBackgroundMusic (path);
		}
	
	}

	protected override void OnStart()
	{
		base.OnStart();

		// After 14 seconds close the minigame if it isnt complete the play to still play the animation.
		base.Invoke("CloseRoulette", 14f);

		// Are we using a theme with background music?
		if (!ThemeManager.ShouldThemeOverrideBackgroundMusic() && CurrentShouter != null) {
			// Stop the current mp3 from the lobby
			if (PersistentSingleton<AudioManager>.Instance.IsBackgroundPlaying()) {
				PersistentSingleton<AudioManager>.Instance.StopBackgroundMusic();
			}
			// Play the music from the theme or game
			CurrentShouter.EnableMusic (true);
			CurrentShouter.ShoutMusic (CommonShouterKeys.BackgroundDoubleOrNothing);

		} else {
			PersistentSingleton<AudioManager>.Instance.PlayBackgroundMusic("Common/Audio/musicWheel");
		}
    }

	/// <summary>
	/// Init the minigame and prepare the roulette to show that you have to play or not.
	/// </summary>
	/// <param name="_prize">Current prize from the main game.</param>
	/// <param name="_nextPrize">Next prize from the DoubleOrNothing minigame, the balance if you earn the double.</param>
	public void Init(long _prize, long _nextPrize)
	{
		// Reset the flipper mass
		this.flipper.GetComponent<Rigidbody2D>().mass = 1.0f;
		// Reset the rouletter that is stopped
		// Is needed to enable it that it enables physic again
        this.roulette.isKinematic = true;
		// When kinematic, this angular velocity still turns the wheel as a slow idle spin, without
		// physics.
		this.roulette.angularVelocity = 20f;
		this.prize = _prize;
		this.nextPrize = _nextPrize;

		// Update the labels depending with the double.
		this.labelPrize.text = this.prize.ToString();
		this.labelDouble.text = "+" + this.nextPrize.ToString();

		// The game has started when you touched the play button
		this.buttonPlay.OnTouched = delegate(Button _) {
			// Cancel the invocation of a close.
			base.CancelInvoke("CloseRoulette");
			// Accelerate the roulette
			this.roulette.angularVelocity = 380f;
		    // Enable the physics to play it
		    this.roulette.isKinematic = false;
            // Enable the flipper logic
            this.flipperCollider.enabled = true;
			// Request the double throw
			gameClient.RequestDoubleOrNothingExecute(true, this.attempts);
			// The attempt number sent to the server rises on every play, so the first play is 1
			// and the next is 2.
			++this.attempts;

			// Hide the buttons.
			this.buttonClose.gameObject.SetActive(false);
			// Both buttons stay hidden until ShowWin shows them again, or ShowLose shows the exit
			// button instead.
			this.buttonPlay.gameObject.SetActive(false);
		};

		// Clicking over close give it for good the current prize and exit
		this.buttonClose.OnTouched = delegate(Button _) {
			// Request the earn of the current prize and don't play the double
			gameClient.RequestDoubleOrNothingExecute(false, 1);
			// Declining always sends an attempt number of 1, whatever the play count.
			Close();
		};

		// Exit from the DoubleOrNothing Minigame
		this.buttonExit.OnTouched = delegate(Button _) {
			// Exit without any double or request.
			Close();
		};
	}

	/// <summary>
	/// Check if the roulette flipper has stopped and show the result depending on the win or not and what prize it is.
	/// </summary>
	protected override void OnUpdate()
	{
		base.OnUpdate();

		// If we received the result from the server, then start checking if we have stopped
		// Also if the velocity is less than 15 rads then is in the final destination to stop perfectly with the Flipper
		if(this.checkUpdate && (this.roulette.angularVelocity < 15f)){
			if(this.win){
				// If we have won and the Winn zone is in front of the flipper, stop the roulette and show the results
				if(this.flipper.prize.name.Equals("Win")){
					// Stops only when the flipper rests on the zone that matches the server
					// result. Otherwise the wheel is held at 8 so it keeps turning slowly until it
					// reaches that zone.
					this.StopRoulette();
					StartCoroutine(this.ShowWin(1.7f));
				}else{
					// Enter a velocity that is possible to stop only on this case if it is too fast
					this.roulette.angularVelocity = 8f;
				}
			}else if(!this.win && this.flipper.prize.name.Equals("Lose")){
				// A loss clears the accumulated values before the lose animation starts.
				gameClient.Player.UserVariables.ClearAccumValues();
				this.StopRoulette();
				StartCoroutine(this.ShowLose(1.7f));
			}else{
				// Enter a velocity that is possible to stop only on this case if it is too fast
				this.roulette.angularVelocity = 8f;
			}
		}
	}

	/// <summary>
	/// Stop the roulette animation and physics
	/// </summary>
	void StopRoulette()
	{
		// A heavy flipper keeps the stopped wheel from being pushed again.
		this.flipper.GetComponent<Rigidbody2D>().mass = 15f;
		// Fix the roulette to the static position
        this.roulette.isKinematic = true;
		this.roulette.angularVelocity = 0f;
		this.checkUpdate = false;
	}

    /// <summary>
    /// Handles the minigame result which is sent by the server.
    /// </summary>
    /// <param name="_win">If set to <c>true</c> win.</param>
    /// <param name="_prize">Prize.</param>
    /// <param name="_nextPrize">Next prize.</param>
    public void HandleResult(bool _win, long _prize = 0, long _nextPrize = 0){
		// After receiving the result check that the roulette stopped on update to show the result
		this.checkUpdate = true;
		// The prize values from the server replace the current ones and are shown when the next
		// round starts in ShowWin or ShowLose.
		this.win = _win;
		this.prize = _prize;
		this.nextPrize = _nextPrize;
    }

    /// <summary>
    /// Show the Win animation and prepare the next play
    /// </summary>
    public IEnumerator ShowWin(float delay){
		yield return new WaitForSeconds (delay);
		GetChildSprite("Background").SetSprite("fondo_ganar");
		GetChildSprite("WinText").gameObject.SetActive(true);
		GetChildSprite("LoseSkull").gameObject.SetActive(false);
        NodeActionScaleTo scaleIn = NodeActionScaleTo.Create(1.0f, 1.0f);
        scaleIn.Interpolator = Interpolator.Elastic06OutInst;
        this.GetChildNode("WinLosePanel").RunAction(scaleIn);
		yield return new WaitForSeconds(1.5f);
        NodeActionScaleTo scaleOut = NodeActionScaleTo.Create(0.4f, 0.0f);
        scaleOut.Interpolator =  Interpolator.Elastic06InInst;
        this.GetChildNode("WinLosePanel").RunAction(scaleOut);
        // We use this to show the close and play buttons again
        scaleOut.OnFinish((a)=>{
			this.buttonClose.gameObject.SetActive(true);
			this.buttonPlay.gameObject.SetActive(true);
			// Init restarts the idle spin and rewires the buttons with the doubled prize for the
			// next round.
			this.Init(this.prize, this.nextPrize);
		});
	}
	
	/// <summary>
    /// Show the Lose animation and show the exit button
    /// </summary>
    public IEnumerator ShowLose(float delay){
		yield return new WaitForSeconds (delay);
        GetChildSprite("Background").SetSprite("fondo_perder");
        GetChildSprite("WinText").gameObject.SetActive(false);
        GetChildSprite("LoseSkull").gameObject.SetActive(true);
        NodeActionScaleTo scaleIn = NodeActionScaleTo.Create(1.0f, 1.0f);
        scaleIn.Interpolator = Interpolator.Elastic06OutInst;
        this.GetChildNode("WinLosePanel").RunAction(scaleIn);
        yield return new WaitForSeconds(2.0f);
        NodeActionScaleTo scaleOut = NodeActionScaleTo.Create(0.4f, 0.0f);
        scaleOut.Interpolator = Interpolator.Elastic06InInst;
        this.GetChildNode("WinLosePanel").RunAction(scaleOut);
        // We use this to show the exit button when the end animation is finished
        scaleOut.OnFinish((a) =>{
			this.buttonExit.gameObject.SetActive(true);
			// After a loss only the exit button is shown, and the play and close buttons stay
			// hidden.
			this.Init(this.prize, this.nextPrize);
		});
    }

    /// <summary>
    /// Called by name through Invoke in OnStart; renaming this method breaks the 14 second
    /// auto-close.
    /// </summary>
    private void CloseRoulette(){
		this.Close();
	}
	
}
