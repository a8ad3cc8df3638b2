using System.Collections.Generic;
using UnityEngine;

namespace ObroVik
{
    [CreateAssetMenu(fileName = "SoundsData", menuName = "ObroVik/Sounds Data")]
    public class ScriptableSounds : ScriptableObject
    {
        public List<ScriptableClip> sounds;
    }
}
