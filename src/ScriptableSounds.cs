/*
 * An editor-created asset holding the game's list of sound clip entries.
 */
namespace ObroVik{
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SoundsData", menuName = "ObroVik/Sounds Data")]
public class ScriptableSounds : ScriptableObject
{
	public List<ScriptableClip> sounds;
}
}
