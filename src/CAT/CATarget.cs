/*
 * Resolves a serialized target description into a list of GameObjects in up to four steps. First a
 * base set is chosen by type. Then an optional transform path moves to children or same-named
 * siblings, an optional binding step swaps each object for its data binding, and an optional
 * reference replaces each object with GameObjects held in its ValueHolder or in a component field
 * or property. The reference step records the ValueHolders and DataBindingEvents it used, and
 * Subscribe reads those records, so GetTargets has to run before Subscribe. Every query reruns the
 * whole resolution.
 */
using System;
using EldeVia.AssetBundles;
using EldeVia.CAT.Values;
using EldeVia.Name;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

namespace EldeVia.CAT
{
    /// <summary>
    /// Class for identifying the target of an action
    /// </summary>
    [Serializable]
    public class CATarget : IValidatable
    {
        /// <summary>
        /// Selects the base set; the Effector type has no case in GetTargets and yields an empty
        /// list there.
        /// </summary>
        public CATargetType type = CATargetType.Owner;
        /// <summary>
        /// Read as an object name for Named, a tag for Tagged and an asset name for AssetBundle.
        /// </summary>
        public string named;
        public string path;
        /// <summary>
        /// Variable name for Local and Global; for other types it is a ValueHolder key or a member
        /// path, optionally prefixed with "&lt;TypeName&gt;." to limit the search to components of
        /// that type.
        /// </summary>
        public string referenceName;
        public string bundleFileName;
        public bool   useBinding;
        /// <summary>
        /// Passed to each DataBindingEvents.BindData call made while references are resolved.
        /// </summary>
        public BindingCheckFrequency bindingCheckFrequency;

        private const string PLAYER = "Player";

        /// <summary>
        /// Shared by the Named, Tagged and Player cases and fetched again from the conductor when
        /// unset or collected.
        /// </summary>
        private System.WeakReference      weakNameService;

        /// <summary>
        /// Grows across calls and is never cleared here, so a given DataBindingEvents component is
        /// bound at most once per CATarget.
        /// </summary>
        private List<DataBindingEvents> dataBindings;

        /// <summary>
        /// Reset on every GetTargets call and refilled only by the reference step, so it always
        /// describes the latest resolution.
        /// </summary>
        private List<ValueHolder>       valueHolders;
        public List<DataBindingEvents> DataBindings
        {
            get
            {
                return dataBindings;
            }
        }
        public List<ValueHolder> ValueHolders
        {
            get
            {
                 return valueHolders;
            }
        }


        /// <summary>
        /// Parameterless constructor; fields keep their declared defaults, so the type starts as
        /// Owner.
        /// </summary>
        public CATarget()
        {

        }

        public CATarget( CATargetType type_, string named_ = null)
        {
            type = type_;
            named = named_;
        }

