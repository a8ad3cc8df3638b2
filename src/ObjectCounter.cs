using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
	public class ObjectCounter : MonoBehaviour {
		Text txt;
		int _lastObjectCount;
		// Use this for initialization
		void Start () {
			txt = GetComponent<Text>();
		}
	
		// Update is called once per frame
		void Update () {
			// The text is rebuilt only when the count changes, so it stays unset while the count
			// is 0.
			if(_lastObjectCount!=SimplePool.totalObjects){
				_lastObjectCount = SimplePool.totalObjects;
				txt.text = "objects: "+_lastObjectCount;
			}
		}
	}
}
