using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Events;
using System;

namespace TaldaRio
{
    /// <summary>
    /// Reusable button like widget. Each Button has states (normal, selected, disabled) that allow you to display different sprites or apply different shaders
    /// Usage: Place this script on a gameObject with a sprite(tk2dsprite) to get a button.
    /// </summary>
    public class Button : Widget
    {
        /// <summary>
        /// Duration of both the scale-up and scale-down actions, and of the input block set when a
        /// touch ends, so input stays blocked while the release scale runs.
        /// </summary>
        public const float SCALE_DOWN_TIME = 0.1f;

        [Header("Button: Event animations")]
        /// <summary>
        /// Animation that plays when button is pressed (will also play stationary animation after).
        /// <seealso cref="stationaryAnimation"/>
        /// </summary>
        public AnimationClip pressedAnimation;

        /// <summary>
        /// Animation that plays when button is released.
        /// </summary>
        public AnimationClip releasedAnimation;

        /// <summary>
        /// Animation that plays when the button is stationary. Only plays after pressedAnimation.
        /// <seealso cref="pressedAnimation"/>
        /// </summary>
        public AnimationClip stationaryAnimation;

        /// <summary>
        /// Animation that plays when the object first loads.
        /// </summary>
        public AnimationClip awakeAnimation;

        /// <summary>
        /// Particle to play when button is touched.
        /// </summary>
        public GameObject particlePrefab;

        /// <summary>
        /// Particle to emit when the button is touched.
        /// </summary>
        protected GameObject particleToEmit;

        /// <summary>
        /// Animation component used for all the button animation.
        /// </summary>
        private Animation anim;

        /// <summary>
        /// Raised from OnTouchBegan once the button has accepted the press, before any release.
        /// </summary>
        public delegate void OnBeginTouchDelegate(Button button);
        public OnBeginTouchDelegate OnBeginTouch;

        /// <summary>
        /// Raised only after the release completes and any click validation reports success; a
        /// rejected validation never calls it.
        /// </summary>
        public delegate void OnTouchedDelegate(Button button);
        public OnTouchedDelegate OnTouched;

        /// <summary>
        /// When BlockInput is set, a completed click blocks scene input for BlockTime seconds.
        /// </summary>
        [Header("Button: Inout")]
        public bool BlockInput;
        public float BlockTime = 1;

        private Vector3 initialLablePosition;

        /// <summary>
        /// If true the scale call will only affect the sprite(and only the first sprite).
        /// </summary>
        public bool ScaleSpriteOnly;

        /// <summary>
        /// Sprite names for the enabled and disabled states; the disabled name is the normal name
        /// plus "-disabled", or the "disabled" entry under a remote resource.
        /// </summary>
        protected string spriteNormal;
        protected string spriteDisabled;

        [Header("Button: ShaderPresets")]
        public bool UsePreset;

        protected CustomShader customShader;
        public ShaderPreset CurrentPreset;
        public ShaderPreset NormalPreset;
        public ShaderPreset DisabledPreset;
        public ShaderPreset SelectedPreset;
        public ShaderPreset ExtraPreset;


        /// <summary>
        /// With scaling active this defers the click until the scale-down finishes; with both
        /// pressed and released animations set, the click fires at once instead.
        /// </summary>
        [Tooltip("Perform the actual touch once the scale down action finished (animations not supported!)")]
        public bool TouchOnFinished = true;

        [Header("Button: ScaleOnTouch")]
        public bool ScaleOnTouch = true;

        [Header("Button: Sprite Names")]
        public string EnabledSprite = string.Empty;
        public string DisabledSprite = string.Empty;

        private tk2dSpriteCollectionData collection;

        public tk2dBaseSprite CurrentSprite { get; protected set; }

        public tk2dTextMesh ButtonLabel { get; protected set; }

        /// <summary>
        /// Gets the price panel.
        /// </summary>
        /// <value>The price panel.</value>
        public Transform PricePanel { get; private set; }

