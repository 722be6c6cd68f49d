using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu background's colour: either drifting between random colours or fixed. The selected
/// song's average colour fixes it.
/// </summary>
public class BackgroundColor : MonoBehaviour, ISongColorBinder
{
    [SerializeField] private Graphic background;
    [SerializeField] private float speed = 0.2f;

    private bool randomColors;
    private Color targetColor;

    private void Awake()
    {
        SetRandomColors();
    }

    private void Update()
    {
        if (!randomColors)
            return;

        float step = Time.deltaTime * speed;
        Color color = background.color;
        color = new Color(Mathf.MoveTowards(color.r, targetColor.r, step), Mathf.MoveTowards(color.g, targetColor.g, step), Mathf.MoveTowards(color.b, targetColor.b, step), color.a);
        background.color = color;

        // Once the target is reached, a new one is picked.
        if (color.r == targetColor.r && color.g == targetColor.g && color.b == targetColor.b)
            targetColor = RandomColor();
    }

    public void SetRandomColors()
    {
        randomColors = true;
        targetColor = RandomColor();
    }

    public void SetFixedColor(Color color)
    {
        randomColors = false;
        background.color = color;
    }

    public void SetColor(Color color)
    {
        SetFixedColor(color);
    }

    private Color RandomColor()
    {
        return new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 1f);
    }
}
