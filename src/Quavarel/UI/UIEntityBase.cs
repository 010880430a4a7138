using UnityEngine;
using System;
using Quavarel.Managers;

namespace Quavarel.UI
{
    /// <summary>
    /// Base for entities spawned by a UI manager. It handles back-action registration, open and
    /// close events, and guarding against closing twice.
    /// </summary>
    [DisallowMultipleComponent]
    public class UIEntityBase : KoBaseMonoBehaviour, IUIEntity
    {
        #region Non-Inspector Variables

        protected IUIAnimation outAnimation;
        protected IUIAnimation inAnimation;
        protected IUIPrototype prototype;

        /// <summary>
        /// Set per class by Reset. Only when it is true does OnInitialize enqueue
        /// OnBackButtonPressed.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        protected bool shouldRegisterBackAction;

        #endregion
        public const string UI_ANIMATE_IN = "UI_ANIMATE_IN";

        public const string UI_ANIMATE_OUT = "UI_ANIMATE_OUT";
        public const string UI_OPEN = "UI_OPEN";
        public const string UI_CLOSE = "UI_CLOSE";
        /// <summary>
        /// Stays default-constructed unless a back action was enqueued. OnTerminate dequeues only
        /// when it differs.
        /// </summary>
        private Guid backActionGUID = new Guid();

        /// <summary>
        /// Set by Close, Hide, AnimateAndClose and OnTerminate. Later close calls only log a
        /// warning, and popup return values can no longer be replaced.
        /// </summary>
        public bool IsClosedOrClosing { get; protected set; }

        private UIHandle handle;
        private IUIManager manager;

        public UIHandle Handle
        {
            get { return handle; }
            private set { handle = value; }
        }

        public IUIManager Manager
        {
            get { return manager; }
            private set { manager = value; }
        }

        #region IUIEntity

        public virtual IUIPrototype Prototype
        {
            get { return prototype; }
            set { prototype = value; }
        }

        public int LayerZ
        {
            get { return handle.layerZ; }
            // Re-sorts through the manager only on a real change. Requires Handle, which is
            // assigned in OnInitialize.
            set
            {
                if (handle.layerZ != value)
                {
                    handle.layerZ = value;
                    Manager.Sort(handle, true);
                }
            }
        }

        /// <summary>
        /// Called from the <see cref="UIManager"/> to initialize the UIEntity. 
        /// You should not call this method directly.
        /// </summary>
        /// <param name="handle"><see cref="UIHandle"/> containing this entity.</param>
        /// <param name="manager"><see cref="UIManager"/> that is rendering this entity.</param>
        public virtual void OnInitialize(UIHandle handle, IUIManager manager, object[] args)
        {
            // Handle and Manager are assigned before the subclass hook runs, so the hook can use
            // them. The hook in turn sets inAnimation, which is checked right after it.
            Handle = handle;
            Manager = manager;
            OnInitialize(args);

            if (inAnimation != null)
            {
                KoEvents.DispatchEvent(UI_ANIMATE_IN, Handle.entity.Prototype.ID);
                Manager.AnimateEntity(inAnimation, null);
            }

            // The Guid is kept so OnTerminate can dequeue this exact action.
            if (KoBackActionListener.Exists && shouldRegisterBackAction)
            {
                backActionGUID = KoBackActionListener.Get.EnqueueAction(OnBackButtonPressed);
            }
            KoEvents.DispatchEvent(UI_OPEN, Handle.entity.Prototype.ID);
        }

        /// <summary>
        /// This method gets called after the entity has been initialized in the <see cref="UIManager"/> and before being returned from the spawn method.
        /// This is the virtual version of the <see cref="UIEntityBase.OnInitialize"/> method so you can define this inside 
        /// derived classes when you want specific logic performed at this point.
        /// </summary>
        /// <param name="args">Array of arguments that was passed during entity creation</param>
        public virtual void OnInitialize(object[] args)
        {
            // Empty on purpose
        }

        /// <summary>
        /// This method gets called when the entity is despawned/destroyed by the <see cref="UIManager"/>.
        /// </summary>
        public virtual void OnTerminate()
        {
            // Dequeues the back action so a despawned entity stops receiving back presses.
            if (KoBackActionListener.Exists)
            {
                if (backActionGUID != new Guid())
                {
                    KoBackActionListener.Get.Dequeue(backActionGUID);
                }
            }
            IsClosedOrClosing = true;
        }

        /// <summary>
        /// Closes the UI entity represented by this handle from the screen.
        /// This should be preferred to calling <see cref="UIManager.DespawnHandle"/>
        /// manually.
        /// </summary>
        public void Close()
        {
            // A second call only logs a warning and never despawns twice.
            if (!IsClosedOrClosing)
            {
                manager.DespawnHandle(Handle);
                IsClosedOrClosing = true;
            }
            else
            {
                KoLogger.LogWarning("[UIEntityBase] Close: This entity has already been closed");
            }
        }

        public void Hide()
        {
            // Hides instead of despawning, but still counts as closed. Later Close or
            // AnimateAndClose calls therefore only warn.
            if (!IsClosedOrClosing)
            {
                manager.HideEntity(Handle);
                IsClosedOrClosing = true;
            }
            else
            {
                KoLogger.LogWarning("[UIEntityBase] Close: This entity has already been closed");
            }
        }

        /// <summary>
        /// Closes the UI entity represented by this handle from the screen by first playing an
        /// animation.
        /// This should be preferred to calling <see cref="UIManager.DespawnHandle"/>
        /// manually.
        /// </summary>
        public virtual void AnimateAndClose()
        {
            if (!IsClosedOrClosing)
            {
                // When Handle is null the entity was never initialized, and the call does nothing
                // without a warning.
                if (this.handle != null)
                {
                    // UI_CLOSE is dispatched on both paths, before any animation plays.
                    KoEvents.DispatchEvent(UI_CLOSE, Handle.entity.Prototype.ID);
                    if (outAnimation != null)
                    {
                        KoEvents.DispatchEvent(UI_ANIMATE_OUT, Handle.entity.Prototype.ID);
                        Manager.DespawnHandle(handle, new UIAnimator(outAnimation, null));
                    }
                    else
                    {
                        // Without an out animation this falls back to an immediate despawn.
                        Close();
                    }
                    IsClosedOrClosing = true;
                }
            }
            else
            {
                KoLogger.LogWarning("[UIEntityBase] AnimateAndClose: This entity has already been closed");
            }
        }
        #endregion


        #region Event Listeners
        /// <summary>
        /// Default back behaviour. Subclasses override this to choose a different response or to
        /// ignore the press.
        /// </summary>
        protected virtual void OnBackButtonPressed()
        {
            AnimateAndClose();
        }
        #endregion

        #region Monobehaviour methods
        /// <summary>
        /// Runs in the editor when the component is added or reset. Popups override it to register
        /// back actions by default.
        /// </summary>
        protected virtual void Reset()
        {
            shouldRegisterBackAction = false;
        }
        #endregion

        #region Render Methods
        /// <summary>
        /// Does nothing when the GameObject has no CanvasGroup. Only alpha and interactable are
        /// changed.
        /// </summary>
        public virtual void ShowCanvasGroup()
        {
            var pageCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (pageCanvasGroup)
            {
                pageCanvasGroup.alpha = 1;
                pageCanvasGroup.interactable = true;
            }
        }

        public virtual void HideCanvasGroup()
        {
            var pageCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (pageCanvasGroup)
            {
                pageCanvasGroup.alpha = 0;
                pageCanvasGroup.interactable = false;
            }
        }
        #endregion
    }
}
