/*
 * Registry contract for GameObjects. Objects are registered and removed, then queried by name or
 * tag, either as a list of every match or as the first match.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;


namespace EldeVia.Name
{
    public interface INameService : IService, ICATEventManager
    {
        void Register(GameObject obj);
        void Remove(GameObject obj);
        List<GameObject> GetByName(string name);
        List<GameObject> GetByTag(string tag);
        GameObject FirstByName(string name);
        GameObject FirstByTag(string tag);
    }
}
