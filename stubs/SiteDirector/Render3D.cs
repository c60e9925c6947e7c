// Stand-in for the SiteDirector game: the truck at the site gate, without its rendering.
namespace SiteDirector.Render3D;

/// <summary>The truck that unloads at the site gate.</summary>
public class GateTruck3D
{
    public GateTruck3D()
    {
        Speed = 4.2f;
    }

    /// <summary>Metres per second.</summary>
    public float Speed { get; }
}
