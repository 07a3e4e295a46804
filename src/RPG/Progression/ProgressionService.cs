using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using EldeVia.AssetBundles;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Stats;
using EldeVia.Storage;

namespace EldeVia.RPG.Progression {
	/**
	 * <summary>A progression service that provides progression-related functionality.</summary>
	 */
	[CATegory("Services")]
    public class ProgressionService : ServiceBehaviour, IProgressionService {
		/** <summary>The currently loaded list of level tables this progression system has loaded.</summary> */
		public List<StatLevelTable> tables;

		private EventSubscription sub;

        /**
         * <summary>Initializes the progression service.</summary>
         * <param name="cond">The conductor that this service is part of.</param>
        */
        public void Initialize(Conductor cond) {}

        /**
         * <summary>Stops the progression service.</summary>
         * <returns>A Deferred to stop the service.</returns>
        */
        public Deferred Stop() { return null; }

		/** 
		 * <summary>Gets a level table by bundle reference.</summary>
		 * <param name="table">The bundle reference.</param>
		 * <returns>A Deferred to load the table.</returns>
		 */
		public Deferred GetTable(BundledItemReference table) {
			for(int i = 0, n = tables.Count; i < n; ++i) {
				// Cached tables are matched by asset name, so two bundles with the same asset name
				// share one entry.
				if(tables[i].name == table.assetName) {
					return Deferred.Succeed(tables[i]);
				}
			}

			// On a cache miss the table is downloaded. It is cached only when the result really is
			// a StatLevelTable, and the raw result is passed on either way.
			return table.DownloadAndLoad<StatLevelTable>().AddCallback((object res, object[] p) => {
				StatLevelTable newTable = res as StatLevelTable;
				if(newTable != null) {
					tables.Add(newTable);
				}
				return res;
			});
		}

		/**
		 * <summary>Gets a table by name that has been loaded.</summary>
		 * <param name="tableName">The name of the table.</param>
		 * <returns>The loaded table or null.</returns>
		 */
		public StatLevelTable GetLoadedTable(string tableName) {
			// This only searches the cache and never starts a download; tables must first have
			// been fetched with GetTable.
			for(int i = 0, n = tables.Count; i < n; ++i) {
				if(tables[i].name == tableName) {
					return tables[i];
				}
			}
			return null;
		}		
	}
}
