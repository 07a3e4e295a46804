/*
 * Runs a pair of action lists when an Animator state is entered and left, each against a context
 * whose owner is picked by the owner setting. Each action list asset is copied once on first use,
 * and that copy is rerun on later entries or exits. GetContext looks up the owner through the
 * conductor's name service when one is reachable and falls back to Unity's scene search otherwise.
 * It keeps the resulting context for all later calls; only the AnimatorGameObject setting builds a
 * new context each time.
 */
using UnityEngine;
using EldeVia.CAT.Values;
using EldeVia.Name;

namespace EldeVia.CAT
{
    /// <summary>
    /// Simple behaviour to run an action list when a state is entered or exited
    /// </summary>
    public class CATActionStateMachineBehavior : StateMachineBehaviour
    {
        /// <summary>
        /// Action list assets used as templates; a null list makes the matching callback return
        /// without doing anything.
        /// </summary>
        public ActionList  enterActions;
        public ActionList  exitActions;        
        /// <summary>
        /// Chooses how GetContext picks the owner; ownerString is the name or tag read by the Named
        /// and Tagged settings.
        /// </summary>
        public ScriptableObjectOwnerSetting owner;
        public string ownerString;
        /// <summary>
        /// Per-behaviour copies of the templates, made lazily on first use, so the shared assets
        /// themselves are not the objects that run.
        /// </summary>
        private ActionList enterActionsInstance;           
        private ActionList exitActionsInstance;

        private const string PLAYER = "Player";
        /// <summary>
        /// The name service is held weakly and fetched again from the conductor whenever it is
        /// unset or has been collected.
        /// </summary>
        private System.WeakReference weakNameService;
        /// <summary>
        /// Set once an owner is found (or for None) and returned on every later call, so the owner
        /// is looked up only once; while it stays null, each state change searches again.
        /// </summary>
        private CATContext cachedContext;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if ( enterActions == null )
                return;

            if ( enterActionsInstance == null )
                enterActionsInstance = GameObject.Instantiate<ActionList>(enterActions );
            // The context can be null when no owner was found; it is passed to Run as it is.
            enterActionsInstance.Run(GetContext(animator));                        
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
             
            if ( exitActions == null )
                return;

            if ( exitActionsInstance == null )
                exitActionsInstance = GameObject.Instantiate<ActionList>(exitActions);
            exitActionsInstance.Run(GetContext(animator));            
        }

        private CATContext GetContext( Animator animator )
        {
            if ( cachedContext != null )
                return cachedContext;

            // AnimatorGameObject gives the animator's own object a fresh context on each call; this
            // path never caches.
            if ( owner == ScriptableObjectOwnerSetting.AnimatorGameObject )
                return new CATContext(animator.gameObject);

            Conductor cond = Conductor.GetConductor();
            INameService name = null;
            GameObject  owner_ = null;

            switch( owner )
            {
                // Player: the name service is asked by tag, then by name; if the service is
                // missing or finds neither, the scene is searched by tag and then by name.
                case ScriptableObjectOwnerSetting.Player:
                    if (cond != null)
                    {
                        if (weakNameService == null || (name = weakNameService.Target as INameService) == null)
                        {
                            weakNameService = new System.WeakReference(cond.GetLocalServiceByInterface<INameService>());
                            name = weakNameService.Target as INameService;
                        }
                        if (name != null)
                        {
                            owner_ = name.FirstByTag(PLAYER);
                            if (owner_ == null)
                            {
                                owner_ = name.FirstByName(PLAYER);
                            }
                            if (owner_ != null)
                                break;
                        }
                    }

                    owner_ = GameObject.FindGameObjectWithTag(PLAYER);
                    if( owner_ == null )
                    {
                        owner_ = GameObject.Find(PLAYER);
                    }
                    break;

                // Named: when the name service is available its answer is final, even if it finds
                // nothing; the scene search, which also tries the name with "(Clone)" appended as
                // Unity names instantiated copies, runs only without it.
                case ScriptableObjectOwnerSetting.Named:
                    if (cond != null)
                    {
                        if (weakNameService == null || (name = weakNameService.Target as INameService) == null)
                        {
                            weakNameService = new System.WeakReference( cond.GetLocalServiceByInterface<INameService>() );
                            name = weakNameService.Target as INameService;
                        }
                        if (name != null)
                        {
                            owner_ = name.FirstByName(ownerString);
                            break;
                        }
                    }

                    owner_ = GameObject.Find(ownerString);
                    if (owner_ == null)
                    {
                         owner_ = GameObject.Find(ownerString + "(Clone)");
                    }

                    if ( owner_ != null )
                        cachedContext = new CATContext(owner_);
                    break;

                // Tagged: same precedence as Named, but the scene tag search runs only in play
                // mode.
                case ScriptableObjectOwnerSetting.Tagged:
                    if (cond != null)
                    {
                        if (weakNameService == null || (name = weakNameService.Target as INameService) == null)
                        {
                            weakNameService = new System.WeakReference(cond.GetLocalServiceByInterface<INameService>());
                            name = weakNameService.Target as INameService;
                        }
                        if (name != null)
                        {
                            owner_ = name.FirstByTag(ownerString);
                            if( owner_ != null )
                                cachedContext = new CATContext(owner_);
                            break;
                        }
                    }

                    if (Application.isPlaying )
                        owner_ = GameObject.FindGameObjectWithTag(ownerString);
                    break;

                // A context without an owner.
                case ScriptableObjectOwnerSetting.None:
                    cachedContext = new CATContext();
                    break;
            }

            // Every case that found an object caches a context for it here; when nothing was
            // found, null is returned and the next state change tries again.
            if ( owner_ != null)
            {
                cachedContext = new CATContext(owner_);
            }

            return cachedContext;
        }
    }
}
