using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using TaldaRio.Extensions;
using TaldaRio.Helpers.CrossPlatform;
using TaldaRio.UI;
using static TaldaRio.UI.UITypes;
using Spine.Unity;
using Sfs2X.Entities.Data;
using UnityEngine;

using Input = UnityEngine.Input;
using Object = UnityEngine.Object;

namespace TaldaRio
{
  public class Node : MonoBehaviour, IUpdateHandler
  {
    #region Protected Implementation
    
    #region InitDefaultScale
    private Nullable<Vector3> defaultScale;
    public Vector3 DefaultScale
    {
      get
      {
        // Lazily captures the scale from the object the first time it is needed. If there is no
        // object, Vector3.one is returned without caching it.
        InitDefaultScale();
        return defaultScale.HasValue ? defaultScale.Value : Vector3.one;
      }
      set { defaultScale = value; }
    }
    /// <summary>
    /// Runs only while no scale has been stored. An explicit assignment through DefaultScale wins
    /// and is never overwritten.
    /// </summary>
    protected virtual void InitDefaultScale()
    {
      if (!defaultScale.HasValue)
      {
        GameObject defaultScaleObject = this.GetGameObjectSafe();
        if (defaultScaleObject)
          defaultScale = defaultScaleObject.transform.localScale;
      }
    }
    #endregion //InitDefaultScale
    
    #region Transform State
    private void CheckTransformState()
    {
      // The flag is cleared before the event is raised, so a handler that moves the transform sets
      // it again, and the change is reported on the next check.
      if (transform.hasChanged)
      {
        transform.hasChanged = false;
        if (OnTransformChanged != null) OnTransformChanged(this);
      }
    }
    #endregion
    
    #region Updates
    public void HandleUpdate()
    {
      OnUpdate();
    }

    protected virtual void OnUpdate()
    {
      CheckTransformState();
    }

    public void HandleLateUpdate()
    {
      OnLateUpdate();
    }
    
    protected virtual void OnLateUpdate()
    {
      CheckTransformState();
    }
    
    public virtual int GetUpdateOrder()
    {
      return 0;
    }

    public virtual bool CanUpdate()
    {
      return this.ValidGameObject() && isActiveAndEnabled;
    }
    #endregion // Updates

    #region Editor/Game/Runtime state
    public string Path 
    {
      get
      {
        // Reading Path clears transform.hasChanged, which CheckTransformState also reads. A Path
        // read between frames therefore consumes a change before OnTransformChanged can report it.
        if (this.path == null || transform.hasChanged)
        {
          path = this.GetGameObjectPath();
          if (transform.hasChanged) transform.hasChanged = false;
        }
        return path;
      }
    }
    private string path;
    #endregion //Editor/Game/Runtime state filter  
    #endregion // Protected Implementation

    #region Public Implementation
    #region Popup events
    public delegate void OnPopupVisibilityChangedDelegate(Popup p, bool visible);
    public static event OnPopupVisibilityChangedDelegate OnPopupVisibilityChanged;
    #endregion

    #region Transform events
    public delegate void OnTransformChangedDelegate(Node node);
    public event OnTransformChangedDelegate OnTransformChanged;
    #endregion
    
    #region Node Actions
    public List<NodeAction> RunningActions;
    #endregion //Node Actions

    #region Globals
    public static float Slomo
    {
      get { return Time.timeScale; }
      set { Time.timeScale = value; }
    }

    public static void SetSlomo(float slomo)
    {
      // Time scale changes are ignored while traveling, so they cannot interfere with it.
      if (!Traveler.IsTraveling)
        Slomo = slomo;
    }
    
    public static Scene CurrentScene
    {
      get { return GameController.GetCurrentScene(); }
    }
    
    public IShouter CurrentShouter
    {
      get { return GameClient.Instance.Shouter; }
    }
    #endregion //Globals

    #region State
    public bool IsActive
    {
      get { return ComponentExt.IsActive(this); }
    }

    public bool IsActiveInHierarchy
    {
      get { return gameObject.activeInHierarchy; }
    }
    #endregion //Node State

    #region Callbacks
    /// Post callbacks
    public Action<Node> OnPostAwake;
    public Action<Node> OnPostReset;
    public Action<Node> OnPostStart;
    public Action<Node> OnPostDie;
    public Action<Node, bool> OnPostActivate;
    public Action<Node, bool> OnPostVisilibity;
    public Action<Node, bool> OnPostPause;
    #endregion //Callbacks

    #region Initial Transform (REVIEW)
    public Vector2 InitialPosition
    {
      get; private set;
    }

    public Vector3 InitialPosition3
    {
      get; private set;
    }

    public Vector2 InitialPositionAbsolute
    {
      get; private set;
    }

    public Vector3 InitialPositionAbsolute3
    {
      get; private set;
    }

    public Vector2 InitialScale
    {
      get; private set; 
    }

    public Quaternion InitialRotation
    {
      get; private set;
    }

    public Quaternion InitialRotationAbsolute
    {
      get; private set;
    }
    #endregion //Initial Transform
    
    #region LifeCycle methods
    private delegate void LifeCycleMethodDelegate();
    
    private delegate void LifeCycleMethodBoolParamDelegate(bool b);

    /// <summary>
    /// Exceptions from overridable hooks are logged and swallowed, so the post callbacks and the
    /// rest of the Unity message still run.
    /// </summary>
    private void RunLifeCycle(LifeCycleMethodDelegate LifeCycleMethod)
    {
      try
      {
        LifeCycleMethod();
      }
      catch (Exception e)
      {
        PSLog.F(CommonLogCategories.Core, true, e)("Failed to run LifeCycleMethod");
      }
    }

    private void RunLifeCycle(LifeCycleMethodBoolParamDelegate LifeCycleMethod, bool b)
    {
      try
      {
        LifeCycleMethod(b);
      }
      catch (Exception e)
      {
        PSLog.F(CommonLogCategories.Core, true, e)("Failed to run LifeCycleMethod");
      }
    }
    
    /// <summary>Cache Values</summary>
    public void Awake()
    {
      // OnAwake runs before the initial transform is cached, so any position, scale or rotation a
      // subclass sets there is recorded as the initial value.
      RunLifeCycle(OnAwake);

      InitialPosition = transform.localPosition;
      InitialPositionAbsolute = transform.position;
      InitialPosition3 = transform.localPosition;
      InitialPositionAbsolute3 = transform.position;
      InitialScale = transform.localScale;
      InitialRotation = transform.localRotation;
      InitialRotationAbsolute = transform.rotation;

      OnPostAwake.SafeInvoke(this);
    }
    public void Reset()
    {
      RunLifeCycle(OnReset);

      OnPostReset.SafeInvoke(this);
    }
    public void Start()
    {
      RunLifeCycle(OnStart);

      OnPostStart.SafeInvoke(this);
    }

    public void OnDestroy()
    {
      // The update callback is unregistered and actions are stopped before OnDie, so no action
      // update reaches a node that is being torn down. OnDie then stops actions a second time,
      // which is harmless because the list is already empty.
      GameController.UnregisterUpdateCallback(this);
      StopAllActions();

      RunLifeCycle(OnDie);

      OnPostDie.SafeInvoke(this);
    }

    public void OnValidate()
    {
      // Runs only in the editor outside play mode. Runtime changes do not reach OnEditorChanged.
      if (!Application.isPlaying)
      {
        RunLifeCycle(OnEditorChanged);
      }
    }
    
    public void OnEnable()
    {
      RunLifeCycle(OnActiveChanged, true);
      OnPostActivate.SafeInvoke(this, true);
    }

    public void OnDisable()
    {
      RunLifeCycle(OnActiveChanged, false);
      OnPostActivate.SafeInvoke(this, false);
    }

    public void OnApplicationPause(bool pauseStatus)
    {
      RunLifeCycle(OnPauseChanged, pauseStatus);
      OnPostPause.SafeInvoke(this, pauseStatus);
    }

    protected virtual void OnPauseChanged(bool bPaused)
    {

    }

    protected virtual void OnAwake()
    {
      // The client and the default scale are captured only in play mode. In the editor gameClient
      // stays null, and ClearServerListeners handles that case.
      if (Application.isPlaying)
      {
        gameClient = GameClient.Instance;
        InitDefaultScale();
      }

    }
    protected virtual void OnReset()
    {

    }

