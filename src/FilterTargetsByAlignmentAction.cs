using System.Xml.Serialization;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

/// <summary>
/// Empty component; Start and Update do nothing, so attaching it has no effect on targets.
/// </summary>
public class FilterTargetsByAlignmentAction: MonoBehaviour
{
  // Start is called before the first frame update
  void Start()
  {
      
  }

  // Update is called once per frame
  void Update()
  {
      
  }
}
