// Stand-in for the CUIColorPicker asset: a colour-picker component holding a Color and raising its change callback.
using System;
using UnityEngine;

public partial class CUIColorPicker : MonoBehaviour
{
    private Color _color = Color.red;
    private Action<Color> _onValueChange;

    public Color Color
    {
        get { return _color; }
        set { Setup(value); }
    }

    public void Init(Color inputColor)
    {
        Setup(inputColor);
    }

    private void Setup(Color inputColor)
    {
        _color = inputColor;
        _onValueChange?.Invoke(inputColor);
    }
}