    protected virtual void OnStart()
    {
      // Server commands are registered in Start, after every Awake, so subclasses can rely on
      // their own Awake state when they subscribe.
      RegisterServerCommands();
    }

    protected virtual void OnDie()
    {
      StopAllActions();
      // Removes every server listener this instance registered, so the client keeps no handlers on
      // a destroyed object.
      ClearServerListeners();
    }

    protected virtual void OnEditorChanged()
    {

    }
    protected virtual void OnActiveChanged(bool bEnable)
    {

    }
    #endregion //LifeCycle methods

    #region Visibility methods
    public void OnBecameInvisible()
    {
      RunLifeCycle(OnVisibilityChanged, false);
      OnPostVisilibity.SafeInvoke(this, false);
    }

    public void OnBecameVisible()
    {
      RunLifeCycle(OnVisibilityChanged, true);
      OnPostVisilibity.SafeInvoke(this, true);
    }

    protected virtual void OnVisibilityChanged(bool visible)
    {
    }
    #endregion //Visibility methods

    #region Physics Methods
    public virtual void SetCollisions(bool enable)
    {
      if (GetComponent<Rigidbody>() != null)
      {
        GetComponent<Rigidbody>().detectCollisions = enable;
        // Waking or sleeping the body makes the change take effect at once, not at the next
        // contact. A Rigidbody2D has no detectCollisions, so only its sleep state changes.
        if (enable) GetComponent<Rigidbody>().WakeUp();
        else GetComponent<Rigidbody>().Sleep();
      }

      if (GetComponent<Rigidbody2D>() != null)
      {
        if (enable) GetComponent<Rigidbody2D>().WakeUp();
        else GetComponent<Rigidbody2D>().Sleep();
      }
    }

    public virtual bool HasCollisions()
    {
      // A 3D body counts as colliding if it is awake or still detects collisions. A 2D body counts
      // only while awake.
      return (GetComponent<Rigidbody>() != null && (!GetComponent<Rigidbody>().IsSleeping() || GetComponent<Rigidbody>().detectCollisions)) ||
                           (GetComponent<Rigidbody2D>() != null && !GetComponent<Rigidbody2D>().IsSleeping()) ;
    }
    #endregion

    #region ServerEvents
    protected GameClient gameClient;

    /// <summary>
    /// Register runtime server commands
    /// </summary>
    protected virtual void RegisterServerCommands()
    {


    }

    public T GetShouter<T>() where T : IShouter
    {
      return gameClient.GetShouter<T>();
    }

    public T GetAnimManager<T>() where T : IAnimationManager
    {
      return gameClient.GetAnimManager<T>();
    }
 
    protected void SubscribeToServerEvent(string name, Action<ServerCommand> handler)
    {
      gameClient.RegisterServerListener(this, name, handler);
    }

    protected void SubscribeToServerExtension(string name, Action<ISFSObject> handler)
    {
      // Extension responses carry their payload under the "params" key. The handler gets null if
      // that entry is not an ISFSObject.
      gameClient.RegisterServerListener(this, name, (command) => { handler(command.SmartFoxEvent.Params["params"] as ISFSObject); });
    }

    protected void UnsubscribeToServerEvent(string name)
    {
      gameClient.UnregisterServerListener(this, name);
    }

    /// <summary>
    /// Removes all server listeners for this class instance
    /// </summary>
    public virtual void ClearServerListeners()
    {
      if (gameClient != null)
        gameClient.UnregisterServerListener(this);
    }
    #endregion //ServerEvents

    #region View processing

    public void ScaleToFitInScreen()
    {
      Rect nativeScreenRect = ScreenUtils.GetNativeScreenRect();
      Rect currentScreenRect = ScreenUtils.GetScreenRect();
      // Example: a 16:9 native rect (1.78) on a 4:3 screen (1.33) gives 0.75, so the node shrinks
      // to 0.75. Screens as wide as native or wider are never scaled up.
      float nativeRatio = nativeScreenRect.width / nativeScreenRect.height;
      float currentRatio = currentScreenRect.width / currentScreenRect.height;
      float currRatioScalable = currentRatio / nativeRatio;

      // UpdateScale also stores the value as DefaultScale, so later readers see the fitted scale.
      // A Vector2 argument leaves z at 0.
      if (currRatioScalable < 1.0f)
        UpdateScale(new Vector2(currRatioScalable, currRatioScalable));
    }

    public void UpdateScale(Vector3 scale)
    {
      DefaultScale = scale;
      gameObject.transform.localScale = DefaultScale;
    }
    #endregion View processing

    #region General Widget Getters
    /// <summary>
    /// Only returns transforms with an associated gameobject.
    /// </summary>
    /// <param name="targetTransform">name of the gameobject</param>
    /// <returns></returns>
    public Transform GetTransform(string targetTransform)
    {
      return GetWidget<Transform>(targetTransform);
    }

    /// <summary>
    /// Returns the gameobject with the given name
    /// </summary>
    /// <param name="targetGameObject">name of the gameobject</param>
    /// <returns></returns>
    public GameObject GetGameObject(string targetGameObject)
    {
      Transform t = GetWidget<Transform>(targetGameObject);
      return t == null ? null : t.gameObject;
    }

    public tk2dBaseSprite GetBaseSprite(string sprite)
    {
      return GetWidget<tk2dBaseSprite>(sprite);
    }

    public tk2dSprite GetSprite(string sprite)
    {
      return GetWidget<tk2dSprite>(sprite);
    }

    public tk2dSlicedSprite GetSlicedSprite(string sprite)
    {
      return GetWidget<tk2dSlicedSprite>(sprite);
    }

    public Button GetButton(string button)
    {
      return GetWidget<Button>(button);
    }

    public CheckBox GetCheckBox(string checkBox)
    {
      return GetWidget<CheckBox>(checkBox);
    }

    public tk2dTextMesh GetLabel(string label)
    {
      return GetWidget<tk2dTextMesh>(label);
    }

    public Avatar GetAvatar(string avatar)
    {
      return GetWidget<Avatar>(avatar);
    }

    public Node GetNode(string node)
    {
      return GetWidget<Node>(node);
    }

    public ParticleSystem GetParticleSystem(string targetParticleEmitter)
    {
      return GetWidget<ParticleSystem>(targetParticleEmitter);
    }

    /// <summary>Get a component on the object with the given name. Does not check children</summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="widgetName">Name of the widget to look for</param>
    /// <returns></returns>
    public T GetWidget<T>(string widgetName) where T : Component
    {
      T targetComponent = null;

      // GameObject.Find searches the whole scene, not just this node, and finds only active
      // objects. A name containing '/' is treated as a path.
      GameObject widget = GameObject.Find(widgetName);
      if (widget != null)
      {
        targetComponent = widget.GetComponent<T>();
      }
      return targetComponent;
    }

    public Transform GetChildTransform(string transform)
    {
      return GetChildWidget<Transform>(transform);
    }

    public RectTransform GetChildRectTransform(string transform)
    {
      return GetChildWidget<RectTransform>(transform);
    }

    public AnchorTransform GetChildAnchorTransform(string transform)
    {
      return GetChildWidget<AnchorTransform>(transform);
    }

    public GameObject GetChildGameObject(string gameObject)
    {
      return GetChildWidget<Transform>(gameObject).NullChain(t => t.gameObject);
    }

    public tk2dSprite GetChildSprite(string sprite)
    {
      return GetChildWidget<tk2dSprite>(sprite);
    }

    public tk2dSlicedSprite GetChildSlicedSprite(string sprite)
    {
      return GetChildWidget<tk2dSlicedSprite>(sprite);
    }

    public tk2dBaseSprite GetChildBaseSprite(string sprite)
    {
      return GetChildWidget<tk2dBaseSprite>(sprite);
    }

    public Button GetChildButton(string button)
    {
      return GetChildWidget<Button>(button);
    }

    public CheckBox GetChildCheckBox(string checkBox)
    {
      return GetChildWidget<CheckBox>(checkBox);
    }

    public Label GetChildPsLabel(string label)
    {
      return GetChildWidget<Label>(label);
    }

    public tk2dTextMesh GetChildLabel(string label)
    {
      return GetChildWidget<tk2dTextMesh>(label);
    }

    public Avatar GetChildAvatar(string avatar)
    {
      return GetChildWidget<Avatar>(avatar);
    }

