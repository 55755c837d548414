// Stand-in for the 2D rain effect plug-in: keeps the rain intensity, draws nothing.
public class RainScript2D : UnityEngine.MonoBehaviour
{
    public float RainIntensity;
}
