/*
 * Storage contract. StorageLevel names the storage scopes, with None as zero. An IStorable reports
 * a type name, its storage keys and its state as a string-keyed dictionary, and takes state back
 * through SetState; each of these calls receives the storage service. IStorageService saves, loads
 * and deletes items and manages list items, and every one of its operations returns a Deferred.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.Storage
{
    public enum StorageLevel { None, Global, Account, Character, Realm, Area }

    public interface IStorable
    {
        string GetTypeName(IStorageService service);
        List<string> GetStorageKeys(IStorageService service);
        Dictionary<string, object> GetState(IStorageService service);
        void SetState(IStorageService service, Dictionary<string, object> state);
    }

    public interface IStorageService : IService, ICATEventManager
    {
        Deferred Save(IStorable item);
        /// <summary>
        /// into, instantiate and parent default to null, false and null, and T must implement
        /// IStorable.
        /// </summary>
        Deferred Load<T>(List<string> keys, GameObject into = null, bool instantiate = false, Transform parent = null) where T : IStorable;
        Deferred Delete(IStorable item);
        /// <summary>
        /// Takes an optional template GameObject and parent Transform in place of Load's into and
        /// instantiate arguments.
        /// </summary>
        Deferred LoadList<T>(List<string> keys, GameObject template = null, Transform parent = null) where T : IStorable;
        Deferred UpdateListItem(IStorable item); 
        Deferred DeleteListItem(IStorable item);
    }
}
