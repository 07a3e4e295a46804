/*
 * Declares an empty CAT component with no fields or behavior of its own.
 */
using UnityEngine;

using EldeVia.CAT;

namespace EldeVia.RPG.InteractiveObjects {
    public class Trap : CATComponent {

    }
}
