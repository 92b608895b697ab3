// Stand-in for Camera Filter Pack (global CameraFilterPack_*): camera filter components that hold their settings; nothing is rendered.
using UnityEngine;

/// <summary>
/// Camera Filter Pack's components filter the camera's image, but these have no methods, so their
/// settings change nothing.
/// </summary>
public class CameraFilterPack_Blur_Bloom : MonoBehaviour
{
    public float Amount;
    public float Glow;
}

public class CameraFilterPack_Color_RGB : MonoBehaviour
{
    public Color ColorRGB;
}

public class CameraFilterPack_Color_Sepia : MonoBehaviour
{
}

public class CameraFilterPack_Colors_Adjust_PreFilters : MonoBehaviour
{
    public enum filters
    {
        NashVille
    }

    public filters filterchoice;
}

public class CameraFilterPack_TV_Distorted : MonoBehaviour
{
    public float Distortion;
    public float RGB;
}

public class CameraFilterPack_TV_Vintage : MonoBehaviour
{
    public float Distortion;
}

public class CameraFilterPack_OldFilm_Cutting1 : MonoBehaviour
{
    public float Speed;
    public float Luminosity;
    public float Vignette;
    public float Negative;
}

public class CameraFilterPack_OldFilm_Cutting2 : MonoBehaviour
{
    public float Speed;
    public float Luminosity;
    public float Vignette;
    public float Negative;
}