        /// <summary>
        /// Get all GameObjects specified by this CATarget
        /// </summary>
        /// <param name="context">The context.</param>
        public List<GameObject> GetTargets(CATContext context)
        {            
            List<GameObject> ret = new List<GameObject>();
            // Cleared first so that Subscribe does not see ValueHolders left from an earlier
            // resolution that used no reference.
            valueHolders = null;
            switch (type)
            {
                case CATargetType.Owner:
                    if ( context.owner != null )
                        ret.Add(context.owner);
                    break;

                // Copies the context's target list as given; WithTargets skips any null entries
                // later.
                case CATargetType.Targeted:
                    ret.AddRange(context.targets);
                    break;

                case CATargetType.Named:
                    Conductor cond = Conductor.GetConductor();
                    INameService name = null;                    
                    List<GameObject> objs = null;

                    if (cond != null)
                    {
                        if (weakNameService == null || (name = weakNameService.Target as INameService) == null)
                        {
                            weakNameService = new System.WeakReference(cond.GetLocalServiceByInterface<INameService>());
                            name = weakNameService.Target as INameService;
                        }
                        if (name != null)
                        {
                            // A non-null list from the name service ends the case even when it is
                            // empty; only a null list falls through to the scene search.
                            objs = name.GetByName(named);
                            if( objs != null )
                            {
                                ret.AddRange(objs);
                                break;
                            }
                        }
                    }

                    // The scene fallback finds at most one object, trying the exact name first and
                    // then the name with "(Clone)" appended.
                    GameObject obj = GameObject.Find(named);
                    if (obj == null)
                    {
                        obj = GameObject.Find(named + "(Clone)");
                    }

                    if ( obj != null )
                    {
                        objs = new List<GameObject>() { obj };
                    }
                    if ( objs != null )
                        ret.AddRange(objs);
                    break;

                case CATargetType.Tagged:
                    Conductor cond2 = Conductor.GetConductor();
                    INameService name2 = null;
                    List<GameObject> objs2 = null;

                    if (cond2 != null)
                    {
                        if (weakNameService == null || (name2 = weakNameService.Target as INameService) == null)
                        {
                            weakNameService = new System.WeakReference(cond2.GetLocalServiceByInterface<INameService>());
                            name2 = weakNameService.Target as INameService;
                        }
                        if (name2 != null)
                        {
                            objs2 = name2.GetByTag(named);
                            if (objs2 != null)
                            {
                                ret.AddRange(objs2);
                                break;
                            }
                        }
                    }

                    // FindGameObjectsWithTag is used only in play mode, so outside it, without a
                    // name service, this case yields nothing.
                    if (Application.isPlaying)
                    {
                        objs2 = new List<GameObject>(GameObject.FindGameObjectsWithTag(named));
                        if ( objs2 != null )
                            ret.AddRange(objs2);

                    }

                        break;
                    
                case CATargetType.Player:
                    Conductor cond3 = Conductor.GetConductor();
                    INameService name3 = null;
                    GameObject player = null;

                    if (cond3 != null)
                    {
                        if (weakNameService == null || (name3 = weakNameService.Target as INameService) == null)
                        {
                            weakNameService = new System.WeakReference(cond3.GetLocalServiceByInterface<INameService>());
                            name3 = weakNameService.Target as INameService;
                        }
                        if (name3 != null)
                        {
                            // Tag lookup is tried before name lookup, both through the service and
                            // in the scene fallback.
                            player = name3.FirstByTag(PLAYER);
                            if (player == null)
                            {
                                player = name3.FirstByName(PLAYER);
                            }
                            if (player != null)
                            {
                                ret.Add(player);
                                break;
                            }
                        }
                    }

                    player = GameObject.FindGameObjectWithTag(PLAYER);
                    if (player == null)
                    {
                        player = GameObject.Find(PLAYER);
                    }
                    if (player != null)
                        ret.Add(player);                    
                    break;

                case CATargetType.Local:
                    // Only a GameObject value that is not null, or a list of GameObjects,
                    // contributes; a scope value of any other type adds nothing.
                    if ( referenceName != null && context.scope.ContainsKey(referenceName) )
                    {
                        ICATValue val = context.scope[referenceName];
                        ICATValue<GameObject> goVal = val as ICATValue<GameObject>;
                        if ( goVal != null )
                        {
                            if ( goVal.GetValue(context) != null )
                                ret.Add(goVal.GetValue(context));
                        }
                        else
                        {
                            ICATValue<List<GameObject>> goList = val as ICATValue<List<GameObject>>;
                            if ( goList != null )
                            {
                                ret.AddRange(goList.GetValue(context));
                            }
                        }
                    }
                    break;

                    
                case CATargetType.Global:
                    // Reads the shared globals table by referenceName; values are converted by the
                    // same rules as in the Local case.
                    ICATValue globVal = ValueHolder.Globals[referenceName];
                    ICATValue<GameObject> goVal2 = globVal as ICATValue<GameObject>;
                    if (goVal2 != null)
                    {
                        if (goVal2.GetValue(context) != null)
                            ret.Add(goVal2.GetValue(context));
                    }
                    else
                    {
                        ICATValue<List<GameObject>> goList2 = globVal as ICATValue<List<GameObject>>;
                        if (goList2 != null)
                        {
                            ret.AddRange(goList2.GetValue(context));
                        }
                    }
                    break;

                case CATargetType.AssetBundle:
                    Conductor cond4 = Conductor.GetConductor();
                    // Each missing prerequisite logs a warning and returns the empty list at once,
                    // which skips the path, binding and reference steps.
                    if (cond4 == null)
                    {
                        Debug.LogWarning("A conductor is required to download bundles!");
                        return ret;
                    }
                    IAssetBundleService bundleService = cond4.GetLocalServiceByInterface<IAssetBundleService>();
                    if (bundleService == null)
                    {
                        Debug.LogWarning("An AssetBundleService is required to download bundles!");
                        return ret;
                    }
                    if (!bundleService.HaveBundle(bundleFileName))
                    {
                        Debug.LogWarning("The bundle " + bundleFileName + " has not been loaded yet when trying to access it.");
                        return ret;
                    }
                    AssetBundle bundle = bundleService.GetBundle(bundleFileName);
                    // The result is the asset loaded from the bundle by name, not an object placed
                    // in the scene.
                    GameObject bundledObj = bundle.LoadAsset<GameObject>(named);
                    if (bundledObj != null)
                    {
                        ret.Add(bundledObj);
                    }
                    break;

            }

            if ( !string.IsNullOrEmpty(path) )
            {
                List<GameObject> removeGos = new List<GameObject>();
                List<GameObject> addGos    = new List<GameObject>();

                string searchPath = path;
                //This combination of wildcards signifies all children
                if ( path.EndsWith("*") )
                {
                    // Both wildcard forms are stripped so Transform.Find gets a plain path; the
                    // original path still decides which branch runs below.
                    searchPath = searchPath.Replace("/*", string.Empty);
                    searchPath = searchPath.Replace("*", string.Empty);                    
                }

                for ( int j = 0; j < ret.Count; j++)
                {
                    //This combination of wildcards signifies all children
                    if ( path == "*")
                    {
                        // A bare "*" swaps each target for all its direct children without any
                        // Find call.
                        removeGos.Add(ret[j]);
                        for ( int i = 0; i < ret[j].transform.childCount; i++ )
                        {
                            addGos.Add(ret[j].transform.GetChild(i).gameObject);
                        }
                    }
                    else
                    {
                        Transform t = ret[j].transform.Find(searchPath);
                        if (t == null )
                        {
                            removeGos.Add(ret[j]);
                        }
                        else if (path.EndsWith("/*"))
                        {
                            removeGos.Add(ret[j]);
                            for (int i = 0; i < t.childCount; i++)
                            {
                                addGos.Add(t.GetChild(i).gameObject);
                            }
                        }
                        else if ( t.parent != null && !path.EndsWith("..") )
                        {
                            // Otherwise the target is replaced by every child of the found
                            // object's parent that has the same name, so all same-named siblings
                            // become targets, the found one included.
                            removeGos.Add(ret[j]);
                            for (int i = 0; i < t.parent.childCount; i++)
                            {
                                Transform child = t.parent.GetChild(i);
                                if (child.name == t.name )
                                {
                                    addGos.Add(child.gameObject);
                                }                                
                            }

                        }
                        else
                        {
                            // A path ending in ".." or a match with no parent replaces the target
                            // in place, keeping its position in the list.
                            ret[j] = t.gameObject;
                        }
                    }

                    

                    
                }

                // Removals and additions are applied after the loop so indices stay valid while
                // iterating; expanded objects are appended after the targets that were kept, which
                // changes the order.
                for (int j = 0; j < removeGos.Count; j++)
                {
                    ret.Remove(removeGos[j]);
                }
                ret.AddRange(addGos);
            }

            // Each target is swapped in place for its DataBindBase.Binding; targets without that
            // component or with a null binding are dropped.
            if ( useBinding )
            {
                List<GameObject> removeGos = new List<GameObject>();

                for (int j = 0; j < ret.Count; j++)
                {
                    DataBindBase binding = ret[j].GetComponent<DataBindBase>();
                    if ( binding != null )
                    {
                        GameObject g = binding.Binding;
                        if ( g != null )
                        {
                            ret[j] = g;
                        }
                        else
                        {
                            removeGos.Add(ret[j]);
                        }
                    }
                    else
                    {
                        removeGos.Add(ret[j]);
                    }
                }

                for (int j = 0; j < removeGos.Count; j++)
                {
                    ret.Remove(removeGos[j]);
                }
            }

            // Local and Global have already used referenceName as the variable name, so only the
            // other types follow it from each target.
            if ( !string.IsNullOrEmpty( referenceName ) && type != CATargetType.Global && type != CATargetType.Local)
            {
                List<GameObject> aggregateGos = new List<GameObject>();
                valueHolders = new List<ValueHolder>();

                for (int j = 0; j < ret.Count; j++)
                {
                    AddReferenceFromGameObject(context, ret[j], aggregateGos);                    
                }

                // The referenced objects replace the targets entirely; a target with no matching
                // reference contributes nothing.
                ret = aggregateGos;
            }

            return ret;
        }