        /// <summary>
        /// Gets the price sprite.
        /// </summary>
        /// <value>The price sprite.</value>
        public tk2dSprite PriceSprite { get; protected set; }

        /// <summary>
        /// Gets the price label.
        /// </summary>
        /// <value>The price label.</value>
        public tk2dTextMesh PriceLabel { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TaldaRio.Button"/> has a price.
        /// </summary>
        /// <value><c>true</c> if has price; otherwise, <c>false</c>.</value>
        public bool HasPrice { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TaldaRio.Button"/> is selected.
        /// </summary>
        /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
        public bool Selected { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TaldaRio.Button"/> is disabled.
        /// </summary>
        /// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
        public bool Disabled { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TaldaRio.Button"/> is clicked so wait for scale animation to finish.
        /// </summary>
        /// <value><c>true</c> if touch pending; otherwise, <c>false</c>.</value>
        public bool TouchPending { get; protected set; }

        /// <summary>
        /// If the button currently has a remote sprite this will return its controller
        /// </summary>
        public RemoteSprite RemoteSprite { get; protected set; }

        public string AnalyticsData { get; set; }
        public string AnalyticsLocation { get; set; }
        public string AnalyticsName { get; set; }

        /// <summary>
        /// Static, so changing it changes the fallback click sound for every button.
        /// </summary>
        public static string ClickSoundPath = "btn-click";

        /// <summary>
        /// Inits stuff when the widget awakes.
        /// Obs: Items that require access to sprites should be done in the OnStart function.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            // Runs before the sprite lookups so that a default DisabledPreset exists before
            // OnStart calls UpdateState.
            ConditionalInitCustomShader();

            Selected = false;
            Disabled = false;

            CurrentSprite = gameObject.GetComponent<tk2dBaseSprite>();
            ButtonLabel = GetChildLabel("Label");
            // The label position is stored here because ShowPrice(false) centres the label and
            // ShowPrice(true) must restore it.
            initialLablePosition = ButtonLabel != null ? ButtonLabel.transform.localPosition : Vector3.zero;
            PricePanel = GetChildTransform("PricePanel");

            if (PricePanel != null)
            {
                PriceSprite = GetChildWidget<tk2dSprite>("SpritePrice", PricePanel);
                PriceLabel = GetChildWidget<tk2dTextMesh>("LabelPrice", PricePanel);
            }

            // Captures the starting sprite name as spriteNormal, so this must run after
            // CurrentSprite is found.
            UpdateSpriteCollection();

            // Animations are registered here and first played in OnStart, so that a
            // sprite-dependent state is already set.
            SetAnimations();
            SetParticle();
        }

        /// <summary>
        /// Adds a controller for remote sprite support
        /// </summary>
        /// <returns>The RemoteSprite control component</returns>
        /// <param name="spriteResource">Sprite resource.</param>
        /// <param name="cacheType">Cache type.</param>
        /// <param name="spinner">Spinner.</param>
        public virtual RemoteSprite AddRemoteSprite(string spriteResource, DownloadController.CacheType cacheType = DownloadController.CacheType.VersionMem, ProjectSettings.SpinnerType spinner = ProjectSettings.SpinnerType.Default)
        {
            RemoteSprite = this.GetOrAddComponent<RemoteSprite>();
            RemoteSprite.Spinner = spinner;
            RemoteSprite.CacheType = cacheType;
            // Keeps the button hit-testable while the remote sprite is still loading and nothing
            // is drawn.
            ContainsEvenIfNotVisible = true;
            // A resource "icons/shop" becomes "icons/shop/normal" and "icons/shop/disabled"; the
            // mobile graphics root is prefixed later in SetSprite.
            spriteNormal = string.Format("{0}/{1}", spriteResource, "normal");
            spriteDisabled = string.Format("{0}/{1}", spriteResource, "disabled");
            return RemoteSprite; // user might want extended control over the controller
        }

        protected virtual void UpdateSpriteCollection()
        {
            try
            {
                if (CurrentSprite != null)
                {
                    if (CurrentSprite.CurrentSprite != null)
                    {
                        spriteNormal = CurrentSprite.CurrentSprite.name;
                    }

                    // Derived even when no current sprite name was read, so it can be "-disabled"
                    // on its own if spriteNormal is still null.
                    spriteDisabled = spriteNormal + "-disabled";

                    collection = CurrentSprite.Collection;
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Failed to update sprite collection: {0}", ex);
                Debug.LogException(ex);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            UpdateState();

            if (anim != null && awakeAnimation != null)
            {
                PlayAnimation(awakeAnimation);
            }
        }

        /// <summary>
        /// If no preset is provided, then load the default.
        /// </summary>
        protected void ConditionalInitCustomShader()
        {
            if (UsePreset)
            {
                customShader = this.GetOrAddComponent<CustomShader>();
                if (DisabledPreset == null)
                {
                    // Only the disabled look gets a default; NormalPreset and SelectedPreset stay
                    // null unless assigned, and UpdatePreset skips null presets.
                    DisabledPreset = ShaderPreset.LoadOrNull("Buttons/DisabledRound");
                }
            }
        }

        private void SetAnimations()
        {
            // The Animation component is added only when at least one clip is assigned; with no
            // clips, anim stays null.
            if (pressedAnimation != null || releasedAnimation != null || stationaryAnimation != null || awakeAnimation != null)
            {
                anim = gameObject.GetOrAddComponent<Animation>();
                // Clips are played explicitly by PlayAnimation, so nothing should start on load.
                anim.playAutomatically = false;
            }

            if (pressedAnimation != null)
            {
                anim.AddClip(pressedAnimation, pressedAnimation.name);
            }

            if (stationaryAnimation != null)
            {
                anim.AddClip(stationaryAnimation, stationaryAnimation.name);
            }

            if (releasedAnimation != null)
            {
                anim.AddClip(releasedAnimation, releasedAnimation.name);
            }

            if (awakeAnimation != null)
            {
                anim.AddClip(awakeAnimation, awakeAnimation.name);
            }
        }

        protected virtual void SetParticle()
        {
            if (particlePrefab != null)
            {
                particleToEmit = Instantiate(particlePrefab, transform.localPosition, Quaternion.identity);
                particleToEmit.transform.SetParent(transform);
                // The world position is set first and then the local one; the local zero is what
                // remains, centring the particle on the button.
                particleToEmit.transform.position = Vector3.zero;
                particleToEmit.transform.localPosition = Vector3.zero;

                Renderer renderer = particleToEmit.GetComponent<ParticleSystem>().GetComponent<Renderer>();
                renderer.sortingLayerName = this.GetSortingLayer();
                // One above the button's sorting order, so the particle draws over the button
                // sprite.
                renderer.sortingOrder = (this.GetSortingOrder() + 1);

                // Kept inactive until a click completes; NotifyTouched activates it and each new
                // press deactivates it again.
                particleToEmit.SetActive(false);
            }
        }

        private void PlayAnimation(AnimationClip clip)
        {
            if (clip != null)
            {
                // PlayAnimation dereferences anim, so it must only run when at least one clip made
                // SetAnimations create the component.
                anim.Stop();
                anim.Play(clip.name, PlayMode.StopAll);

                if (clip == pressedAnimation && stationaryAnimation != null)
                {
                    // The stationary loop follows only the pressed clip and starts after it ends.
                    anim.PlayQueued(stationaryAnimation.name);
                }
            }
        }

        /// <summary>
        /// Returns true if this object contains the x,y point coordinates(world point). checked against its sprite
        /// </summary>
        /// <returns><c>true</c>, if point was contained, <c>false</c> otherwise.</returns>
        /// <param name="point">Point.</param>
        public override bool ContainsPoint(Vector2 point)
        {
            // Disabled buttons never report a hit, whatever their sprite bounds.
            return (!Disabled && base.ContainsPoint(point));
        }

        /// <summary>
        /// Event when touched started. Do the scale up animation and save the position
        /// </summary>
        /// <param name="input">Input.</param>
        public override void OnTouchBegan(TaldaRio.UI.UITypes.InputData input)
        {
            // TouchPending blocks a new press while a previous click is still waiting for its
            // scale-down to finish.
            if (!Selected && !Disabled && !TouchPending)
            {
                base.OnTouchBegan(input);

                // Stops the input from reaching widgets beneath this one.
                BreakInputChain();

                if (pressedAnimation != null)
                {
                    PlayAnimation(pressedAnimation);
                }
                else
                {
                    ScaleUp();
                }

                if (particleToEmit != null)
                {
                    particleToEmit.SetActive(false);
                }

                Selected = true;
                // Selected is what later lets OnTouchEnded accept the release; a release without a
                // press here is ignored.
                TouchPending = false;

                if (OnBeginTouch != null)
                {
                    OnBeginTouch(this);
                }
            }
        }

        /// <summary>
        /// Event when touch moved in this object. Move the position and check if previous position was this one
        /// </summary>
        /// <param name="input">Input.</param>
        public override void OnTouchMoved(TaldaRio.UI.UITypes.InputData input)
        {
            if (Selected && !Disabled && !TouchPending)
            {
                base.OnTouchMoved(input);

                // Any move after the press cancels it, so this button never sees a drag end as a
                // click.
                UnTouch();
            }
        }

        /// <summary>
        /// notify that the button has been Touched. Scale down animation is done if
        /// scaledown animation is indicated then
        /// </summary>
        protected virtual void NotifyTouched()
        {
            // This guard makes the method fire at most once per release, even though it is
            // reachable from both OnTouchEnded and the scale-down finish callback.
            if (TouchPending)
            {
                WidgetContainer.PushInputEvent(this, "OnTouched", null);
                Selected = false;
                TouchPending = false;

                SoundOnClick();

                if (particleToEmit != null)
                {
                    particleToEmit.SetActive(true);
                }

                if (BlockInput)
                {
                    // Scene input is blocked as soon as the click is accepted, before validation
                    // decides whether the callbacks run.
                    GameController.GetCurrentScene().Map(currentScene =>
                    {
                        currentScene.BlockInput(BlockTime);
                    });
                }

                Action doTouch = () =>
                {
                    if (OnTouched != null)
                    {
                        OnTouched(this);
                    }

                    TaldaRio.Events.PersistentEventManager<TaldaRio.Events.GlobalEventManager>.TriggerEvent(new TaldaRio.UI.Events.ButtonClickedEvent(this));
                };

                // Third - parties should listen to this event to apply custom reactions to the button press
                // example: wait for a precondition (purchase operation etc) before applying the click 
                bool invokeWasNeeded = PersistentEventManager<GlobalEventManager>.TriggerEvent(
                    new UI.Events.ButtonClickValidateEvent(this, (isValid) =>
                {
                    if (isValid)
                    {
                        doTouch();
                    }
                }));

                // False means no listener took over validation, so the click is applied straight
                // away.
                if (!invokeWasNeeded)
                {
                    doTouch();
                }
                // Analytics are logged for every accepted release, even when validation later
                // rejects it.
                SendTouchAnaliticsEvent();
            }
        }

        void SendTouchAnaliticsEvent()
        {
            TaldaRio.Analytics.UIAnalyticsEventBuilder builder = new Analytics.UIAnalyticsEventBuilder()
                                                                            .SetUIAction(Analytics.UIAction.CLICK)
                                                                            .SetUIType(GetWidgetType())
                                                                            .SetUIPath(Path)
                                                                            .SetWidgetName(name);

            var currentScene = GameController.GetCurrentScene() as Scene;
            if (currentScene != null)
            {
                currentScene.AddEventSceneTimeParameter(builder);
            }


            // The object description is attached only when AnalyticsData is set; AnalyticsLocation
            // and AnalyticsName are not read here.
            if (AnalyticsData != null)
            {
                builder = builder.SetObjectDesc(AnalyticsData);
            }

            TaldaRio.Analytics.TalsavikAnalytics.Instance.RegisterUIEvent(builder.Build());
        }

        virtual protected TaldaRio.Analytics.UIType GetWidgetType()
        {
            return TaldaRio.Analytics.UIType.BUTTON;
        }

        virtual protected bool CanTouchEnded()
        {
            return (Selected && !Disabled && !TouchPending);
        }

        /// <summary>
        /// Event when input ended in this object. Do the scale up animation and check if this object is the one
        /// </summary>
        /// <param name="input">Input.</param>
        public override void OnTouchEnded(TaldaRio.UI.UITypes.InputData input)
        {
            // This check is usually enough to verify if the widget was Touched     
            // since the Selected flag is only set to true when touch begin over this widget
            if (CanTouchEnded())
            {
                base.OnTouchEnded(input);

                // Set before ScaleDown so that NotifyTouched, whether called now or from the scale
                // finish, passes its guard.
                TouchPending = true;
                var scene = GameController.GetCurrentScene() as Scene;
                // This casts to Scene with as and then calls Map on the result, unlike
                // NotifyTouched, which calls Map on the scene returned by GetCurrentScene.
                scene.Map(currentScene => currentScene.BlockInput(SCALE_DOWN_TIME));

                // The click is notified now when it should not wait or when no scale callback
                // would run; with both animations set, ScaleDown plays a clip instead.
                if (!TouchOnFinished || !ScaleOnTouch || (pressedAnimation != null && releasedAnimation != null))
                {
                    NotifyTouched();
                }

                ScaleDown();
            }
        }

        /// <summary>
        /// If this button can play a sound when it is clicked, this function do it.
        /// </summary>
        protected virtual void SoundOnClick()
        {
            // A Shouter, when present, replaces the direct sound so a single key drives the click
            // feedback.
            if (gameClient.Shouter != null)
            {
                gameClient.Shouter.Shout(CommonShouterKeys.ButtonClick);
            }
            else
            {
                AudioManager.Instance.PlaySound(ClickSoundPath, true, -1f, true);
            }
        }

        /// <summary>
        /// Event when input is cancelled this object. if it is selected can receive this event.
        /// </summary>
        public override void UnTouch()
        {
            base.UnTouch();

            // A disabled button is left as it is, so Disable calls UnTouch before setting
            // Disabled.
            if (!Disabled && Selected)
            {
                Selected = false;
                IsTouching = false;
                TouchPending = false;
                ScaleDown();
            }
        }

        /// <summary>
        /// Gets the game object that will be scaled up and down
        /// </summary>
        /// <returns>The scale game object.</returns>
        protected virtual GameObject GetScaleGameObject()
        {
            return base.gameObject;
        }

        protected virtual Vector2 GetDefaultScale()
        {
            return (Vector2)DefaultScale;
        }

        /// <summary>
        /// Do a sweep animation to the button big
        /// </summary>
        protected void ScaleUp()
        {
            if (pressedAnimation != null)
            {
                PlayAnimation(pressedAnimation);
            }
            else if (ScaleOnTouch)
            {
                // With no pressed clip, the stationary clip loops after the scale-up instead.
                RunAction(GetScaleUpAction().OnFinish(x =>
                {
                    if ( stationaryAnimation != null )
                    {
                        PlayAnimation(stationaryAnimation);
                    }
                }), GetScaleGameObject());
            }
        }

        /// <summary>
        /// Gets the scale up action. Subclasses can override this to change scaling setting
        /// </summary>
        /// <returns>The scale up action.</returns>
        protected virtual NodeAction GetScaleUpAction()
        {
            // Grows the button to 110% of its default x scale over SCALE_DOWN_TIME, for example
            // 1.1 at a default scale of 1.
            return NodeActionScaleTo.Create(SCALE_DOWN_TIME, 1.1f * GetDefaultScale().x, ScaleSpriteOnly);
        }

        /// <summary>
        /// Does a sweep animation to the button small.
        /// </summary>
        protected void ScaleDown()
        {
            if (pressedAnimation != null && releasedAnimation != null)
            {
                PlayAnimation(releasedAnimation);
            }

            else if (ScaleOnTouch)
            {
                // This finish callback is the deferred click path for TouchOnFinished; when the
                // button is untouched, TouchPending is already cleared, so the callback does
                // nothing.
                RunAction(GetScaleDownAction().OnFinish(x =>
                {
                    if (stationaryAnimation != null)
                    {
                        anim.Stop();
                    }

                    NotifyTouched();
                }), GetScaleGameObject());
            }
        }

        /// <summary>
        /// Gets the scale down action. Subclasses can override this to change scaling setting
        /// </summary>
        /// <returns>The scale down action.</returns>
        protected virtual NodeAction GetScaleDownAction()
        {
            return NodeActionScaleTo.Create(SCALE_DOWN_TIME, 1.0f * GetDefaultScale().x, ScaleSpriteOnly);
        }

        /// <summary>
        /// Sets the current material preset that matchs the enabled/disabled/selected state of the button
        /// </summary>
        public virtual void UpdatePreset()
        {
            // If preset is not provided, then attempt to load it.
            ConditionalInitCustomShader();

            // Disabled takes priority over selected, and selected over normal.
            var preset = Disabled ? DisabledPreset : Selected ? SelectedPreset : NormalPreset;
            if (preset != null)
            {
                customShader.SetPreset(preset);
            }
        }

        /// <summary>
        /// Updates the state of the button by setting the appropriate shader (disabled or not) and current sprite
        /// Current available sprites for the button are: buttonUp(which is used as default) and buttonDisabled
        /// </summary>
        public virtual void UpdateState()
        {
            SetSprite(Disabled ? spriteDisabled : spriteNormal);

            if (UsePreset)
            {
                UpdatePreset();
            }
        }

        /// <summary>
        /// Sets the sprite of the current button based on the provided sprite name
        /// </summary>
        /// <param name="spriteName">Sprite name.</param>
        public virtual void SetSprite(string spriteName)
        {
            if (RemoteSprite)
            {
                // Remote sprite names are resolved under "graphicsResources/mobile".
                RemoteSprite.SetSprite(Utils.CombinePaths("graphicsResources/mobile", spriteName));
            }
            else
            {
                // attempt to find first valid collection
                if (collection == null && CurrentSprite != null)
                {
                    // The collection may be missing at Awake time, so it is looked up again lazily
                    // here.
                    UpdateSpriteCollection();
                }

                // if the collection has the sprite then use it
                if (CurrentSprite != null && collection != null && collection.GetSpriteIdByName(spriteName) != -1)
                {
                    CurrentSprite.SetSprite(collection, spriteName);
                }
                else if (CurrentSprite != null && collection != null && collection.GetSpriteIdByName(spriteNormal) != -1)
                {
                    // try to lookup the sprite originally loaded(default to it)
                    CurrentSprite.SetSprite(collection, spriteNormal);
                }
            }
        }

        public void SetLabel(string text)
        {
            if (ButtonLabel != null)
            {
                ButtonLabel.text = text;
            }
        }

        public void SetPrice(Pair<CurrencyType, long> price)
        {
            if (price != null)
            {
                SetPrice(price.First, price.Second);
            }
            else
            {
                // A null pair hides the price; the currency passed is never used because the
                // amount is null.
                SetPrice(CurrencyType.Coins, (long?)null);
            }
        }

        public void SetPrice(CurrencyType currency, int? amount)
        {
            SetPrice(currency, amount == null ? (long?)null : (long)amount.Value);
        }

        public void SetPrice(CurrencyType currency, long? amount)
        {
            // If both the label and the sprite cannot be changed, then disable the price icon and show the button label centered.
            // Otherwise show the price icon and label to the left and right respectively
            if (amount == null || (PriceLabel == null && PriceSprite == null))
            {
                ShowPrice(false);
                return;
            }

            if (PriceLabel)
            {
                var val = amount == null ? 0 : amount.Value;
                if (currency == CurrencyType.Points)
                {
                    // Only Points show a unit word after the number, singular when the value is 1;
                    // other currencies rely on the icon.
                    PriceLabel.text = string.Format("{0} {1}", val.ToStringLocale(), currency.ToStringLocale(val == 1));
                }
                else
                {
                    PriceLabel.text = val.ToStringLocale();
                }
            }

            if (PriceSprite)
            {
                PriceSprite.SetSprite(currency == CurrencyType.Coins ? "coin" : "credits");
                // Points show no icon, so the sprite set just above stays hidden for them.
                PriceSprite.SetActive(currency != CurrencyType.Points);
            }

            ShowPrice(true);
        }

        /// <summary>
        /// Sets the price.
        /// </summary>
        /// <param name="currency">Currency.</param>
        /// <param name="item">Item.</param>
        public void SetPrice(CurrencyType currency, Item item)
        {
            if (item == null)
            {
                SetPrice(currency, (long?)null);
                return;
            }

            SetPrice(item.GetBestCurrency(currency));
        }

        /// <summary>
        /// Shows/Hides the price icon.
        /// </summary>
        /// <param name="show">If set to <c>true</c> show.</param>
        public void ShowPrice(bool show)
        {
            if (PricePanel)
            {
                PricePanel.SetActive(show);
                if (show)
                {
                    GridLayout layout = PricePanel.GetComponent<GridLayout>();
                    // Layout is deferred because the panel contents may have just changed size.
                    layout.Map(l => l.LayoutLater());
                }
            }

            if (ButtonLabel)
            {
                ButtonLabel.transform.localPosition = show ? initialLablePosition : Vector3.zero;
            }

            HasPrice = show;
        }

        /// <summary>
        /// Disables the button by untouching it, changing the state and the sprite.
        /// </summary>
        public void Disable()
        {
            if (!Disabled)
            {
                UnTouch();
                Disabled = true;
                UpdateState();

                // A custom disabled sprite is applied only when no disabled shader preset exists,
                // after UpdateState has already set the derived sprite.
                if (!DisabledSprite.Equals(String.Empty) && DisabledPreset == null)
                {
                    SetSprite(DisabledSprite);
                }
            }
        }

        /// <summary>
        /// Enables the button by chaning the state and the sprite
        /// </summary>
        public void Enable()
        {
            if (Disabled)
            {
                Disabled = false;
                UpdateState();

                // Mirrors Disable: a custom enabled sprite is used only when there is no normal
                // preset.
                if (!EnabledSprite.Equals(String.Empty) && NormalPreset == null)
                {
                    SetSprite(EnabledSprite);
                }
            }
        }

        /// <summary>
        /// Enables or disables the button according to the provided value
        /// </summary>
        /// <param name="enable">If set to <c>true</c> enable.</param>
        public virtual void Enable(bool enable)
        {
            if (enable)
            {
                Enable();
            }
            else
            {
                Disable();
            }
        }

        /// <summary>
        /// Updates the sprite to be used. This will update sprites for Normal and Disabled states
        /// </summary>
        /// <param name="spriteName">Sprite name.</param>
        ///  <param name="collection">(optional)The updated sprite collection to be used.</param>
        public virtual void UpdateSprite(string spriteName, tk2dSpriteCollectionData collection = null)
        {
            if (collection != null)
            {
                this.collection = collection;
            }

            spriteNormal = spriteName;
            // Replaces both state names, so a disabled look set earlier through AddRemoteSprite is
            // overwritten.
            spriteDisabled = spriteNormal + "-disabled";
            UpdateState();
        }

        protected override void OnActiveChanged(bool bEnable)
        {
            base.OnActiveChanged(bEnable);
            if (!bEnable)
            {
                // Deactivating mid-press would otherwise leave Selected set and block the next
                // press.
                UnTouch();
            }
        }
    }
}