    public Node GetChildNode(string node)
    {
      return GetChildWidget<Node>(node);
    }

    public ParticleSystem GetChildParticleSystem(string targetParticleEmitter)
    {
      return GetChildWidget<ParticleSystem>(targetParticleEmitter);
    }

    public T GetChildWidget<T>(string widgetName) where T : Component
    {
      return GetChildWidget<T>(widgetName, gameObject);
    }

    public T GetChildWidget<T>(string widgetName, Component parent) where T : Component
    {
      return GetChildWidget<T>(widgetName, parent.GetGameObjectSafe());
    }

    /// <summary>Get a child by name, finds the first instance per name type. Can search for enabled and disabled objects. Can search for enabled and disabled widgets.</summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="widgetName">The name of the widget that should be found</param>
    /// <param name="parent">The parent whose children to search through</param>
    /// <returns></returns>
    public T GetChildWidget<T>(string widgetName, GameObject parent) where T : Component
    {
      try
      {
        T x = null;
        GameObject xObject = null;
        // transform.Find checks direct children, or a path if the name contains '/'. Inactive
        // children are found too. Only then is a depth-first search by exact name done.
        Transform directChild = parent.transform.Find(widgetName);
        if (directChild) {
          xObject = directChild.gameObject;
        } 
        if (!xObject)
        {
          xObject = GetFirstChildByNameRecursive(parent, widgetName);
        }
        
        if (xObject != null)
        {
          x = xObject.GetComponent<T>();
        }
        return x;
      }
      catch (Exception e)
      {
        DebugUtils.LogException(e);
        return null;
      }
    }
    
    /// <summary>Retrieves a list of all objects with the given component name. It also searches through any inactive parents. Does not search through children.</summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="parent"></param>
    /// <returns></returns>
    public List<T> GetAllChildrenWidget<T>(GameObject parent) where T : class
    {
      return GetAllChildrenWidget<T>(parent, false);
    }

    public List<T> GetAllChildrenWidget<T>(GameObject parent, bool onlyActive) where T : class
    {
      List<T> widgetList = new List<T>();
      // A null parent means this node. Only direct children are checked, and onlyActive filters on
      // activeInHierarchy.
      GameObject widgetObject = parent ?? gameObject;
      
      foreach (Transform child in widgetObject.transform)
      {
        T widget = child.GetComponent<T>();
        if (widget != null)
        {
          if (!onlyActive || child.gameObject.activeInHierarchy)
            widgetList.Add(widget);
        }
      }
      return widgetList;
    }

    /// Only for children top level Widgets. Do not use for recursive searching.
    /// This method will ignore the Max Depth setting and search all active children
    /// of all selected depth, but will not look into child widgets.
    /// Eg.: If a widget is found at level = 2, we won't search for any possible widget
    /// at level 3. Useful for seeking for very specific and spaced out widgets.
    public static List<IInputHandler> GetAllChildrenInputProcessors(GameObject parent, int depth = 1)
    {
      List<IInputHandler> inputHandler = new List<IInputHandler>();

      foreach (Transform child in parent.transform)
      {
        Widget[] widgets = child.GetComponents<Widget>();
        if (widgets != null && widgets.Length > 0)
        {
          if (child.gameObject.activeInHierarchy)
          {
            inputHandler.AddRange(widgets);
            
            // Depth counts only levels where widgets were found. Children without widgets are
            // searched with the same depth, so widgets can be any number of plain objects deep.
            // Inactive widget objects are skipped along with their subtrees.
            if (depth > 1)
              inputHandler.AddRange(GetAllChildrenInputProcessors(child.gameObject, depth - 1));
          }
        }
        else
        {
          inputHandler.AddRange(GetAllChildrenInputProcessors(child.gameObject, depth));
        }
      }
      
      return inputHandler;
      
    }

    public List<T> GetAllChildrenWidgetRecursive<T>(GameObject parent, string widgetName = null) where T : Component
    {
      return GetAllChildrenWidgetRecursive<T>(parent, false, widgetName);
    }

    public List<T> GetAllChildrenWidgetRecursive<T>(GameObject parent, bool onlyActive, string widgetName = null) where T : Component
    {

      List<T> widgetList = new List<T>();
      GameObject widgetObject = parent ?? gameObject;
      
      foreach (Transform child in widgetObject.transform)
      {
        T widget = child.GetComponent<T>();
        if (widget != null)
        {
          if (!onlyActive || widget.gameObject.activeInHierarchy)
          {
            if (string.IsNullOrEmpty(widgetName) || widget.name.Equals(widgetName))
              widgetList.Add(widget);
          }
        }

        if (child.gameObject != null)
        {
          // Recurses into every child, whether active or not, so inactive parents are searched.
          // onlyActive filters only the results.
          widgetList.AddRange(GetAllChildrenWidgetRecursive<T>(child.gameObject, onlyActive, widgetName));
        }
      }
      return widgetList;
    }

    private static GameObject GetFirstChildByNameRecursive(GameObject gameObject, string childName)
    {
      GameObject xObject = null;
      Transform directChild = gameObject.transform.Find(childName);
      if (directChild) 
      {
        xObject = directChild.gameObject;
      }
      if (!xObject)
      {
        foreach (Transform child in gameObject.transform)
        {
          // The depth-first order means the first match in sibling order wins, even if a shallower
          // match exists under a later sibling.
          xObject = child.gameObject.name == childName ? child.gameObject : GetFirstChildByNameRecursive(child.gameObject, childName);
          if (xObject)
            break;
        }
      }

      return xObject;
    }
    #endregion //Widget Commands

    #region Image Processing
    protected static int activeDownloads = 0;

    protected static int PendingDownloads()
    {
      return activeDownloads;
    }
    /// <summary>
    /// Downloads the resources graphics from the Server.
    /// </summary>
    /// <param name="url">Url relative to the graphics server.</param>
    /// <param name="imgHolder">Game Object where the image will be applied.</param>
    /// <param name="cacheType">Cache type.</param>
    /// <param name="cacheValue">Cache value.</param>
    /// <param name="size">Image size.</param>
    /// <param name="OnCompleted">On completed callback.</param>
    public void DownloadGraphicsResources(string url, GameObject imgHolder,
                       DownloadController.CacheType cacheType = DownloadController.CacheType.ExpireTime,
                       object cacheValue = null, Vector2 size = new Vector2(),
                       Action<bool, GameObject> OnCompleted = null)
    {
      DownloadImage(Utils.CombinePaths("graphicsResources", ProjectSettings.GetParentName(), url), imgHolder, cacheType, cacheValue, size, OnCompleted);
    }

