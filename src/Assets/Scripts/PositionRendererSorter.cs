/*
 * Each LateUpdate sets the renderer's sorting order from its y position, so lower objects draw in
 * front. Example: base 5000, y 3.7, offset 0 gives 4996.3, which the cast truncates to 4996.
 */
using UnityEngine;

public class PositionRendererSorter : MonoBehaviour
{
    [SerializeField]
    private int sortingOrderBase = 5000;

    [SerializeField]
    private int offset;

    [SerializeField]
    private bool runOnlyOnce;

    private Renderer myRenderer;

    private void Awake()
    {
        myRenderer = GetComponent<Renderer>();
    }

    private void LateUpdate()
    {
        myRenderer.sortingOrder = (int)(sortingOrderBase - transform.position.y - offset);

        if(runOnlyOnce)
        {
            // With runOnlyOnce set, sorting is computed a single time and then the component
            // disables itself.
            this.enabled = false;
        }
    }
}
