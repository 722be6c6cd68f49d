using UnityEngine;

/// <summary>
/// Geometry helpers for Rect, with y increasing toward yMax.
/// </summary>
public static class RectTools
{
    /// <summary>
    /// https://stackoverflow.com/a/4978733
    /// </summary>
    public static float Distance (Rect a, Rect b)
    {
        // Overlapping x ranges leave only the vertical gap, e.g. a.y 10 and b.yMax 4 give 6.
        if (a.x < b.xMax && b.x < a.xMax) // Horizontal Intersect
        {
            if (a.y < b.yMax && b.y < a.yMax) // Vertical Intersect
            {
                return 0; // Rect 1 & 2 are intersecting.
            }
            else if (a.y > b.y)
            {
                return a.y - b.yMax;
            }
            else
            {
                return b.y - a.yMax;
            }

        }
        else if (a.y < b.yMax && b.y < a.yMax) // Vertical Intersect
        {
            if (a.x > b.x)
            {
                return a.x - b.xMax;
            }
            else
            {
                return b.x - a.xMax;
            }
        }
        else // No Intersection
        {
            if (a.x > b.x)
            {
                if (a.y > b.y)
                {
                    return Distance(a.x, a.y, b.xMax, b.yMax);
                }
                else
                {
                    return Distance(a.x, a.yMax, b.xMax, b.y);
                }
            }
            else
            {
                if (a.y > b.y)
                {
                    return Distance(a.xMax, a.y, b.x, b.yMax);
                }
                else
                {
                    return Distance(a.xMax, a.yMax, b.x, b.y);
                }
            }
        }
    }

    public static float Distance(float x1, float y1, float x2, float y2)
    {
        // Euclidean distance, computed in double and rounded to float.
        return (float)System.Math.Sqrt(System.Math.Pow(x1 - x2, 2) + System.Math.Pow(y1 - y2, 2));
    }


    /// <summary>
    /// Combines two Rect objects such that the result encompasses both the original Rects.
    /// </summary>
    public static Rect CombineWith(this Rect rect1, Rect rect2)
    {
        Rect combinedRect = new Rect();

        // Calculate the x-coordinate of the left edge of the combined Rect
        if (rect1.x < rect2.x)
        {
            combinedRect.x = rect1.x;
        }
        else
        {
            combinedRect.x = rect2.x;
        }

        // Calculate the y-coordinate of the top edge of the combined Rect
        if (rect1.y < rect2.y)
        {
            combinedRect.y = rect1.y;
        }
        else
        {
            combinedRect.y = rect2.y;
        }

        // Calculate the width of the combined Rect
        if(rect1.x + rect1.width > rect2.x + rect2.width)
        {
            // The width is measured from the combined left edge, not from rect1.x.
            combinedRect.width = (rect1.x + rect1.width) - combinedRect.x;
        }
        else
        {
            combinedRect.width = (rect2.x + rect2.width) - combinedRect.x;
        }    

        // Calculate the height of the combined Rect
        if (rect1.y + rect1.height > rect2.y + rect2.height)
        {
            combinedRect.height = (rect1.y + rect1.height) - combinedRect.y;
        }
        else
        {
            combinedRect.height = (rect2.y + rect2.height) - combinedRect.y;
        }

        return combinedRect;
    }
}