    /// <summary>
    /// Downloads image from server or cached file.
    /// The function can cache the downloaded texture. Use DownloadController.memorycache or gfx=h to cache on device memory and
    /// DownloadController.filecache or gfx=g to cache on disk.
    /// For memory cache, use a cache value number to define the number of seconds the file will be cached. Dafault 1 hour
    /// For file cache, set a string value with a release SDK to check update. Dafault always consider the same game release but check localization.
    /// Use DownloadController.nocache or gfx=n for no cache at all.
    /// You can also prepend v* to adjust the longevity of the cache. e.g.: gfx=v15m||gfx=v3d||gfx=v2w
    /// </summary>
    /// <param name="url">Url.</param>
    /// <param name="imgHolder">Image hold.</param>
    /// <param name="cacheType">Cache type.</param>
    /// <param name="cacheValue">Cache value.</param>
    /// <param name="size">Size.</param>
    /// <param name="OnCompleted">On loaded.</param>
    public void DownloadImage(string url, GameObject imgHolder,
                              DownloadController.CacheType cacheType = DownloadController.CacheType.ExpireTime,
                              object cacheValue = null, Vector2 size = new Vector2(),
                              Action<bool, GameObject> OnCompleted = null)
    {
      // No download starts for a missing holder or an inactive node. The callback is still called,
      // with failure and a null object.
      if (imgHolder == null || !ComponentExt.IsActive(this))
      {
        if (OnCompleted != null)
          OnCompleted(false, null);
        return;
      }

      
      DownloadController downloader = GameController.GetInstance().DownloadController;

      // Cache image size to scale texture
      float prevRatio;
      // The aspect ratio of the holder is captured before downloading, so the new texture can be
      // fitted to the same on-screen shape. For example, a mesh 2 units wide and 1 high at scale
      // (1,1) gives prevRatio 2.
      Vector2 prevScale = imgHolder.transform.localScale;
      Mesh mesh = imgHolder.GetComponent<MeshFilter>().NullChain(f => f.sharedMesh);
      if (mesh != null)
      {
        prevRatio = mesh.bounds.size.x / mesh.bounds.size.y;
        prevRatio *= prevScale.x / prevScale.y;
      }
      else
      {
        // Without a MeshFilter, the renderer's world bounds are used. They already include the
        // scale, so no scale factor is applied.
        prevRatio = imgHolder.GetComponent<Renderer>().bounds.size.x / imgHolder.GetComponent<Renderer>().bounds.size.y;

        Debug.LogWarning(imgHolder.name
                         + " should already contain a MeshFilter", gameObject);
      }


      // A null cacheValue becomes 3600, matching the one-hour default named in the summary.
      if (cacheValue == null)
        cacheValue = 3600;

      // Counts downloads in flight across all nodes. It is decremented in the callback on both
      // success and failure.
      activeDownloads++;
      downloader.DownloadImage(url, cacheType, cacheValue,
                               (success, texture) =>
      {
        // The holder can be destroyed while the download runs. In that case the callback gets a
        // failure, with Unity's destroyed-object reference.
        if (success && texture != null && imgHolder != null)
        {
          RenderUtils.ConvertToQuadMesh(imgHolder);
          RenderUtils.CreateSpriteFromTexture(texture, imgHolder.GetComponent<Renderer>());

          // Fit new texture size to original image size
          Vector2 newSize = size.x > 0 && size.y > 0 ? size : prevScale;
          float ratioRatio = (float)texture.width / (float)texture.height;
          newSize.x *= ratioRatio / prevRatio;
          imgHolder.transform.localScale = newSize;

          if (OnCompleted != null)
            OnCompleted(true, imgHolder);
        }
        else
        {
          if (OnCompleted != null)
            OnCompleted(false, imgHolder);
        }
        activeDownloads--;
      }, true);
    }

    #endregion //IMAGE CALLBACKS

    #region Actions
    public virtual bool RunAction(NodeAction action, Component comp)
    {
      return RunAction(action, comp.GetGameObjectSafe());
    }
    
    public virtual bool RunAction(NodeAction action, GameObject GameObject = null)
    {
      // Actions never run in edit mode, and StopAllActions does nothing there either.
      if (!Application.isPlaying)
        return false;

      GameController gameController = GameController.Instance;
      if (action != null && gameController != null)
      {
        if (RunningActions == null)
          RunningActions = new List<NodeAction>();

        // The index is taken before Add, so it points at the new action.
        int index = RunningActions.Count;
        RunningActions.Add(action);

        // A null target makes this node's own object the action's target.
        RunningActions[index].GameObject = GameObject ?? gameObject;
        RunningActions[index].Run();
        // Registers the node with the controller so that UpdateActions is driven each frame.
        // StopAllActions and StopAction remove it again once no actions remain.
        gameController.AddNode(this);

        return true;
      }
      Scene scene = GameController.GetCurrentScene();
      PSLog.L(CommonLogCategories.NodeActions)(PSLog.Format("Failed to run action =>  action: {0} - scene: {1}", action == null ? "MISSING ACTION" : action.ToString(), scene != null ? scene.ToString() : "MISSING SCENE"));
      return false;
    }
    
    public virtual void StopAllActions()
    {
      if (!Application.isPlaying)
        return;

      GameController gameController = GameController.Instance;
      if (RunningActions != null && gameController != null)
      {
        for (int i = 0; i < RunningActions.Count; i++)
        {
          // Each action is stopped before the list is cleared. The argument passed to Stop is
          // given here as true.
          RunningActions[i].Stop(true);
        }

        RunningActions.Clear();
        gameController.RemoveNode(this);
      }
    }

    public virtual void StopAction<T>(T action = default(T), string actionTag = null) where T : NodeAction
    {
      // With nothing running, the node is still removed from the controller, so a stale
      // registration is dropped.
      if (!HasRunningActions())
      {
        GameController gameController = GameController.Instance;
        if (gameController != null)
          gameController.RemoveNode(this);
        
        return;
      }
        
      // An explicit instance is removed without being stopped. Otherwise every entry whose exact
      // type is T is removed, and derived types do not match. A null tag matches any tag, and null
      // entries are removed as well.
      if (action != null)
        RunningActions.Remove(action);
      else
      {
        for (int i = RunningActions.Count - 1; i >= 0; i--)
        {
          NodeAction runningAction = RunningActions[i];
          if (runningAction == null || (typeof(T) == runningAction.GetType() && (actionTag == null || actionTag == runningAction.Tag)))
            RunningActions.RemoveAt(i);  
        }

      }

      if (!HasRunningActions())
      {
        GameController gameController = GameController.Instance;
        if (gameController != null)
          gameController.RemoveNode(this);
      }
    }

    public virtual bool UpdateActions(float deltaSeconds)
    {
      // Returns false without ticking when the node is inactive or disabled. The actions stay in
      // the list and continue when the node is enabled again.
      if (RunningActions != null && RunningActions.Count > 0 && IsActive && enabled)
      {
        // Iterates backwards so removals do not shift entries still to be visited. The bounds
        // check covers an action's Update removing other actions from this list.
        for (int i = RunningActions.Count - 1; i >= 0; --i)
        {
          if (i >= RunningActions.Count)
            continue;

          NodeAction action = RunningActions[i];

          if (action != null) 
            action.Update(deltaSeconds);

          if (action == null || action.HasFinished)
            RunningActions.Remove(action);
        }

        if (RunningActions.Count == 0)
        {
          GameController gameController = GameController.Instance;
          if (gameController != null)
            gameController.RemoveNode(this);
        }

        return true;
      }

      return false;
    }

    public bool HasRunningActions()
    {
      return RunningActions != null && RunningActions.Count > 0;
    }

    public virtual void SetOpacity(float opacity)
    {
      this.SetCompOpacity(opacity);
    }

    public void SetColor(Color color)
    {
      this.SetCompColor(color);
    }

    /// <summary>
    /// Takes alpha from the first kind of component found, in the order 2D Toolkit sprite, text
    /// mesh, SpriteRenderer, Spine skeleton. Returns 1 if none of these is found.
    /// </summary>
    public float GetOpacity()
    {
      tk2dBaseSprite spr = GetComponentInChildren<tk2dBaseSprite>();

      if (spr != null)
        return spr.color.a;

      tk2dTextMesh label = GetComponentInChildren<tk2dTextMesh>();

      if (label != null)
        return label.color.a;
      
      SpriteRenderer hudSprite = GetComponentInChildren<SpriteRenderer>();

      if (hudSprite != null)
        return hudSprite.color.a;

      SkeletonAnimation character = GetComponentInChildren<SkeletonAnimation>();
      if (character != null)
        return character.Skeleton.A;

      return 1;
    }
    
    //NODE ACTIONS
    private NodeAction showHideAnim;
    public void ShowNode(bool show, float duration = .4f, Action onFinished = null, Interpolator interpolator = null)
    {
      // Hiding an already inactive node completes at once, and onFinished is still called.
      if (!IsActive && !show)
      {
        if (onFinished != null)
        {
          onFinished();
        }

        return;
      }

      // A running show or hide is cancelled first, so two scale animations never run at the same
      // time.
      if (showHideAnim != null)
      {
        StopAction(showHideAnim);
      }


      this.SetActive(true);
      // Showing starts from zero scale and hiding starts from one, so the animation always starts
      // from a fixed scale, not from the current one.
      transform.localScale = show ? Vector3.zero : Vector3.one;
      showHideAnim = NodeActionFactory.CreateShowHideNodeAnim(this, show, duration, interpolator);
      RunAction(showHideAnim.OnFinish((a) =>
      {
        if (onFinished != null)
        {
          onFinished();
        }
      }));
    }
    
    private NodeAction fadeAnim;
    public void Fade(bool fadeIn, float duration = .125f, Action onFinished = null)
    {
      // An inactive node skips the fade but still reports completion.
      if (!IsActive)
      {
        onFinished.SafeInvoke();
        return;
      }

      if (fadeAnim != null)
      {
        StopAction(fadeAnim);
      }

      fadeAnim = fadeIn ? NodeActionFadeIn.Create(duration) : NodeActionFadeOut.Create(duration);
      RunAction(fadeAnim.OnFinish((a) => onFinished.SafeInvoke()));
    }
    
