using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using MineTro.Utils.Logging;

namespace MineTro.Utils {
    [AttributeUsage( AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Event, Inherited = true, AllowMultiple = false )]
    public sealed class NonClonedAttribute : Attribute {
        public NonClonedAttribute() {}
    }

    [AttributeUsage( AttributeTargets.Property, Inherited = true, AllowMultiple = false )]
    public sealed class ClonePropertyAttribute : Attribute {
        public ClonePropertyAttribute() {}
    }

    public static class ObjectCloner {
        /// <summary>clones the given object's nonpublic and public fields</summary>
        public static object Clone( object obj )
        {
            return ObjectCloner.Clone( obj, false );
        }

        /// <summary>clones the given object's nonpublic and public fields. Does a deep clone if IDeepCloneable and deepClone is true.</summary>
        /// <param name="deepClone">true if the object should be deep cloned</param>
        public static object Clone( object obj, bool deepClone )
        {
            return ObjectCloner.Clone( obj, deepClone, false );
        }

        /// <summary>clones the given object's nonpublic and public fields. Does a deep clone if IDeepCloneable and deepClone is true.</summary>
        /// <param name="deepClone">true if the object should be deep cloned</param>
        /// <param name="ignoreTopLevelIDeepcloneableImplementation">
        /// 	if passing in the object to clone is itself an IDeepCloneable we have to ignore that interface
        /// 	or an endless loop will ensue since it will just try to call itself
        /// </param>
        public static object Clone( object obj, bool deepClone, bool ignoreTopLevelIDeepcloneableImplementation )
        {
            if( obj == null )
                return obj;

            var objType = obj.GetType();

            // check if the type is ok to clone
            if( objType.IsValueType || objType == typeof( string ) )
                return obj;
            if( objType.IsDefined( typeNonClonedAttribute, true ) )
                return null;

            if( objType.GetInterface( typeof( IDeepCloneable ).FullName ) == null || ignoreTopLevelIDeepcloneableImplementation )
            {
                // create a new object of the same type via reflection
                var clone = Activator.CreateInstance( objType, true );
                ObjectCloner.CloneFields( obj, clone, deepClone );
                ObjectCloner.CloneProperties( obj, clone, deepClone );

                return clone;
            }

            // use the IDeepCloneable to clone the class
            return ( obj as IDeepCloneable ).Clone( deepClone );
        }

        #region private

        /// <summary>
        /// cache the Type of the NonCloned attribute to speed up cloning
        /// </summary>
        static Type typeNonClonedAttribute = typeof( NonClonedAttribute );
        static Type typeDelegate = typeof( Delegate );
        static Type typeCloneProperty = typeof( ClonePropertyAttribute );


        static IEnumerable<Type> GetAllBaseTypes( Type type )
        {
            var baseType = type.BaseType;
            while( baseType != null )
            {
                yield return baseType;
                baseType = baseType.BaseType;
            }
        }


        /// <summary>
        /// This will clone all the fields i.e. private, public, etc, of an object. It takes into consideration the NonCloned attribute,
        /// the IDeepCloneable interface and also the deepclone option
        /// </summary>
        static void CloneFields( object obj, object clone, bool deepClone )
        {
            var objType = obj.GetType();

            // we want to also clone any of our parent fields so we have to get a list of all their parents and reverse it
            // so they get cloned first
            var objTypeParents = new List<Type>();
            objTypeParents.Add( objType );
            objTypeParents.AddRange( ObjectCloner.GetAllBaseTypes( objType ) );
            objTypeParents.Reverse();


            foreach( var tempObjType in objTypeParents )
            {
                var fields = tempObjType.GetFields( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly );

                foreach( var field in fields )
                {
                    // don't process the field if it is non cloned
                    if( field.IsDefined( typeNonClonedAttribute, true ) || field.FieldType.IsDefined( typeNonClonedAttribute, true ) )
                        continue;

                    var fieldType = field.FieldType;
                    var typeName = field.Name;

                    // implicitly add any handlers with the NonClonedAttribute defined
                    if( IgnoreItem( tempObjType, fieldType, typeName ) )
                        continue;


                    var originalValue = field.GetValue( obj );

                    // is the field an IList? If so, deep clone it manually
                    var iList = field.FieldType.GetInterface( "System.Collections.IList", true );
                    if( deepClone && iList != null && originalValue != null && !( originalValue is Array ) ) // don't clone arrays so we ignore them
                    {
                        var sourceList = originalValue as IList;
                        var list = field.GetValue( clone ) as IList;

                        if( list == null )
                            Logger.Shared.Log( LogSeverity.Error, new object[] { string.Format( "deepcloning object - trying to populate the list field {0} in class {1} with values but the list is null", field.Name, tempObjType.Name ), "ignoring list field" } );
                        else
                            ObjectCloner.CloneList( sourceList, list, deepClone );
                    }
                    else
                    {
                        field.SetValue( clone, ObjectCloner.GetClonedValue( originalValue, deepClone ) );
                    }
                }
            }
        }


