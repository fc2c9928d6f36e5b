namespace WaterRenderHelperLib
{
    /// <summary>
    /// Marks water that renders a refraction image of the scene below its surface.
    /// </summary>
    public interface IRefractiveWater
    {
    }
}