    protected virtual GameObject InstantiateObject(GameObject go)
    {
      return InstantiateObject(go, transform);
    }

    protected virtual GameObject InstantiateObject(GameObject go, Transform parent)
    {
      return InstantiateObject(go, parent, Vector2.zero);
    }

    protected virtual GameObject InstantiateObject(GameObject go, Transform parent, Vector3 newPos)
    {
      GameObject newObject = Instantiate(go) as GameObject;
      newObject.transform.parent = parent;
      // The new object copies the parent's local scale, and the sorting order of this node is
      // raised afterwards.
      newObject.transform.localScale = parent.localScale;
      newObject.transform.localPosition = newPos;
      UpdateSortingOrder();

      return newObject;
    }

    public void DisableNode()
    {
      this.SetActive(false);
    }
    #endregion //Actions

    #region Pop-Ups
    protected class PopupTag
    {
      public readonly Type PopupType;
      public readonly string Tag;

      public PopupTag(Type popupType, string tag)
      {
        PopupType = popupType;
        Tag = tag;
      }
    }

    protected static readonly List<PopupTag> _loadingPopups = new List<PopupTag>();
    private static int numLoadingPopups = 0;
    protected static List<WidgetContainer> openWidgetContainers = new List<WidgetContainer>(8);

    private void DumpLoadingPopups(string prefix)
    {
      Debug.Log(string.Format("[{0}] Loading Popups", prefix));
      foreach (PopupTag tagType in Node._loadingPopups)
      {
        Debug.Log(string.Format(" > {0}, {1}", tagType.PopupType, tagType.Tag));
      }
    }

    /// <summary>
    /// Opens a popup if it is not already opened.
    /// </summary>
    /// <param name='onPopupLoaded'>
    /// Handler to be called once the popup as been loaded.
    /// Use this handler if you need to access the popup after it 
    /// was instantiated.
    /// </param>
    /// <param name='onPreDestroy'>
    /// Handler to be notified when the popup is about to be closed/destroyed.
    /// </param>
    /// <param name='popupTag'>
    /// An optional tag used to close instances of the popup via 
    /// BasicScene.ClosePopup(popupTag)
    /// </param>
    /// <param name='prefabName'>
    /// An optional name used as an alternative for the prefab name.
    /// </param>
    /// <typeparam name='T'>
    /// </typeparam>
    public bool OpenPopupUnique<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
      return OpenPopupUnique("Prefabs/Popups", onPopupLoaded, onPreDestroy, popupTag, prefabName);
    }
    
