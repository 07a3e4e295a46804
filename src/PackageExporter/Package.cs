/*
 * Serializable record of an export package's name, location, content map and five default export
 * flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.PackageExporter {
	[Serializable]
	public class Package {
		public string name;
		public string location;
		public Dictionary<string,string> packageContents;
		public bool[] exportOptions = new bool[] {
			true,
			false,
			false,
			true,
			false
		};
	}
}
