/*
 * Draws a bar spanning the falling piece's columns, creating it on the first SetIndicatorWidth
 * call and mapping a column to world x as column * 0.5 + 0.25, the same as block spawns.
 */
using UnityEngine;

public class FallingBlockIndicator : MonoBehaviour
{
    public GameObject FallingIndicator;
    GameObject Indicator;

    public void SetIndicatorWidth(int left, int right)
    {
        if (Indicator == null)
        {
            Indicator = Instantiate(FallingIndicator, transform);
        }

        // Example: left -1 and right 2 give center 0.5, x 0.5, and a width of 4 cells, which is 2
        // units.
        float center = (right + left) / 2f;
        Indicator.transform.position = new Vector3(center * 0.5f + 0.25f, 0);
        Indicator.transform.localScale = new Vector3((Mathf.Abs(right - left) + 1) / 2f, 12);
    }

    /// <summary>
    /// SetIndicatorWidth has to run first, since it creates the instance.
    /// </summary>
    public void MoveIndicator(int xOffset)
    {
        ShiftTransform(Indicator, xOffset);
    }

    void ShiftTransform(GameObject obj, float xOffsetInCells)
    {
        obj.transform.position = obj.transform.position + new Vector3(xOffsetInCells * 0.5f, 0);
    }
}