     /// <summary>
     /// Opens a popup if it is not already opened.
     /// </summary>
     /// <param name='onPopupLoaded'>
     /// Handler to be called once the popup as been loaded.
     /// Use this handler if you need to access the popup after it 
     /// was instantiated.
     /// </param>
     /// <param name='onPreDestroy'>
     /// Handler to be notified when the popup is about to be closed/destroyed.
     /// </param>
     /// <param name='popupTag'>
     /// An optional tag used to close instances of the popup via 
     /// BasicScene.ClosePopup(popupTag)
     /// </param>
     /// <param name='prefabName'>
     /// An optional name used as an alternative for the prefab name.
     /// </param>
     /// <typeparam name='T'>
     /// </typeparam>
     public bool OpenPopupUniqueGame<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
       return OpenPopupUnique(ProjectSettings.GetResourceFolder() + "/Prefabs/Popups", onPopupLoaded, onPreDestroy, popupTag, prefabName);
    }

    /// <summary>
    /// Opens a popup if it is not already opened.
    /// </summary>
    /// <param name='root'>
    /// Path to where the popup resource is placed
    /// </param>
    /// <param name='onPopupLoaded'>
    /// Handler to be called once the popup as been loaded.
    /// Use this handler if you need to access the popup after it 
    /// was instantiated.
    /// </param>
    /// <param name='onPreDestroy'>
    /// Handler to be notified when the popup is about to be closed/destroyed.
    /// </param>
    /// <param name='popupTag'>
    /// An optional tag used to close instances of the popup via 
    /// BasicScene.ClosePopup(popupTag)
    /// </param>
    /// <param name='prefabName'>
    /// An optional name used as an alternative for the prefab name.
    /// </param>
    /// <typeparam name='T'>
    /// </typeparam>
    public bool OpenPopupUnique<T>(string root, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
      // Returns false, without loading anything, while a popup of this type is loading or already
      // open and not closing. With a null tag, a popup with any tag counts.
      if (IsPopupOpen<T>(popupTag))
      {
        return false;
      }
      OpenPopup(root, onPopupLoaded, onPreDestroy, popupTag, prefabName);
      return true;
    }

    /// <summary>
    /// Opens a popup.
    /// </summary>
    /// <param name='onPopupLoaded'>
    /// Handler to be called once the popup as been loaded.
    /// Use this handler if you need to access the popup after it 
    /// was instantiated.
    /// </param>
    /// <param name='onPreDestroy'>
    /// Handler to be notified when the popup is about to be closed/destroyed.
    /// </param>
    /// <param name='popupTag'>
    /// An optional tag used to close instances of the popup via 
    /// BasicScene.ClosePopup(popupTag)
    /// </param>
    /// <param name='prefabName'>
    /// An optional name used as an alternative for the prefab name.
    /// </param>
    /// <typeparam name='T'>
    /// </typeparam>
    public void OpenPopup<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
      // Combining delegates with null gives just the Open lambda. When a handler is given, it runs
      // first and Open runs after it, so setup code in the handler is applied before the popup
      // opens.
      LoadPopup<T>(onPopupLoaded + ((p) => p.Open()), onPreDestroy, popupTag, prefabName);
    }
    
    public void OpenPopupGame<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
       
       LoadPopupGame<T>(onPopupLoaded + ((p) => p.Open()), onPreDestroy, popupTag, prefabName);
    }
    
    
    /// <summary>
    /// Opens a popup.
    /// </summary>
    /// <param name='root'>
    /// Path to where the popup resource is placed
    /// </param>
    /// <param name='onPopupLoaded'>
    /// Handler to be called once the popup as been loaded.
    /// Use this handler if you need to access the popup after it 
    /// was instantiated.
    /// </param>
    /// <param name='onPreDestroy'>
    /// Handler to be notified when the popup is about to be closed/destroyed.
    /// </param>
    /// <param name='popupTag'>
    /// An optional tag used to close instances of the popup via 
    /// BasicScene.ClosePopup(popupTag)
    /// </param>
    /// <param name='prefabName'>
    /// An optional name used as an alternative for the prefab name.
    /// </param>
    /// <typeparam name='T'>
    /// </typeparam>
    public void OpenPopup<T>(string root, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
      LoadPopup<T>(root, onPopupLoaded + ((p) => p.Open()), onPreDestroy, popupTag, prefabName);
    }
    
    public void OpenPopup<T>(string root, Vector2 position, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
      LoadPopup<T>(root, position, onPopupLoaded + ((p) => p.Open()), onPreDestroy, popupTag, prefabName);
    }

    IEnumerator OpenPopupAsync<T>(string root, Vector2 position, Action<T> onPopupLoaded, Popup.OnPopupDelegate onPreDestroy, string popupTag = null, string prefabName = null)
        where T : Popup
    {
      return LoadPopupAsync<T>(root, position, onPopupLoaded + ((p) => p.Open()), onPreDestroy, popupTag, prefabName);
    }
    
    /// <summary>
    /// Loads a popup.
    /// </summary>
    /// <param name='onPopupLoaded'>
    /// Handler to be called once the popup as been loaded.
    /// Use this handler if you need to access the popup after it 
    /// was instantiated.
    /// </param>
    /// <param name='onPreDestroy'>
    /// Handler to be notified when the popup is about to be closed/destroyed.
    /// </param>
    /// <param name='popupTag'>
    /// An optional tag used to close instances of the popup via 
    /// BasicScene.ClosePopup(popupTag)
    /// </param>
    /// <param name='prefabName'>
    /// An optional name used as an alternative for the prefab name.
    /// </param>
    /// <typeparam name='T'>
    /// </typeparam>
    public void LoadPopup<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
      LoadPopup("Prefabs/Popups", onPopupLoaded, onPreDestroy, popupTag, prefabName);
    }
        
    /// <summary>
    /// Opens a popup.
    /// </summary>
    /// <param name='onPopupLoaded'>
    /// Handler to be called once the popup as been loaded.
    /// Use this handler if you need to access the popup after it 
    /// was instantiated.
    /// </param>
    /// <param name='onPreDestroy'>
    /// Handler to be notified when the popup is about to be closed/destroyed.
    /// </param>
    /// <param name='popupTag'>
    /// An optional tag used to close instances of the popup via 
    /// BasicScene.ClosePopup(popupTag)
    /// </param>
    /// <param name='prefabName'>
    /// An optional name used as an alternative for the prefab name.
    /// </param>
    /// <typeparam name='T'>
    /// </typeparam>
    public void LoadPopupGame<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
      LoadPopup(ProjectSettings.GetResourceFolder() + "/Prefabs/Popups", onPopupLoaded, onPreDestroy, popupTag, prefabName);
    }

    /// <summary>
    /// Opens a popup.
    /// </summary>
    /// <param name='root'>
    /// Path to where the popup resource is placed
    /// </param>
    /// <param name='onPopupLoaded'>
    /// Handler to be called once the popup as been loaded.
    /// Use this handler if you need to access the popup after it 
    /// was instantiated.
    /// </param>
    /// <param name='onPreDestroy'>
    /// Handler to be notified when the popup is about to be closed/destroyed.
    /// </param>
    /// <param name='popupTag'>
    /// An optional tag used to close instances of the popup via 
    /// BasicScene.ClosePopup(popupTag)
    /// </param>
    /// <param name='prefabName'>
    /// An optional name used as an alternative for the prefab name.
    /// </param>
    /// <typeparam name='T'>
    /// </typeparam>
    public void LoadPopup<T>(string root, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
      LoadPopup(root, Vector2.zero, onPopupLoaded, onPreDestroy, popupTag, prefabName);
    }
        
    /// <summary>
    /// Opens a popup.
    /// </summary>
    /// <param name='root'>
    /// Path to where the popup resource is placed
    /// </param>
    /// <param name='onPopupLoaded'>
    /// Handler to be called once the popup as been loaded.
    /// Use this handler if you need to access the popup after it 
    /// was instantiated.
    /// </param>
    /// <param name='onPreDestroy'>
    /// Handler to be notified when the popup is about to be closed/destroyed.
    /// </param>
    /// <param name='popupTag'>
    /// An optional tag used to close instances of the popup via 
    /// BasicScene.ClosePopup(popupTag)
    /// </param>
    /// <param name='prefabName'>
    /// An optional name used as an alternative for the prefab name.
    /// </param>
    /// <typeparam name='T'>
    /// </typeparam>
    public void LoadPopup<T>(string root, Vector2 position, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null)
        where T : Popup
    {
      StartCoroutine(LoadPopupAsync(root, position, onPopupLoaded, onPreDestroy, popupTag, prefabName));
    }

    /// <summary>
    /// Instantiates the popup, safe-guarding against an exception.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="popupName"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    private T InstantiatePopup<T>(Object prefab, string popupName) where T : Popup
    {
      try
      {
        // A cast or instantiate failure is logged and returns null, and CreatePopup then skips
        // setup. A prefab without a T component also yields null.
        return ((GameObject)Instantiate(prefab)).GetComponent<T>();
      }
      catch (Exception e)
      {
        PSLog.F(CommonLogCategories.Core, true, e)(PSLog.Format("Failed to instantiate: popup:{0}, error:{1}", popupName, e));
      }

      return null;
    }

    /// <summary>
    /// Loads the popup asynchronously.
    /// </summary>
    /// <param name="root"></param>
    /// <param name="position"></param>
    /// <param name="onPopupLoaded"></param>
    /// <param name="onPreDestroy"></param>
    /// <param name="popupTag"></param>
    /// <param name="prefabName"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    private IEnumerator LoadPopupAsync<T>(string root, Vector2 position, Action<T> onPopupLoaded, Popup.OnPopupDelegate onPreDestroy, string popupTag = null, string prefabName = null) where T : Popup
    {
      // The tag is registered before the first yield. A second OpenPopupUnique call made during
      // the load then sees the popup as open and returns false.
      ++numLoadingPopups;
      Type type = typeof(T);
      PopupTag loadingTag = new PopupTag(type, popupTag);
      _loadingPopups.Add(loadingTag);

      try
      {
        // A non-empty prefabName overrides the type name. It is used both as the asset bundle key
        // and as the resource file name under root.
        string popupName = !string.IsNullOrEmpty(prefabName) ? prefabName : type.Name;
        if (AssetBundleManager.Instance.HasAssetBundle(popupName))
        {
          bool finishedLoading = false;
          PrefabSpawner.LoadAsync(popupName, StringAssetRefType.Bundles, (template) =>
          {
            CreatePopup(template, "bundles", popupName, popupTag, position, onPopupLoaded, onPreDestroy);
            finishedLoading = true;
          });
          // The bundle loader reports back through a callback, so the coroutine polls once per
          // frame. This keeps the finally block from running, and the tag from being removed,
          // before CreatePopup has had its chance.
          while (!finishedLoading)
          {
            yield return null;
          }
        }
        else
        {
          ResourceRequest request = Redirector.LoadResourceAsync(root + "/" + popupName);
          yield return request;

          CreatePopup(request.asset, root, popupName, popupTag, position, onPopupLoaded, onPreDestroy);
        }
      }
      finally
      {
        // This finally block runs when loading ends or throws. It keeps the count and the tag list
        // in step, so IsPopupOpen does not report a load that is no longer in progress.
        _loadingPopups.Remove(loadingTag);
        --numLoadingPopups;
      }
    }

    /// <summary>
    /// Instantiates the popup template.
    /// </summary>
    /// <param name="template"></param>
    /// <param name="root"></param>
    /// <param name="popupName"></param>
    /// <param name="popupTag"></param>
    /// <param name="position"></param>
    /// <param name="onPopupLoaded"></param>
    /// <param name="onPreDestroy"></param>
    /// <typeparam name="T"></typeparam>
    private void CreatePopup<T>(Object template, string root, string popupName, string popupTag, Vector2 position, Action<T> onPopupLoaded, Popup.OnPopupDelegate onPreDestroy) where T : Popup
    {
      if (template == null)
      {
        PSLog.E(CommonLogCategories.Core, true)(PSLog.Format("Failed to open Popup: {0}/{1}", root, popupName));
        return;
      }
          
      // The popup is created only if its loading tag is still in the list. ClosePopup removes tags
      // of that type, so a close that arrives while the prefab is still loading cancels the
      // creation here. The tag itself is removed by LoadPopupAsync's finally block only after this
      // method returns.
      if (!IsPopupLoading<T>(popupTag))
      {
        //This means the popup has already been closed, e.g. due to shutoffs on Game Error retry overlap
        return;
      }
      
      T popup = InstantiatePopup<T>(template, popupName);

      if (popup != null)
      {
        popup.transform.position = position;
        popup.Tag = popupTag;
        if (onPreDestroy != null)
        {
          popup.OnPreDestroy += onPreDestroy;
        }

        // IntroTween runs on every open, and the static visibility event fires before it. Hiding
        // is reported from OnPostDie, that is when the popup is destroyed, not when it starts
        // closing.
        popup.OnOpen += p =>
        {
          if (OnPopupVisibilityChanged != null)
            OnPopupVisibilityChanged(p, true);
          popup.IntroTween();
        };
        popup.OnClosed += p => popup.OutroTween();
        popup.OnPostDie += p =>
        {
          if (OnPopupVisibilityChanged != null)
            OnPopupVisibilityChanged(popup, false);
        };
                
        // PreInit runs here unless the popup reports that it runs it later itself. The loaded
        // callback comes afterwards, so the popup is pre-initialised before the caller sees it.
        if (!popup.DelayedPreInit())
        {
          popup.PreInit();
        }

        if(onPopupLoaded != null)
          onPopupLoaded(popup);
      }
    }

    /// <summary>
    /// Finds instances of this popup opened in the scene
    /// </summary>
    /// <param name="popupTag">Identifier to help match different instances of
    /// the same popup type</param>
    /// <typeparam name="T">
    /// </typeparam>
    public T FindPopup<T>(string popupTag = null) where T : Popup
    {
      List<UnityEngine.Object> objects = Popup.FindPopups<T>();

      foreach (UnityEngine.Object obj in objects)
      {
        T curPopup = obj as T;
        // Popups that are already closing are skipped, so a popup in its outro does not block
        // opening a new one.
        if (curPopup != null && !curPopup.IsClosing)
        {
          if (popupTag == null || popupTag.Equals(curPopup.Tag))
          {
            return curPopup;
          }
        }
      }
      
      return null;
    }
    
    /// <summary>
    /// Closes instances of this popup opened in the scene
    /// </summary>
    /// <param name="popupTag">Identifier to help match different instances of 
    /// the same popup type</param>
    /// <typeparam name="T">
    /// </typeparam>
    public void ClosePopup<T>(string popupTag = null) where T : Popup
    {
      Type type = typeof(T);
      List<UnityEngine.Object> objects = Popup.FindPopups<T>();

      foreach (UnityEngine.Object obj in objects)
      {
        T curPopup = obj as T;
        if (curPopup != null)
        {
          if (popupTag == null || popupTag.Equals(curPopup.Tag))
          {
            curPopup.Close();
          }
        }
      }

      // An empty tag cancels every pending load of this type. Otherwise only loads with exactly
      // this tag are cancelled, which CreatePopup then skips.
      if (string.IsNullOrEmpty(popupTag))
      {
        _loadingPopups.RemoveAll(t => t.PopupType == type);
      }
      else
      {
        _loadingPopups.RemoveAll(t => t.PopupType == type && !string.IsNullOrEmpty(t.Tag) && t.Tag.Equals(popupTag));
      }
    }
    
    /// <summary>
    /// If a popup is loading from startup to open, or has been opened already - will not check popups being closed.
    /// </summary>
    /// <param name="popupTag">Identifier to help match different instances of the same popup type.</param>
    /// <typeparam name="T"></typeparam>
    /// <returns><c>True</c> if the popup is opening or already open <c>False</c> if the popup is neither loading nor opened.</returns>
    public bool IsPopupOpen<T>(string popupTag = null) where T : Popup
    {
      return IsPopupLoading<T>(popupTag) || FindPopup<T>(popupTag) != null;
    }
        
    public int NumPopupLoading()
    {
      return numLoadingPopups;
    }
    
    /// <summary>
    /// If a popup is in the process of loading. Includes popups loading for the first time which may have already completed.
    /// </summary>
    /// <param name="popupTag">Identifier to help match different instances of the same popup type.</param>
    /// <typeparam name="T"></typeparam>
    /// <returns><c>True</c> if the popup is loading <c>False</c> if the popup is not loading.</returns>
    public bool IsPopupLoading<T>(string popupTag = null) where T : Popup
    {
      Type type = typeof(T);
      // A null or empty popupTag matches every loading entry of the type. A given tag matches only
      // entries whose own tag is equal to it, never untagged ones.
      var results = _loadingPopups.FindAll(t =>
      {
        if (string.IsNullOrEmpty(popupTag))
        {
          return t.PopupType == type;
        }
        else
        {
          return t.PopupType == type && !string.IsNullOrEmpty(t.Tag) && t.Tag.Equals(popupTag);
        }
      });
      return results.Count > 0;
    }
    #endregion //Pop-ups

    #region Sorting Order
    protected int defaultZ;

    /// <summary>
    /// Updates the sorting order so objects show up higher on the screen.
    /// </summary>
    public void UpdateSortingOrder()
    {
      // Only renderers with sortingOrder below 100 are raised. This keeps objects already at 100
      // or above where they are, and it also stops repeated calls from raising them past that
      // range.
      gameObject.IncSortingOrderRecursively(defaultZ, renderer => renderer != null && renderer.sortingOrder < 100);
    }
    #endregion //Sorting Order

    #region Features Rules
    /// <summary>
    /// Checks if reminder is needed, if not, run action. 
    /// Key is stored in final main scope.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="key">The key.</param>
    /// <param name="action">Action.</param>
    /// <param name="title">Title.</param>
    /// <param name="popupTag">Popup tag.</param>
    public void CheckReminderAndRun(string message, string key, Action action, string title = null, string popupTag = null)
    {
      // The reminder key is stored in PlayerPrefs under a fixed prefix. ForgetReminder must build
      // the same key.
      string finalKey = string.Format("game.reminder.key.{0}", key);
      // Popup rules available already used
      if (PlayerPrefs.HasKey(finalKey))
      {
        action();
      }
        // First time 
      else
      {
        OpenPopup<PopupSystem>(p => p.Init(message, PopupSystem.CustomType.SimpleMessage, title, true, (accept, remember) =>
        {
          if (accept)
          {
            action();

            // The key is kept only when the user accepts and asks to remember. Accepting without
            // that choice clears any earlier choice. Declining leaves the key unchanged and does
            // not run the action.
            if (remember)
              PlayerPrefs.SetInt(finalKey, 1);
            else
              PlayerPrefs.DeleteKey(finalKey);
          }
        }), popupTag: popupTag);
      }
    }
    #endregion //Features Rules

    #region Shortcuts
    public void CloseMesssage(string popupTag)
    {
      // An empty tag closes nothing, so untagged messages cannot be closed in bulk from here.
      // CloseLoading and CloseDialog follow the same rule.
      if (!string.IsNullOrEmpty(popupTag))
      {
        ClosePopup<PopupSystem>(popupTag);
      }
    }
    
    public void ForgetReminder(string key)
    {
      PlayerPrefs.DeleteKey(string.Format("game.reminder.key.{0}", key));
    }
    #endregion //Shortcuts

    #region Message
    public void ShowMessage(string message, string title = null, Action<bool> onAccept = null, string popupTag = null, bool hasButton = true, ShaderPreset buttonPreset = null, bool autoClose = false, bool hasCloseButton = true)
    {
      Action<PopupSystem> setup = (p) => p.Init(message, PopupSystem.CustomType.SimpleMessage, title, false, (accept, remember) =>
      {
        if (onAccept != null)
          onAccept(accept);
      }, hasButton, buttonPreset, autoClose, hasCloseButton);

      string popupSystemName = typeof(PopupSystem).Name;
      // A game-specific prefab takes priority over the shared one in Prefabs/Popups. ShowLoading
      // and ShowDialogStatic use the same lookup.
      if (Redirector.PopupGameExists(popupSystemName))
      {
        OpenPopupUniqueGame(setup, popupTag: popupTag, prefabName: popupSystemName);
      }
      else
      {
        OpenPopupUnique(setup, popupTag: popupTag, prefabName: popupSystemName);
      }
    }

    public void ShowMessageRemember(string message, string title = null, Action<bool, bool> onAccept = null, string popupTag = null, bool hasCloseButton = true)
    {
      OpenPopup<PopupSystem>(p => p.Init(message, PopupSystem.CustomType.SimpleMessage, title, true, (accept, remember) =>
      {
        if (onAccept != null)
          onAccept(accept, remember);
      }, true, null, false, hasCloseButton), popupTag: popupTag);
    }
    #endregion //Message

    #region Loading
    /// <summary>
    /// Show loading dialog.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="popupTag">Popup tag.</param>
    /// <param name="onLoaded">On loaded.</param>
    /// <param name="onFinished">On finished.</param>
    /// <param name="optionalMessage">Optional message.</param>
    /// <param name="locale"> Use the locale table.</param>
    public bool ShowLoading(string message = null, string popupTag = null, Action<PopupLoading> onLoaded = null, Action<PopupLoading> onFinished = null, string optionalMessage = null, bool locale = true)
    {
      Action<PopupLoading> setup = (popup) =>
      {
        if (locale)
          popup.SetTextLocale(!string.IsNullOrEmpty(message) ? message : "PopupLoading.loading", !string.IsNullOrEmpty(optionalMessage) ? optionalMessage : null);
        else
          popup.SetText(!string.IsNullOrEmpty(message) ? message : "PopupLoading.loading", !string.IsNullOrEmpty(optionalMessage) ? optionalMessage : null);
        
        if (onLoaded != null)
          onLoaded(popup);
        
        popup.OnIntroFinished += p =>
        {
          if (onFinished != null)
            onFinished(popup);
        };
      };

      // The loading popup's prefab name comes from the client, but the type used for the
      // uniqueness check is always PopupLoading.
      string popupPath = GameClient.Instance.GetLoadingPopupPath();
      return Redirector.PopupGameExists(popupPath)
        ? OpenPopupUniqueGame(setup, popupTag: popupTag, prefabName: popupPath)
        : OpenPopupUnique(setup, popupTag: popupTag, prefabName: popupPath);
    }

    /// <summary>
    /// Close Loading Dialog with specific tag
    /// </summary>
    /// <param name="popupTag">Popup tag.</param>
    public void CloseLoading(string popupTag = null)
    {
      if (!string.IsNullOrEmpty(popupTag))
      {
        ClosePopup<PopupLoading>(popupTag);
      }
    }

    /// <summary>
    /// Determines whether this instance is loading shown.
    /// </summary>
    /// <returns><c>true</c> if this instance is loading shown; otherwise, <c>false</c>.</returns>
    public bool IsLoadingShown() 
    {
      // Any PopupLoading counts, whatever its tag, whether loading or open.
      return IsPopupOpen<PopupLoading>();
    }
    #endregion //Loading

    #region Alerts
    /// <summary>
    /// Shows a dialog with title, message and accept button.
    /// Can be used with a success, error or alert alert and a custom action.
    /// </summary>
    /// <param name="text">Message to be shown.</param>
    /// <param name="type">Type of feedback alert.</param>
    /// <param name="locale"> Use the locale table.</param>
    /// <param name="popupTag">Identifier to help match different instances of 
    /// the same popup type</param>
    public void ShowErrorMessage(string text, PopupError.FeedbackType type = PopupError.FeedbackType.Error, bool locale = true, string popupTag = null)
    {
      // While the splash screen is visible, popups are not used and a native dialog is shown
      // instead.
      if (SplashScreen.IsSplashVisible())
      {
        NativeDialogHelper.ShowDialog(Locales.GetInstance().Get(!locale ? text : Locales.Instance.Get(text)), Locales.Instance.Get("PopupError.GenericTitle"), accept => { }, Locales.Instance.Get("Generic.Accept"), string.Empty);
      }
      else
      {
        OpenPopup<PopupError>(x =>
        {
          x.SetText(!locale ? text : Locales.GetInstance().Get(text));
          x.SetFeedback(type);
        }, popupTag: popupTag);
      }
    }

    /// <summary>
    /// Shows a dialog with title, message and accept button.
    /// Can be used with a success, error or alert alert and a custom action.
    /// </summary>
    /// <param name="title">Title to be shown.</param>
    /// <param name="message">Message to be shown.</param>
    /// <param name="locale"> Use the locale table.</param>
    /// <param name="popupTag">Identifier to help match different instances of 
    /// the same popup type</param>
    public void ShowDialog(string title, string message, Action<PopupGeneric.ResultCode> onResult = null, bool hasCancel = true, bool locale = true, string popupTag = null, string acceptTxtBtn = null, string cancelTxtBtn = null, bool hasClose = true, Action<PopupGeneric> onInit = null)
    {
      ShowDialogStatic(this, title, message, onResult, hasCancel, locale, popupTag, acceptTxtBtn, cancelTxtBtn, hasClose, onInit);
    }

    /// <summary>
    /// Shows a dialog with title, message and accept button.
    /// Can be used with a success, error or alert alert and a custom action.
    /// </summary>
    /// <param name="node">A node to be used to show the dialog</param>
    /// <param name="title">Title to be shown.</param>
    /// <param name="message">Message to be shown.</param>
    /// <param name="locale"> Use the locale table.</param>
    /// <param name="popupTag">Identifier to help match different instances of 
    /// the same popup type</param>
    public static void ShowDialogStatic(Node node, string title, string message, Action<PopupGeneric.ResultCode> onResult = null, bool hasCancel = true, bool locale = true, string popupTag = null, string acceptTxtBtn = null, string cancelTxtBtn = null, bool hasClose = true, Action<PopupGeneric> onInit = null, bool closeOnResult = true)
    {
      // A button label is looked up as a locale key when one exists, and used as literal text
      // otherwise. Missing labels fall back to the generic Accept and Cancel keys.
      string acceptText = StringUtils.IsValid(acceptTxtBtn) ?
        Locales.Instance.HasKey(acceptTxtBtn) ? Locales.Instance.Get(acceptTxtBtn) : acceptTxtBtn
        : Locales.Instance.Get("Generic.Accept");
      string cancelText = StringUtils.IsValid(cancelTxtBtn) ?
        Locales.Instance.HasKey(cancelTxtBtn) ? Locales.Instance.Get(cancelTxtBtn) : cancelTxtBtn
        : Locales.Instance.Get("Generic.Cancel");
      // A null node also falls back to the native dialog, since a node is needed to run the
      // popup's loading coroutine.
      if (SplashScreen.IsSplashVisible() || node == null)
      {
        NativeDialogHelper.ShowDialog(!locale ? message : Locales.GetInstance().Get(message), !locale ? title : Locales.GetInstance().Get(title), accept =>
        {
          onResult.SafeInvoke(accept ? PopupGeneric.ResultCode.Accept : PopupGeneric.ResultCode.Cancel);
        }, acceptText, !hasCancel && !hasClose ? null : cancelText, closeOnResult);
      }
      else
      {
        // With a tag, an existing dialog with that tag is closed first. The new dialog is still
        // subject to the unique check in OpenPopupUnique, which counts a popup that is closing as
        // not open.
        if (!string.IsNullOrEmpty(popupTag))
        {
          node.ClosePopup<PopupGeneric>(popupTag);
        }

        Action<PopupGeneric> setup = (p) =>
        {
          p.Init(!locale ? title : Locales.GetInstance().Get(title), !locale ? message : Locales.GetInstance().Get(message),
            (int)PopupGeneric.Type.ACCEPT_CANCEL, acceptText, cancelText);
          p.buttonAccept.OnTouched = _ =>
          {
            onResult.SafeInvoke(PopupGeneric.ResultCode.Accept);
            p.Close();
          };

          if (hasCancel)
          {
            p.buttonCancel.OnTouched = _ =>
            {
              onResult.SafeInvoke(PopupGeneric.ResultCode.Cancel);
              p.Close();
            };
          }
          else
          {
            // With no cancel button, the accept button is centred horizontally and keeps its
            // vertical position.
            p.buttonCancel.SetActive(false);
            p.buttonAccept.transform.localPosition = new Vector2(0, p.buttonAccept.transform.localPosition.y);
          }


          if (hasClose)
          {
            p.buttonClose.OnTouched = _ =>
            {
              onResult.SafeInvoke(PopupGeneric.ResultCode.Close);
              p.Close();
            };
          }
          else
            p.buttonClose.SetActive(false);

          // onInit runs last, so it can override the buttons and handlers set up above.
          onInit.SafeInvoke(p);
        };

        string popupGenericName = typeof(PopupGeneric).Name;
        if (Redirector.PopupGameExists(popupGenericName))
        {
          node.OpenPopupUniqueGame(setup, popupTag: popupTag, prefabName: popupGenericName);
        }
        else
        {
          node.OpenPopupUnique(setup, popupTag: popupTag, prefabName: popupGenericName);
        }

      }
    }

    protected virtual void ShowErrorDialog(Action onRetry, string title, string message, bool locale = true, string popupTag = null)
    {
      if (SplashScreen.IsSplashVisible())
      {
        // The native path shows title and message exactly as given, without a locale lookup.
        NativeDialogHelper.ShowDialog(message, title, accept =>
        {
          onRetry.SafeInvoke();
        }, Locales.GetInstance().Get("Generic.Accept"), string.Empty);
      }
      else
      {
        // Every result, including close, triggers onRetry. The dialog has no cancel or close
        // button, so accept is the only way out.
        ShowDialog(title, message, (result) =>
        {
          onRetry.SafeInvoke();
        }, false, locale, popupTag, null, null, false);
      }
    }

    /// <summary>
    /// Closes dialog with specific tag
    /// </summary>
    /// <param name="popupTag">Popup tag.</param>
    public void CloseDialog(string popupTag)
    {
      if (!string.IsNullOrEmpty(popupTag))
      {
        ClosePopup<PopupGeneric>(popupTag);
      }
    }
    #endregion //Alerts
    #endregion
  }
}
