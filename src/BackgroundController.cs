/*
 * Background anchored at z 0 to the main camera's bottom-left corner. While playing, it jumps
 * right by half a tile width each time the tracked camera gets more than three quarters of a tile
 * ahead. Entering a run re-anchors it and shows or hides its first two children according to
 * generalData.showBG.
 */
using ObroVik;
using UnityEngine;

namespace ObroVik
{
public class BackgroundController : TTBehaviour 
{
    public Camera camera;
    private float bgTileWidth;
    // Start is called before the first frame update
    void Start()
    {
        transform.position = Camera.main.ViewportToWorldPoint(Vector3.zero);
        transform.position = new Vector3(transform.position.x, transform.position.y, 0f); 

        bgTileWidth = transform.GetChild(0).localScale.x * 2f;
    }

    public void ResetBackground()
    {
        transform.position = Camera.main.ViewportToWorldPoint(Vector3.zero);
        transform.position = new Vector3(transform.position.x, transform.position.y, 0f);

        transform.GetChild(0).gameObject.SetActive(dataHolder.generalData.showBG);
        transform.GetChild(1).gameObject.SetActive(dataHolder.generalData.showBG);
    }

    void FixedUpdate()
    {
        if(IsPlaying())
        {
            // With a child scale of 5, the tile width is 10, so once camera x exceeds position +
            // 7.5 the background moves 5 to the right.
            if (this.camera.transform.position.x > (transform.position.x + (bgTileWidth* 0.75f)))
            {
                transform.position += new Vector3(bgTileWidth/2f, 0f, 0f);
            }
        }
    }

    public override void OnRunEnter()
    {
        ResetBackground();
    }
}
}
