// A plain stand-in for the NGUI widgets that the game's scripts call, made so that they build and
// run here. It holds only what the scripts and the start call; it is not NGUI, and not part of the game.
using System;
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text;
}

public class UI2DSprite : MonoBehaviour
{
    public Sprite sprite2D;
    public Color color = Color.white;
}

public class UISlider : MonoBehaviour
{
    float current;

    // The scene wires this, as NGUI's On Value Change list does in the editor.
    public Action onChange;

    /// <summary>
    /// From 0 to 1; a new value calls the change handler.
    /// </summary>
    public float value
    {
        get { return current; }
        set
        {
            value = Math.Clamp(value, 0f, 1f);
            if (value != current)
            {
                current = value;
                onChange?.Invoke();
            }
        }
    }
}

public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled,
    }

    public State state;

    public void SetState(State state, bool instant)
    {
        this.state = state;
    }
}

public class UIButton : UIButtonColor
{
}
