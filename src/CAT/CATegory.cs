/*
 * Attributes that describe CAT classes: the menu category and ordering, a help link, a text
 * description with parameter notes, the allowed child component types, and the allowed child
 * action types.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	/// <summary>
	/// Several categories may be put on one class, but they are not inherited by subclasses.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class, Inherited = false, AllowMultiple = true )]
	public class CATegory : Attribute
	{
		const int AutoPriority = 0;
		
		public string name;
		public int priority;
		public Type required;
        public int order;
		
		public CATegory( string name=null, int priority=AutoPriority, int order=0, Type required=null ) : base()
		{
			this.name = name;
			this.priority = priority;
            this.order = order;
            this.required = required;
		}

		public class CAType
        {
            public Type type;
            public CATegory category;

            public CAType(Type type, CATegory category)
            {
                this.type = type;
                this.category = category;
            }
        }
		
		public void AddTo( Type type, Dictionary<string, List<CAType>> dict )
		{
			// A category with no name is never added to the dictionary; otherwise entries with the
			// same name collect in one list.
			if ( string.IsNullOrEmpty( name ) ) 
				return;
			
			if ( !dict.ContainsKey( name ) )
				dict.Add( name, new List<CAType>() );

            dict[name].Add( new CAType( type, this ) );
		}
	}
	
	public class CATHelp : System.Attribute
	{
		public string link;
		
		public CATHelp( string link ) : base()
		{
			this.link = link;
		}
		
		public void Open( System.Type objType )
		{
			// The lowercased type name becomes the page anchor, so a type named CATAction opens
			// the link followed by #cataction.
			Application.OpenURL( link + "#" + objType.Name.ToLower() );
		}
	}
	
	public class CATDescription : Attribute
	{
		public string description;
		public string[] parameters;
		
		public CATDescription( string summary, params string[] parameters)
		{
			this.description = summary;
			this.parameters = parameters;
		}
	}

	public class CATAllowSubObjects : Attribute
    {
        public Type[] types;

        public CATAllowSubObjects( params Type[] types )
        {
            this.types = types;
        }

        /// <summary>
        /// params gives an empty array when no types are passed, so HasTypes is false then.
        /// </summary>
        public bool HasTypes { get { return types != null && types.Length > 0; } }

        public bool Find( Type type )
        {
            if ( types != null )
            {
                for ( int i = 0; i < types.Length; i++ )
                {
                    // IsAssignableFrom also accepts interfaces and the type itself, so Find
                    // matches more than the subclass-or-equal test in CATComponent.Validate.
                    if ( types[i].IsAssignableFrom( type ) )
                        return true;
                }
            }

            return false;
        }

        public void Print( string label = "" )
        {
            if ( types == null || types.Length == 0 )
            {
                Debug.Log( label + ": No types" );
                return;
            }

            for ( int i = 0; i < types.Length; i++ )
            {
                Debug.Log( label + ": " + types[i].Name );
            }
        }
    }

    public class CATAllowChildActionTypes : Attribute
    {
        public CATActionType type;

        public CATAllowChildActionTypes( CATActionType type )
        {
            this.type = type;
        }

        /// <summary>
        /// None counts as no action types allowed.
        /// </summary>
        public bool HasActionTypes { get { return type != CATActionType.None; } }

        public bool HasActionType( CATActionType type )
        {
            return ( this.type & type ) != 0;
        }
    }
}
