using UnityEngine;

namespace ObroVik {
	public class PlatformCollisionPart : MonoBehaviour {
		
		public string partName = "Platform part";	
		public GameObject editorCollisionImage;
		public GameObject editorBounceImage;
		public GameObject bounceTarget;
		public Transform bounceDirection;
		// Use this for initialization
		void Start () {
			// The editor marker images are hidden as soon as play starts.
			this.editorCollisionImage.SetActive(false);
			this.editorBounceImage.SetActive(false);
		}
		
		// Update is called once per frame
		void Update () {
			
		}
	}
}
