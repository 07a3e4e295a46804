/*
 * Service contract that reports the current area and the last door, and enters an area as a
 * Deferred operation.
 */
using UnityEngine;

using EldeVia;

namespace EldeVia.Areas {
	internal interface IAreaService : IService {
		//info accessors
		string GetAreaID();
		Area GetArea();
		string GetLastDoorName();
		
		Deferred EnterArea(string realmID, string areaID, string door);
	}
}