        /// <summary>
        /// Adds the objects one target references: its ValueHolder entry is tried first, and
        /// reflection over the target's components runs only when that entry yields nothing.
        /// </summary>
        private void AddReferenceFromGameObject(CATContext context, GameObject go, List<GameObject> res)
        {
            if ( go != null )
            {
                bool getMember = false;

                ValueHolder goValholder = go.GetComponent<ValueHolder>();
                if (goValholder != null)
                {
                    // A GameObject entry counts only if its value is not null, while a list entry
                    // counts even if it is empty; each holder that counts is recorded for
                    // Subscribe.
                    ICATValue valHolderVal = goValholder[referenceName];
                    if (valHolderVal != null)
                    {
                        ICATValue<GameObject> goValholderVal = valHolderVal as ICATValue<GameObject>;
                        if (goValholderVal != null)
                        {
                            GameObject gValHolder = goValholderVal.GetValue(context);
                            if (gValHolder != null)
                            {
                                res.Add(gValHolder);
                                getMember = true;
                                valueHolders.Add(goValholder);
                            }
                        }
                        else
                        {
                            ICATValue<List< GameObject >> goValholderValList = valHolderVal as ICATValue<List<GameObject>>;
                            if (goValholderValList != null)
                            {
                                res.AddRange(goValholderValList.GetValue(context));
                                valueHolders.Add(goValholder);
                                getMember = true;
                            }
                        }
                    }
                }


                if (!getMember)
                {
                    // Example: "<Health>.target.pos" gives fullTypeName "Health", typeString
                    // "target" and memberPath "target.pos"; without the brackets, "target.pos"
                    // searches every component for "target" and binds the whole string.
                    string typeString = referenceName.Split('.')[0];
                    string fullTypeName = string.Empty;
                    string memberPath = referenceName;
                    if ( typeString.StartsWith("<") && typeString.EndsWith(">") )
                    {
                        //This is a type designation
                        fullTypeName = typeString.Substring(1, typeString.Length - 2);
                        typeString = referenceName.Split('.')[1];

                        // The member path without the "<Type>." prefix is kept in a local, so the
                        // field and its type filter stay the same on later calls.
                        memberPath = StripTypePrefix(referenceName);
                    }
                    Component[] comps = go.GetComponents<Component>();

                    for (int k = 0; k < comps.Length; k++)
                    {
                        Type type = comps[k].GetType();
                        // The filter compares the short Type.Name, so components with that name
                        // from any namespace match.
                        if (!string.IsNullOrEmpty(fullTypeName) && type.Name != fullTypeName)
                            continue;
                        // Components with no member of that name are skipped, because the inner
                        // loop then never runs.
                        MemberInfo[] members = type.GetMember(typeString);                        
                        
                        for (int i = 0; i < members.Length; i++)
                        {
                            // A field takes precedence over a property with the same name.
                            MemberInfo member = type.GetField(typeString);
                            if (member == null)
                                member = type.GetProperty(typeString);

                            object memberValue = null;
                            if (member is FieldInfo)
                            {
                                memberValue = (member as FieldInfo).GetValue(comps[k]);
                            }
                            else if (member is PropertyInfo)
                            {
                                memberValue = (member as PropertyInfo).GetValue(comps[k], null);
                            }

                            if ( dataBindings == null )
                                dataBindings = new List<DataBindingEvents>();

                            // GameObject, list and Component values add objects, a Component
                            // through its gameObject; each one also binds the target's
                            // DataBindingEvents to this member path so that later changes can be
                            // observed.
                            if (memberValue is GameObject)
                            {
                                res.Add(memberValue as GameObject);
                                DataBindingEvents bindEvents = go.GetOrAddComponent<DataBindingEvents>();
                                if (!dataBindings.Contains(bindEvents))
                                {
                                    bindEvents.BindData( comps[k], memberPath, bindingCheckFrequency);
                                    dataBindings.Add(bindEvents);
                                }
                            }
                            else if (memberValue is List<GameObject>)
                            {
                                res.AddRange(memberValue as List<GameObject>);
                                DataBindingEvents bindEvents = go.GetOrAddComponent<DataBindingEvents>();
                                if (!dataBindings.Contains(bindEvents))
                                {
                                    bindEvents.BindData(comps[k], memberPath, bindingCheckFrequency);
                                    dataBindings.Add(bindEvents);
                                }
                            }

                            else if (memberValue is Component)
                            {
                                res.Add((memberValue as Component).gameObject);
                                DataBindingEvents bindEvents = go.GetOrAddComponent<DataBindingEvents>();
                                if (!dataBindings.Contains(bindEvents))
                                {
                                    bindEvents.BindData(comps[k], memberPath, bindingCheckFrequency);
                                    dataBindings.Add(bindEvents);
                                }
                            }
                            else if (memberValue == null)
                            {
                                // A null value adds nothing but is still bound, so a later
                                // assignment can be noticed; values of any other type are ignored
                                // and not bound.
                                DataBindingEvents bindEvents = go.GetOrAddComponent<DataBindingEvents>();
                                if (!dataBindings.Contains(bindEvents))
                                {
                                    bindEvents.BindData(comps[k], memberPath, bindingCheckFrequency);
                                    dataBindings.Add(bindEvents);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Iterates through all Targets specified by this CATarget, calling fn on each Target.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="fn">The function to call on each Target GameObject.</param>
        public void WithTargets(CATContext context, Action<GameObject> fn)
        {
            // Reruns the full resolution on every call.
            List<GameObject> transforms = GetTargets(context);
            for (int i = 0; i < transforms.Count; i++)
            {
                // Null entries, which can come from context targets or from reference values, are
                // skipped.
                if (transforms[i] != null)
                    fn.Invoke(transforms[i]);
            }
        }

        /// <summary>
        /// Gets the first GameObject specified by this CATarget.
        /// </summary>
        /// <value>The first.</value>
        public GameObject First(CATContext context)
        {
            // Returns null when nothing resolves; the whole list is still built first.
            List<GameObject> transforms = GetTargets(context);
            if (transforms.Count == 0)
                return null;
            return transforms[0];
        }

        public virtual List<ValidationResult> Validate()
        {
            List<ValidationResult> ret = new List<ValidationResult>();

            switch (type)
            {
                case CATargetType.Tagged:
                case CATargetType.Named:
                    // Only Tagged and Named check that named is set.
                    if (string.IsNullOrEmpty(named))
                        ret.Add(ValidationResult.Error(null, "CATarget", "Name must not be empty."));
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Builds one subscription for each recorded DataBindingEvents and ValueHolder, so the list
        /// is empty when no GetTargets call has recorded any.
        /// </summary>
        public List<EventSubscription> Subscribe( Action<CATEvent> callback )
        {
            List<EventSubscription> subscriptions = new List<EventSubscription>();
            if (dataBindings != null)
            {
                for (int i = 0; i < dataBindings.Count; i++)
                {
                    // Binding components are subscribed by the member path without its type
                    // prefix, matching what BindData received; ValueHolders use the full reference
                    // name.
                    subscriptions.Add(dataBindings[i].Subscribe(StripTypePrefix(referenceName), callback, false));
                }
            }
            if (valueHolders != null)
            {
                for (int i = 0; i < valueHolders.Count; i++)
                {
                    subscriptions.Add(valueHolders[i].Subscribe(referenceName, callback, false));
                }
            }
                return subscriptions;
        }

        /// <summary>
        /// Drops a leading "&lt;Type&gt;" segment: "&lt;Health&gt;.target.pos" becomes
        /// "target.pos", while "target", or a lone "&lt;Health&gt;" with no dot, is returned
        /// unchanged.
        /// </summary>
        public static string StripTypePrefix(string name)
        {
            string[] parts = name.Split('.');
            if (parts.Length > 1 && parts[0].StartsWith("<") && parts[0].EndsWith(">"))
                return string.Join(".", parts, 1, parts.Length - 1);
            return name;
        }
    }
}
