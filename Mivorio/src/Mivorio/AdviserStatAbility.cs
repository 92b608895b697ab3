using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// The parts of one ability row on an adviser's stat side: its object, the building-group
    /// icon and the ability text.
    /// </summary>
    public class AdviserStatAbility
    {
        public GameObject Go { get; set; }
        public Image GroupIcon { get; set; }
        public Text AbilityText { get; set; }
    }
}