        /// <summary>
        /// This will clone all the properties with the ClonePropertyAttribute, i.e. private, public, etc. It takes into consideration the NonCloned attribute,
        /// the IDeepCloneable interface and also the deepclone option
        /// </summary>
        static void CloneProperties( object obj, object clone, bool deepClone )
        {
            var objType = obj.GetType();

            // we want to also clone any of our parent fields so we have to get a list of all their parents and reverse it
            // so they get cloned first
            var objTypeParents = new List<Type>();
            objTypeParents.Add( objType );
            objTypeParents.AddRange( ObjectCloner.GetAllBaseTypes( objType ) );
            objTypeParents.Reverse();

            foreach( var tempObjType in objTypeParents )
            {
                var properties = tempObjType.GetProperties( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly );

                foreach( var prop in properties )
                {
                    if( !prop.IsDefined( typeCloneProperty, true ) )
                        continue;

                    if( !prop.CanRead || !prop.CanWrite )
                    {
                        Logger.Shared.Log( LogSeverity.Error, new object[] { "property defines ClonePropertyAttribute but is not read AND writeable", prop.ToString(), "ignoring property" } );
                        continue;
                    }

                    var propType = prop.PropertyType;
                    var propName = prop.Name;

                    // implicitly add any handlers with the NonClonedAttribute defined
                    if( ObjectCloner.IgnoreItem( tempObjType, propType, propName ) )
                        continue;

                    var originalValue = prop.GetValue( obj, null );

                    // is the field an IList? If so, deep clone it manually
                    var iList = prop.PropertyType.GetInterface( "System.Collections.IList", true );
                    if( iList != null && deepClone != false && originalValue != null && !( originalValue is Array ) ) // don't clone arrays so we ignore them
                    {
                        var sourceList = originalValue as IList;
                        var list = prop.GetValue( clone, null ) as IList;

                        if( list == null )
                            Logger.Shared.Log( LogSeverity.Error, new object[] { string.Format( "deepcloning object - trying to populate the list field {0} in class {1} with values but the list is null", prop.Name, tempObjType.Name ), "ignoring list field" } );
                        else
                            ObjectCloner.CloneList( sourceList, list, deepClone );
                    }
                    else
                    {
                        prop.SetValue( clone, ObjectCloner.GetClonedValue( originalValue, deepClone ), null );
                    }
                }
            }
        }


        static bool IgnoreItem( Type type, Type fieldType, string fieldName )
        {
            // is it an event?
            if( fieldType.IsSubclassOf( typeDelegate ) )
            {
                var evt = type.GetEvent( fieldName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public );
                if( evt != null && evt.IsDefined( typeNonClonedAttribute, true ) )
                    return true;
            }

            return false;
        }


        static void CloneList( IList sourceList, IList list, bool deepClone )
        {
            for( var i = 0; i < sourceList.Count; i++ )
            {
                var item = sourceList[i];
                if( item == null )
                    continue;

                // don't clone non cloned values
                var objType = item.GetType();
                if( objType.IsDefined( typeNonClonedAttribute, true ) )
                    continue;

                if( item.GetType().GetInterface( typeof( IDeepCloneable ).FullName ) != null )
                {
                    // clone the list item using its iDeepCloneable clone method, handling deepClone parameter
                    list.Add( ( item as IDeepCloneable ).Clone( deepClone ) );
                }
                else
                {
                    list.Add( ObjectCloner.GetClonedValue( item, deepClone ) );
                }
            }
        }


        // if the value passed in needs to be deep cloned it will be, otherwise it will just be returned as is
        static object GetClonedValue( object value, bool deepClone )
        {
            // we known null wont work so we just return it
            if( value == null )
                return value;


            var objType = value.GetType();

            // if the type doesnt need to be deep cloned or its never possible to do so just return it
            if( objType.IsValueType || objType == typeof( string ) )
                return value;


            // first check out of the IDeepCloneable funk
            if( objType.GetInterface( typeof( IDeepCloneable ).FullName ) != null )
            {
                return ( value as IDeepCloneable ).Clone( deepClone );
            }

            // check for deepClone and an array
            if( deepClone && value is Array )
            {
                var arrayValue = value as Array;
                var copyArray = Array.CreateInstance( objType.GetElementType(), arrayValue.Length );
                for( var i = 0; i < arrayValue.Length; i++ )
                {
                    var arrayItem = arrayValue.GetValue( i );
                    var arrayClone = ObjectCloner.GetClonedValue( arrayItem, deepClone );
                    copyArray.SetValue( arrayClone, i );
                }

                return copyArray;
            }

            if( deepClone )
            {
                return ObjectCloner.Clone( value, deepClone );
            }

            return value;
        }

        #endregion
    }
}
