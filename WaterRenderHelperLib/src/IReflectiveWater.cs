using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WaterRenderHelperLib
{
    public interface IReflectiveWater
    {
        /// <summary>
        /// Used as the clip and mirror plane when the reflection image is rendered.
        /// </summary>
        Plane ReflectionPlane { get; set; }

        /// <summary>
        /// The height of the reflection plane
        /// </summary>
        float ReflectPlaneDist { get; set; }
    }
}
